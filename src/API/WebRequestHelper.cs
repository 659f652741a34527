/*
 * Sends the API's GET and POST requests. The parameters are joined as key=value pairs with "&",
 * as the callers give them (the callers escape what needs it). requestSent runs on the caller's
 * thread before the request goes out; requestReceived gets the body of a 2xx reply and
 * requestFailed a short message for the user, both on the response's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Pelretix.Utils;

namespace Pelretix.API
{
    public class WebRequestHelper
    {
        private const string REQUEST_FAILED = "网络连接失败，请稍后重试";

        public static void DoGetRequest(string url, Dictionary<string, string> parameters, Action requestSent, Action<string> requestReceived, Action<string> requestFailed)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "?" + JoinParameters(parameters));
            request.Method = "GET";
            requestSent();
            BeginGetResponse(request, requestReceived, requestFailed);
        }

        public static void DoPostRequest(string url, Dictionary<string, string> parameters, Action requestSent, Action<string> requestReceived, Action<string> requestFailed)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = StringUtil.ToBytes(JoinParameters(parameters));
            requestSent();
            BeginWriteBody(request, body, () => BeginGetResponse(request, requestReceived, requestFailed), requestFailed);
        }

        // 写入请求体后再接着取回应; 写入失败时报告 requestFailed
        internal static void BeginWriteBody(HttpWebRequest request, byte[] body, Action bodyWritten, Action<string> requestFailed)
        {
            request.BeginGetRequestStream(ar =>
            {
                try
                {
                    using (Stream stream = request.EndGetRequestStream(ar))
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception)
                {
                    requestFailed(REQUEST_FAILED);
                    return;
                }
                bodyWritten();
            }, null);
        }

        // 2xx 的回应体交给 requestReceived; 其余回应 (WebException) 和网络错误交给 requestFailed
        internal static void BeginGetResponse(HttpWebRequest request, Action<string> requestReceived, Action<string> requestFailed)
        {
            request.BeginGetResponse(ar =>
            {
                string result;
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(ar))
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        result = reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    requestFailed(REQUEST_FAILED);
                    return;
                }
                requestReceived(result);
            }, null);
        }

        private static string JoinParameters(Dictionary<string, string> parameters)
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                pairs.Add(pair.Key + "=" + pair.Value);
            }
            return string.Join("&", pairs.ToArray());
        }
    }
}
