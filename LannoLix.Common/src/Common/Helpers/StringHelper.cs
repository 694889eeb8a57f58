/*
 * Returns the first argument that is neither null nor empty (whitespace counts as non-empty),
 * otherwise null.
 */
namespace LannoLix.Common.Helpers
{
    public static class StringHelper
    {
        public static string FirstNonEmpty(params string[] strings)
        {
            foreach (var s in strings)
                if (!string.IsNullOrEmpty(s))
                    return s;
            return null;
        }
    }
}
