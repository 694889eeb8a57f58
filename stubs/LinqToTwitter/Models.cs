// Stand-in for LinqToTwitter's credentials, application-only authorizer, and the Status and User
// entities: a status carries both the query's filter fields and the post that comes back.
using System;
using System.Threading.Tasks;

namespace LinqToTwitter
{
    public class InMemoryCredentialStore
    {
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }
    }

    /// <summary>
    /// Authorizes the app itself (no user) with its consumer key and secret.
    /// </summary>
    public class ApplicationOnlyAuthorizer
    {
        public InMemoryCredentialStore CredentialStore { get; set; }

        public bool IsAuthorized { get; private set; }

        /// <summary>
        /// Fails without a consumer key and secret.
        /// </summary>
        public Task AuthorizeAsync()
        {
            if (string.IsNullOrWhiteSpace(CredentialStore?.ConsumerKey) || string.IsNullOrWhiteSpace(CredentialStore?.ConsumerSecret))
                throw new InvalidOperationException("Application-only authorization needs a consumer key and secret");
            IsAuthorized = true;
            return Task.CompletedTask;
        }
    }

    public enum StatusType
    {
        User
    }

    public class User
    {
        public string ScreenNameResponse { get; set; }

        public string ProfileImageUrl { get; set; }
    }

    public class Status
    {
        public StatusType Type { get; set; }

        public string ScreenName { get; set; }

        public int Count { get; set; }

        public bool IncludeRetweets { get; set; }

        public bool ExcludeReplies { get; set; }

        public ulong StatusID { get; set; }

        public string Text { get; set; }

        public DateTime CreatedAt { get; set; }

        public ulong CurrentUserRetweet { get; set; }

        public ulong InReplyToStatusID { get; set; }

        public User User { get; set; }

        public Status RetweetedStatus { get; set; }
    }
}
