/*
 * Twitter API screen name and consumer credentials for one feed, all null until set.
 */
namespace Forum.Models.AppConfig
{
    public class TwitterFeedConfig
    {
        public string TwitterApiScreenName { get; set; }
        public string TwitterApiConsumerKey { get; set; }
        public string TwitterApiConsumerSecret { get; set; }
    }
}
