/*
 * Builds outgoing HTTP POST requests, either as HttpWebRequest objects or as HttpRequestMessage
 * objects whose body reports upload progress. Both HttpWebRequest overloads go through
 * Create(uri), so each one first sets the process-wide TLS protocol. CreateMessage instead wraps
 * the body in ProgressStreamContent so the caller's progress callback fires while bytes are
 * written.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Fetch.Communications {
    public class HttpWebRequestFactory : IHttpWebRequestFactory {
        public HttpWebRequest Create(string uri) {
            // We are forcing the connections to use TLS1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // A URI whose scheme is not http or https yields a different WebRequest subtype, and
            // the cast throws.
            return (HttpWebRequest)WebRequest.Create(uri);
        }

        public HttpWebRequest Create(string url, string contentType, int contentLength, string userAgent, Dictionary<string, string> headers = null) {
            HttpWebRequest httpWebRequest = this.Create(url);
            httpWebRequest.Method = "POST";
            if (contentType != null) {
                httpWebRequest.ContentType = contentType;
            }
            httpWebRequest.Accept = DataPoster.ACCEPT_TYPE;
            httpWebRequest.UserAgent = userAgent;
            // The caller must later write exactly this many bytes to the request stream.
            httpWebRequest.ContentLength = (long)contentLength;
            if (headers != null) {
                foreach (var key in headers.Keys) {
                    httpWebRequest.Headers.Add(key, headers[key]);
                }
            }
            return httpWebRequest;
        }

        public HttpRequestMessage CreateMessage(string url, byte[] content, Action<uint, uint, ReceiverAction> progress, string contentType, string accept, string userAgent, Dictionary<string, string> headers = null) {
            var progressContent = new ProgressStreamContent(content, progress);
            // An unparseable contentType throws FormatException here.
            progressContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType);
            progressContent.Headers.ContentLength = content.Length;

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, new Uri(url)) {
                Content = progressContent
            };

            httpRequestMessage.Headers.Add("User-Agent", userAgent);
            httpRequestMessage.Headers.Add("Accept", accept);

            if (headers != null) {
                foreach (var key in headers.Keys) {
                    httpRequestMessage.Headers.Add(key, headers[key]);
                }
            }

            return httpRequestMessage;
        }
    }
}
