/*
 * Holds the outcome of a web API call (success flag, payload, status code, app status, debug text)
 * and turns it into a multi-line, dash-prefixed summary for logging.
 */
using System;
using System.Net;

namespace LannoLix.Common.Data
{
	public class ForumWebApiResponse
	{
		public bool Success { get; set; }
		public object Data { get; set; }
		public string DebugMessage { get; set; }
		public DateTime LastModified { get; set; }
		public bool Retry { get; set; }
		public HttpStatusCode HttpStatusCode { get; set; }

		public LannoLixStatus AppStatus { get; set; }

		public override string ToString()
		{
			String Response = "";
			// Success and LastModified are printed only when LastModified is later than
			// DateTime.MinValue, while the status code and debug text appear only when nonzero or
			// not blank.
			if (LastModified > DateTime.MinValue)
			{
				
				Response = $"- {nameof(Success)}: {Success} \n";
				Response += $"- {nameof(LastModified)}: {LastModified} \n";
			}

			Response += $"- {nameof(AppStatus)}: {AppStatus} \n";

			if (HttpStatusCode > 0)
				Response += $"- {nameof(HttpStatusCode)}: {HttpStatusCode} \n";

			if (!string.IsNullOrWhiteSpace(DebugMessage))
				Response += "- DebugMessage: " + DebugMessage + " \n";

			Response += $"- {nameof(Data)}: {Data} \n";

			return Response;
		}
	}
}
