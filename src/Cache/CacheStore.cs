/*
 * The walls' image cache: one file per image url in the isolated storage folder "CachedImages"
 * (the folder that SettingView empties), named after the url with every character that a file
 * name can't hold turned into "_".
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;

namespace Pelretix.Cache
{
    public class CacheStore
    {
        public const string CACHE_FOLDER = "CachedImages";

        public static bool FileExists(string key)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(GetFilePath(key));
            }
        }

        public static Stream StreamFileFromIsoStore(string key)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.OpenFile(GetFilePath(key), FileMode.Open, FileAccess.Read, FileShare.Read);
            }
        }

        public static void SaveNetToIsoStore(string key, Stream stream)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(CACHE_FOLDER))
                {
                    store.CreateDirectory(CACHE_FOLDER);
                }
                using (IsolatedStorageFileStream file = store.OpenFile(GetFilePath(key), FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[4096];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, read);
                    }
                }
            }
        }

        private static string GetFilePath(string key)
        {
            StringBuilder name = new StringBuilder();
            foreach (char c in key)
            {
                name.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
            }
            return CACHE_FOLDER + "/" + name;
        }
    }
}
