/*
 * Android implementation of a file helper, registered with the Xamarin.Forms dependency service
 * through the assembly attribute. It works on two storage areas: the LocalApplicationData folder,
 * resolved by CreatePathToFile, and the Android cache directory, resolved by CreatePathToCache.
 * Every public method builds its full path from a bare file name through one of these two
 * resolvers. CreateDatabaseFile seeds a database on first use by copying an embedded resource into
 * the local folder. The other methods read, write, test and delete text files in either area.
 */
using LannoLix.Common.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(LannoLix.Common.Droid.FileHelper))]
namespace LannoLix.Common.Droid
{
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// copy an embedded file to the local  folder
        /// </summary>
        public string CreateDatabaseFile(string sQliteDbFileName, string embeddedFolderPath)
        {
            // A null, empty or whitespace name falls back to the default database file name.
            string dbFilename = string.IsNullOrWhiteSpace(sQliteDbFileName) ? "ForumDataSQLite.db3" : sQliteDbFileName;
            string path = CreatePathToFile(dbFilename);
            // An existing file is never overwritten, so the copy happens only on the first call.
            // Later calls just return the path.
            if (!File.Exists(path))
            {
                // Manifest resource names are dotted, so folder "Data" and file "x.db3" give
                // "Data.x.db3".
                string embeddedResourcePath = string.IsNullOrWhiteSpace(embeddedFolderPath) ? dbFilename : embeddedFolderPath + "." + dbFilename;
                // The match uses Contains, so the first resource name that includes the text wins,
                // for example "LannoLix.Droid.Data.x.db3".
                var embeddedDatabaseName = Assembly.GetExecutingAssembly().GetManifestResourceNames().FirstOrDefault(s=>s.Contains(embeddedResourcePath));

                // If no resource matches, nothing is written and the returned path names a file
                // that still does not exist.
                if (!string.IsNullOrWhiteSpace(embeddedDatabaseName))
                {
                    var dbResource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedDatabaseName);
                    using (BinaryReader br = new BinaryReader(dbResource))
                    {
                        using (BinaryWriter bw = new BinaryWriter(new FileStream(path, FileMode.Create)))
                        {
                            byte[] buffer = new byte[2048];
                            int length = 0;
                            // Copies in 2048-byte chunks until Read returns 0. Each write uses
                            // only the count actually read, so a final partial chunk adds no stray
                            // bytes.
                            while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                bw.Write(buffer, 0, length);
                            }
                        }
                    }
                }
            }
            return path;
        }

        public async Task<string> LoadTextFromFileAsync(string filename)
        {
            // A missing file yields null rather than an exception.
            if (FileExists(filename))
            {
                string path = CreatePathToFile(filename);
                using (var sr = File.OpenText(path))
                {
                    return await sr.ReadToEndAsync();
                }
            }
            else
                return null;
        }
        public async Task SaveTextToFileAsync(string filename, string jsonConfig)
        {
            string path = CreatePathToFile(filename);
            // CreateText replaces any existing content at the path.
            using (var sw = File.CreateText(path))
            {
                await sw.WriteAsync(jsonConfig);
            }
        }
        public bool FileExists(string filename)
        {
            return File.Exists(CreatePathToFile(filename));
        }

        public string CreatePathToFile(string filename)
        {
            string libraryPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Path.Combine returns the file name unchanged if it is already an absolute path.
            return Path.Combine(libraryPath, filename);
        }

        #region Cache
        private static string CreatePathToCache(string fileName)
        {
            var cachePath = global::Android.App.Application.Context.CacheDir.AbsolutePath;
            var path = System.IO.Path.Combine(cachePath, fileName);
            return path;
        }

        public async Task SaveTextToCacheAsync(string filename, string text)
        {
            var path = CreatePathToCache(filename);
            using (var sw = File.CreateText(path))
            {
                await sw.WriteAsync(text);
            }
        }

        public async Task<string> LoadTextFromCacheAsync(string filename)
        {
            var path = CreatePathToCache(filename);
            // There is no existence check here, unlike the local-folder loader, so callers should
            // test CacheExists first.
            using (var sr = File.OpenText(path))
            {
                return await sr.ReadToEndAsync();
            }
        }

        public bool CacheExists(string filename)
        {
            return File.Exists(CreatePathToCache(filename));
        }

        /// <summary>
        /// Deletes the cache.
        /// </summary>
        /// <param name="filename">Filename.</param>
        /// <returns><c>true</c>, if cache was able to be delete, <c>false</c> otherwise.</returns>
        public bool DeleteCache(string filename)
        {
            // Returns false when there is nothing to delete.
            if (CacheExists(filename))
            {
                File.Delete(CreatePathToCache(filename));
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Despite its place among the cache methods, this works on the local folder through
        /// FileExists and CreatePathToFile.
        /// </summary>
        public bool DeleteFile(string filename)
        {
            if (FileExists(filename))
            {
                File.Delete(CreatePathToFile(filename));
                return true;
            }
            else
                return false;
        }
        #endregion Cache

    }
}
