/*
 * Turns a JSON string into a T using DataContractJsonSerializer over a UTF-8 byte stream.
 */
using System;
using System.Text;
using System.IO;
using System.Windows;
using System.Runtime.Serialization.Json;

namespace Pelretix.Utils
{
    public class JsonUtil
    {
        /// <summary>
        /// Any failure, including null or malformed input, is swallowed and returns default(T).
        /// </summary>
        public static T Parse<T>(string jsonResult)
        {
            try
            {
                Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonResult));
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }// end class

}
