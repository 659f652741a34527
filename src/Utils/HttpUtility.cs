using System;

namespace Pelretix.Utils
{
    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            return Uri.EscapeDataString(value);
        }

        // 表单编码中的 "+" 代表空格
        public static string UrlDecode(string value)
        {
            return Uri.UnescapeDataString(value.Replace("+", " "));
        }
    }
}
