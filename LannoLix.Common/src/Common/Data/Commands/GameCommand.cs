/*
 * A game query extended with an optional task id, serialized as compact JSON into a UTF-8 request
 * body.
 */
using Forum.Models.GameApi;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace LannoLix.Common.Data.Commands
{
	public class GameCommand : GameQuery
	{
		/// <summary>
		/// The task whose hint is used (UseGameTaskHint only).
		/// </summary>
		public int? TaskId { get; set; }

		public HttpContent ToHttpContent ()
		{
			// Null properties are left out, so TaskId appears in the body only when it is set.
			var jsonString = JsonConvert.SerializeObject (
				this,
				Formatting.None,
				new JsonSerializerSettings {
					NullValueHandling = NullValueHandling.Ignore
				});
			return new StringContent (jsonString, Encoding.UTF8, "application/json");
		}
	}
}
