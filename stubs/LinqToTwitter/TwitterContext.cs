// Stand-in for LinqToTwitter.TwitterContext and its LINQ query: the where clause of a status
// query is read for its filter values (Type, ScreenName, Count, IncludeRetweets, ExcludeReplies),
// which are sent to the guide server stand-in as GET api/Client/GetTweets?screenName=&count=.
// The server's address is TwitterContext.ServerBaseUrl (the launcher or a test sets it; by
// default the LANNOLIX_BASEURL environment variable, else the local server on port 5080).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LinqToTwitter
{
    public class TwitterContext
    {
        public static string ServerBaseUrl { get; set; } = Environment.GetEnvironmentVariable("LANNOLIX_BASEURL") ?? "http://127.0.0.1:5080/";

        static readonly HttpClient http = new HttpClient();

        readonly ApplicationOnlyAuthorizer authorizer;

        public TwitterContext(ApplicationOnlyAuthorizer authorizer)
        {
            this.authorizer = authorizer;
            Status = new TwitterQueryable<Status>(new TwitterQueryProvider(this));
        }

        public IQueryable<Status> Status { get; }

        /// <summary>
        /// Runs a status query: the user timeline of the screen name, newest first, at most Count
        /// posts; retweets and replies dropped as the query asks.
        /// </summary>
        internal async Task<List<Status>> QueryStatusAsync(Expression expression)
        {
            if (authorizer == null || !authorizer.IsAuthorized)
                throw new InvalidOperationException("The context's authorizer is not authorized");

            var filter = new Status { Count = 20, IncludeRetweets = true };
            new WhereReader(filter).Visit(expression);
            if (filter.Type != StatusType.User || string.IsNullOrWhiteSpace(filter.ScreenName))
                throw new ArgumentException("A user status query needs a ScreenName");

            var url = $"{ServerBaseUrl.TrimEnd('/')}/api/Client/GetTweets?screenName={Uri.EscapeDataString(filter.ScreenName)}&count={filter.Count}";
            var json = await http.GetStringAsync(url).ConfigureAwait(false);
            var statuses = JsonConvert.DeserializeObject<List<Status>>(json) ?? new List<Status>();
            return statuses.Where(s => (filter.IncludeRetweets || s.RetweetedStatus == null) && (!filter.ExcludeReplies || s.InReplyToStatusID == 0))
                           .Take(filter.Count).ToList();
        }

        /// <summary>
        /// Copies each "status.Field == value" of the where clause into the filter.
        /// </summary>
        class WhereReader : ExpressionVisitor
        {
            readonly Status filter;

            public WhereReader(Status filter)
            {
                this.filter = filter;
            }

            protected override Expression VisitBinary(BinaryExpression node)
            {
                if (node.NodeType == ExpressionType.Equal)
                {
                    var member = FieldOf(node.Left) ?? FieldOf(node.Right);
                    if (member != null)
                    {
                        var property = typeof(Status).GetProperty(member.Member.Name);
                        var value = Expression.Lambda(FieldOf(node.Left) == null ? node.Left : node.Right).Compile().DynamicInvoke();
                        property.SetValue(filter, property.PropertyType.IsEnum ? Enum.ToObject(property.PropertyType, value) : value);
                        return node;
                    }
                }
                return base.VisitBinary(node);
            }

            /// <summary>
            /// The Status field the operand reads (enum fields come converted), or null.
            /// </summary>
            static MemberExpression FieldOf(Expression operand)
            {
                if (operand is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
                    operand = unary.Operand;
                return operand is MemberExpression member && member.Expression is ParameterExpression && member.Member.DeclaringType == typeof(Status) ? member : null;
            }
        }
    }

    class TwitterQueryable<T> : IOrderedQueryable<T>
    {
        public TwitterQueryable(TwitterQueryProvider provider)
        {
            Provider = provider;
            Expression = Expression.Constant(this);
        }

        public TwitterQueryable(TwitterQueryProvider provider, Expression expression)
        {
            Provider = provider;
            Expression = expression;
        }

        public Type ElementType => typeof(T);

        public Expression Expression { get; }

        public IQueryProvider Provider { get; }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Provider.Execute(Expression)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    class TwitterQueryProvider : IQueryProvider
    {
        public TwitterQueryProvider(TwitterContext context)
        {
            Context = context;
        }

        public TwitterContext Context { get; }

        public IQueryable CreateQuery(Expression expression) => new TwitterQueryable<Status>(this, expression);

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new TwitterQueryable<TElement>(this, expression);

        public object Execute(Expression expression) => Context.QueryStatusAsync(expression).GetAwaiter().GetResult();

        public TResult Execute<TResult>(Expression expression) => (TResult)Execute(expression);
    }

    public static class QueryableExtensions
    {
        /// <summary>
        /// Sends the query and lists what comes back.
        /// </summary>
        public static async Task<List<T>> ToListAsync<T>(this IQueryable<T> query)
        {
            if (query.Provider is TwitterQueryProvider provider)
                return (await provider.Context.QueryStatusAsync(query.Expression).ConfigureAwait(false)).Cast<T>().ToList();
            return query.ToList();
        }
    }
}
