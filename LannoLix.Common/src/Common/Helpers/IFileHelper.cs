/*
 * Declares two parallel sets of text storage calls, one for files and one for cache, each with
 * save, load, exists and delete. It also creates a database file, returning a string.
 */
using System.Threading.Tasks;

namespace LannoLix.Common.Helpers
{
    public interface IFileHelper
    {
        Task SaveTextToFileAsync(string filename, string text);

        Task<string> LoadTextFromFileAsync(string filename);

        bool FileExists(string filename);

        bool DeleteFile(string filename);

        string CreateDatabaseFile(string sQliteDbFileName, string embeddedFolderPath);

        Task SaveTextToCacheAsync(string filename, string text);

        Task<string> LoadTextFromCacheAsync(string filename);

        bool CacheExists(string filename);

        bool DeleteCache(string filename);
    }
}
