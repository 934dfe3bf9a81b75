using System;
using System.IO;
using System.Net;
using System.Xml.XPath;

namespace SELVEREN.Common.Web
{
    /// <summary>
    /// Represents a HTTP server to post data.
    /// </summary>
    public class HttpServer : IHttpServer
    {
        #region Implementation of IHttpServer

        /// <summary>
        /// Determines if the HTTP server is available.
        /// </summary>
        /// <param name="serverUri">The Uri of the server.</param>
        /// <returns>Returns true if available, otherwise false.</returns>
        public Boolean IsAvailable(Uri serverUri)
        {
            try
            {
                var request = WebRequest.Create(serverUri) as HttpWebRequest;

                if (request != null)
                {
                    request.Timeout = 3000;
                    request.Method = "HEAD";

                    using (var response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response != null)
                        {
                            var statusCode = (int) response.StatusCode;

                            if (statusCode >= 100 && statusCode < 400)
                            {
                                return true;
                            }
                            
                            if (statusCode >= 500 && statusCode <= 510)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Posts the specified data to the server.
        /// </summary>
        /// <param name="postUri">The uri to post the data.</param>
        /// <param name="data">The data to post.</param>
        /// <param name="timeout">The amount of time to wait for the post.</param>
        /// <param name="contentType">The content type of the post.</param>
        /// <returns>The body of the server's response.</returns>
        public String PostData(Uri postUri, Byte[] data, Int32 timeout, String contentType)
        {
            WebRequest request = WebRequest.Create(postUri);

            request.Method = @"POST";
            request.ContentType = contentType;
            request.ContentLength = data.Length;
            request.Timeout = timeout;

            using (Stream stream = request.GetRequestStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                stream.Write(data, 0, data.Length);
                using (WebResponse webResponse = request.GetResponse())
                {
                    if (webResponse == null)
                    {
                        return string.Empty;
                    }

                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        if (responseStream == null)
                        {
                            return string.Empty;
                        }

                        using (var streamReader = new StreamReader(responseStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
