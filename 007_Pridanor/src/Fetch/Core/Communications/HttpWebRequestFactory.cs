/*
 * Creates HttpWebRequest objects for a URL, either plain or preset as POSTs that accept XML
 * responses.
 */
using Pridanor.Fetch.Core.Interfaces;
using System.Net;

namespace Pridanor.Fetch.Core.Communications
{
    public class HttpWebRequestFactory : IHttpWebRequestFactory
    {
        public HttpWebRequest Create(string uri)
        {
            // Sets the process-wide protocol on every call, so it also applies to any other
            // request this process makes afterwards.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            return (HttpWebRequest)WebRequest.Create(uri);
        }

        public HttpWebRequest Create(string url, string contentType, int contentLength, string userAgent)
        {
            var request = Create(url);

            request.Method = "POST";

            // A null content type leaves the request's default unchanged.
            if (contentType != null)
            {
                request.ContentType = contentType;
            }

            request.Accept = "application/xml, text/xml";
            request.UserAgent = userAgent;
            request.ContentLength = contentLength;

            return request;
        }
    }
}
