/*
 * Uploads pictures as multipart/form-data: string values go as form fields and FileParameters
 * as file parts. The reply body goes to the callback, or null when the upload fails, which the
 * pages show as a failed upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pelretix.Utils;

namespace Pelretix.API
{
    public class UploadFileRequest
    {
        public class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }

            public FileParameter(byte[] file, string fileName)
            {
                File = file;
                FileName = fileName;
            }
        }

        public class HttpMultipartFormRequest
        {
            public void AsyncHttpRequest(string url, Dictionary<string, object> parameters, Action<string> received)
            {
                string boundary = "----------" + Guid.NewGuid().ToString("N");
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                Action<string> failed = error => received(null);
                WebRequestHelper.BeginWriteBody(request, GetMultipartFormData(parameters, boundary),
                    () => WebRequestHelper.BeginGetResponse(request, received, failed), failed);
            }

            private static byte[] GetMultipartFormData(Dictionary<string, object> parameters, string boundary)
            {
                MemoryStream stream = new MemoryStream();
                foreach (KeyValuePair<string, object> param in parameters)
                {
                    StringUtil.WriteBytes(stream, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + param.Key + "\"");
                    FileParameter file = param.Value as FileParameter;
                    if (file != null)
                    {
                        StringUtil.WriteBytes(stream, "; filename=\"" + file.FileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                        stream.Write(file.File, 0, file.File.Length);
                        StringUtil.WriteBytes(stream, "\r\n");
                    }
                    else
                    {
                        StringUtil.WriteBytes(stream, "\r\n\r\n" + param.Value + "\r\n");
                    }
                }
                StringUtil.WriteBytes(stream, "--" + boundary + "--\r\n");
                return stream.ToArray();
            }
        }
    }
}
