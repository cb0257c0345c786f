/*
 * Creates HTTP requests for a URL, either plain or preset with content type, length and user
 * agent.
 */
using System.Net;

namespace Pridanor.Fetch.Core.Interfaces
{
    public interface IHttpWebRequestFactory
    {
        HttpWebRequest Create(string uri);
        HttpWebRequest Create(string url, string contentType, int contentLength, string userAgent);
    }
}
