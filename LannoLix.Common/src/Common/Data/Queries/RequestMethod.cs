/*
 * Two request methods, GET and POST; GET is 0 and the default.
 */
namespace LannoLix.Common.Data.Queries
{
    public enum RequestMethod
    {
        GET,
        POST
    }
}
