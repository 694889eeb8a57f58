namespace LannoLix.Common
{
    /// <summary>
    /// What a web page sends through doOnDevice: a status code, its data (JSON object, array or
    /// string) and an optional debug message.
    /// </summary>
    public class WebPageCallback
    {
        public int StatusCode { get; set; }
        public object Data { get; set; }
        public string DebugMessage { get; set; }
    }
}
