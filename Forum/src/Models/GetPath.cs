/*
 * Takes a URL and a customer and returns a path string.
 */
namespace Forum.Models
{
    public delegate string GetPath(string url, Forum.Admin.Models.Customer customer);
}
