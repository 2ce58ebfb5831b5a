/*
 * Builds a multipart/form-data body in memory and posts it with the proxy picked from the
 * connection settings. MultipartFormDataPost first calls GetMultipartFormData so the full body
 * length is known, then sets the proxy from GetProxy, writes the body and returns the server's
 * response. The caller owns that response and must close it. GetProxy is internal, so other code
 * can reuse the same proxy choice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace CardReader
{
    /// <summary>
    /// Sends a multipart/form-data POST with the proxy chosen in the connection settings.
    /// </summary>
    public static class FormUpload
    {
        /// <summary>
        /// A file field of the form; every other value is sent as text.
        /// </summary>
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

        public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters)
        {
            // The "N" format gives 32 hex digits without hyphens, so the boundary is ten dashes
            // plus those digits. Being random, it is unlikely to occur inside the file bytes.
            string boundary = "----------" + Guid.NewGuid().ToString("N");
            byte[] formData = GetMultipartFormData(postParameters, boundary);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.UserAgent = userAgent;
            // ContentLength has to be set before GetRequestStream and must match the bytes
            // written, which is why the body is built completely first.
            request.ContentLength = formData.Length;
            request.Proxy = GetProxy();

            using (Stream requestStream = request.GetRequestStream())
                requestStream.Write(formData, 0, formData.Length);

            // GetResponse throws WebException for error status codes, so this returns only on
            // success.
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// None: no proxy; Auto: the system's; Custom: address and port, with the stored
        /// credentials when a user name is set.
        /// </summary>
        internal static IWebProxy GetProxy()
        {
            var settings = Properties.Settings.Default;
            switch (settings.ProxyType)
            {
                case Properties.Settings.ProxyTypeEnum.Auto:
                    return WebRequest.GetSystemWebProxy();
                case Properties.Settings.ProxyTypeEnum.Custom:
                    var proxy = new WebProxy(settings.ProxyAddress, settings.ProxyPort);
                    // Credentials are attached only when a user name is set; otherwise the proxy
                    // is used without authentication.
                    if (!string.IsNullOrEmpty(settings.ProxyUser))
                        proxy.Credentials = new NetworkCredential(settings.ProxyUser, settings.ProxyPass);
                    return proxy;
                default:
                    // None, or any value outside the enum, gives null, and a null Proxy makes
                    // HttpWebRequest connect directly.
                    return null;
            }
        }

        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            Encoding encoding = Encoding.UTF8;
            MemoryStream formDataStream = new MemoryStream();
            foreach (var param in postParameters)
            {
                string header;
                // FileParameter values become a part with a filename and octet-stream type,
                // followed by their raw bytes. Any other value is placed inline through
                // string.Format, as its ToString text. For example, token "abc" becomes
                // "--B\r\nContent-Disposition: form-data; name=\"token\"\r\n\r\nabc\r\n".
                FileParameter file = param.Value as FileParameter;
                if (file != null)
                    header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                        boundary, param.Key, file.FileName);
                else
                    header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary, param.Key, param.Value);
                byte[] headerBytes = encoding.GetBytes(header);
                formDataStream.Write(headerBytes, 0, headerBytes.Length);
                if (file != null)
                    formDataStream.Write(file.File, 0, file.File.Length);
                // CRLF ends every part; its UTF-8 form is exactly 2 bytes.
                formDataStream.Write(encoding.GetBytes("\r\n"), 0, 2);
            }
            // The closing delimiter is the boundary with a trailing "--".
            byte[] footer = encoding.GetBytes("--" + boundary + "--\r\n");
            formDataStream.Write(footer, 0, footer.Length);
            return formDataStream.ToArray();
        }
    }
}
