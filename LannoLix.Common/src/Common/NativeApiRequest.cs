using System.Collections.Generic;

namespace LannoLix.Common
{
    /// <summary>
    /// A web API call a game page asks the app to make (status 3001 GET, 3002 POST): the path
    /// under api/Client/, the query parameters or post data, and the code the result is sent
    /// back to the page with.
    /// </summary>
    public class NativeApiRequest
    {
        public string ApiRequest { get; set; }
        public Dictionary<string, object> QueryParams { get; set; }
        public object PostData { get; set; }
        public int ResultAction { get; set; }
    }
}
