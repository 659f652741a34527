/*
 * Values that one page hands to the next (TwitterId, UserId, NickName, Nid, Keyword ...), kept in
 * memory for the life of the app.
 */
using System.Collections.Generic;

namespace Pelretix.Data
{
    public class DataShare
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static object Read(string key)
        {
            lock (values)
            {
                object value;
                return values.TryGetValue(key, out value) ? value : null;
            }
        }

        public static void Write<T>(string key, T value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }
    }
}
