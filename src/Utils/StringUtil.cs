/*
 * Text helpers for service calls: looking up a query-string value, percent-escaping special
 * characters, and turning strings and streams into UTF-8 byte arrays.
 */
namespace Pelretix.Utils
{
    using System.Windows;
    using System.IO;
    using System.Text;
    using System;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    
    public static class StringUtil
    {
        public static string GetUrlParamValue(this string url,string param)
        {
            string result = null;
            // With no '?', IndexOf returns -1, so the +1 makes the whole url get scanned as
            // parameters.
            string urlParams = url.Substring(url.IndexOf("?")+1);
            string[] arrParams = urlParams.Split('&');
            foreach (string paramValue in arrParams)
            {
                // Matching the name plus '=' keeps "id" from matching "idx=5"; the first match
                // wins and null means not found, e.g. "p?id=7&n=2" with "n" yields "2".
                if (paramValue.StartsWith(param + "="))
                {
                    result = paramValue.Substring(param.Length + 1);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 特殊字符转义,如字符串中有特殊字符需要传递给接口转义处理时才需要进行此转义
        /// </summary>
        public static string ConvertSpecialChar(string value)
        {
            // "%" goes first, so the escapes added for the other kinds are kept as they are
            if (!string.IsNullOrEmpty(value) && value.Contains("%"))
            {
                value = value.Replace("%", "%25");
            }
            if (!string.IsNullOrEmpty(value) && value.Contains("&"))
            {
              value = value.Replace("&", "%26");
            }
            if (!string.IsNullOrEmpty(value) && value.Contains("+"))
            {
                value = value.Replace("+", "%2B");
            }
            if (!string.IsNullOrEmpty(value) && value.Contains("/"))
            {
                value = value.Replace("/", "%2F");
            }
            if (!string.IsNullOrEmpty(value) && value.Contains("?"))
            {
                value = value.Replace("?", "%3F");
            }
            if (!string.IsNullOrEmpty(value) && value.Contains("="))
            {
                value = value.Replace("=", "%3D");
            }
                // Null or empty input skips every branch and is returned unchanged.
                return value;
        }

        public static void WriteBytes(Stream stream, string value)
        {
            // Writes the bytes at the stream's current position; the stream is not flushed or
            // closed here.
            byte[] data = ToBytes(value);
            stream.Write(data, 0, data.Length);
        }

        public static byte[] ToBytes(string value)
        {
            // Non-ASCII characters take two to four bytes each, e.g. "é" becomes two bytes.
            return Encoding.UTF8.GetBytes(value);
        }

        public static byte[] StreamToByte(Stream stream)
        {
            // Rewinding first means the whole stream is read whatever earlier reads did; the
            // stream must be seekable and report its Length.
            stream.Position = 0L;
            byte[] bytes = new byte[stream.Length];
            //得到Stream流中的字节
            stream.Read(bytes, 0, bytes.Length);
            //设置当前流的位置为流的开始
            stream.Seek(0, SeekOrigin.Begin);
            return bytes;
        }

    }
}
