namespace LannoLix.Common
{
    /// <summary>
    /// An alert a web page asks the app to show (status 2001); both texts are URL-encoded.
    /// </summary>
    public class NativeDialog
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
