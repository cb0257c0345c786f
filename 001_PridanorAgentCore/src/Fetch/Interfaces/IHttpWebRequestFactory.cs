using Pridanor.Agent.Core.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Pridanor.Agent.Core.Fetch.Interfaces
{
    /// <summary>
    /// Provides a means to abstract away fetching of instances of <see cref="HttpWebRequest" />.
    /// </summary>
    public interface IHttpWebRequestFactory
    {
        /// <summary>
        /// Creates an instances of <see cref="HttpWebRequest" /> given a URI.
        /// </summary>
        /// <param name="uri">The target URI given as a string.</param>
        /// <returns>An instance of <see cref="HttpWebRequest" />.</returns>
        HttpWebRequest Create (string uri);

        /// <summary>
        /// Creates an instances of <see cref="HttpWebRequest" /> given a URL.
        /// </summary>
        /// <param name="url">The target URL.</param>
        /// <param name="contentType">The value for the Content-Type HTTP header.</param>
        /// <param name="contentLength">The value to use for the HTTP request's Content-Length header.</param>
        /// <param name="userAgent">The value to use for the HTTP request's User-Agent header.</param>
        /// <param name="headers">Any additional headers if needed</param>
        /// <returns>An instance of <see cref="HttpWebRequest" />.</returns>
        HttpWebRequest Create(string url, string contentType, int contentLength, string userAgent, Dictionary<string, string> headers = null);

        /// <summary>
        /// The progress callback reports sent and total counts as uint values tagged with a
        /// ReceiverAction, matching IStatusHandler.SetProgress.
        /// </summary>
        HttpRequestMessage CreateMessage(string url, byte[] content, Action<uint, uint, ReceiverAction> progress, string contentType, string accept, string userAgent, Dictionary<string, string> headers = null);
    }
}
