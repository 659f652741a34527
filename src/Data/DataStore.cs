/*
 * The signed-in state (AccessToken, UserId, NickName, Birthday, AvatarA, AboutMe), kept in the
 * application settings of isolated storage so that it outlives the app; every write is saved at once.
 */
using System.IO.IsolatedStorage;

namespace Pelretix.Data
{
    public class DataStore
    {
        public static T Read<T>(string key)
        {
            T value;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<T>(key, out value))
            {
                return value;
            }
            return default(T);
        }

        public static void Write<T>(string key, T value)
        {
            IsolatedStorageSettings.ApplicationSettings[key] = value;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
}
