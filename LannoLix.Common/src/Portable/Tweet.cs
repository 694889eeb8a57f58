/*
 * Tweet data model serialized with Newtonsoft.Json. Date and RTCount are display strings computed
 * from other properties and excluded from JSON.
 */
using System;
using Newtonsoft.Json;

namespace LannoLix.Portable
{
	public class Tweet : BaseModel
	{
		public Tweet ()
		{
		}

		public ulong StatusID { get; set; }

		public string ScreenName { get; set; }

		public string Text { get; set; }

		[JsonIgnore]
        public string Date
        {
            // "g" is the current culture's short date plus short time.
            get { return CreatedAt.ToString("g"); }
        }

        [JsonIgnore]
        public string RTCount
        {
            // 0 gives an empty string; 5 gives "5 RT".
            get { return CurrentUserRetweet == 0 ? string.Empty : CurrentUserRetweet.ToString() + " RT"; }
        }

        /// <summary>
        /// access media image url from Tweet if present or you want
        /// </summary>
        /// <value>The image.</value>
        public string Image { get; set; }

        public DateTime CreatedAt { get; set; }

        public ulong CurrentUserRetweet { get; set; } = 0;
	}
}
