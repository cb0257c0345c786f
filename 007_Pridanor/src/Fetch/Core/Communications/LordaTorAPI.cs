/*
 * Uploads a fetch result as UTF-8 XML in a POST to the configured base URL plus "/device_fetches",
 * with the credential, instance and owner settings as query parameters. It then hands the result's
 * dictionary to the agent communication object. PostException turns an exception into a failed
 * FetchResult and sends it through the same path, but only when all required settings exist. The
 * container supplies the logger and agent communication at construction, and the computer
 * information and request factory on each post. While the static DebugMode is set, nothing goes
 * over the network.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Unity;
using System.Text;
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using System.Net.Security;

namespace Pridanor.Fetch.Core.Communications
{
    public class LordaTorAPI
    {
        /// <summary>
        /// The body is written in chunks of this size so that progress can be reported after each
        /// chunk.
        /// </summary>
        static readonly int WRITE_BLOCK_SIZE = 1024;

        private UnityContainer m_container = null;
        private IAgentCommunication m_eventCallback = null;
        private ILogger logger = null;
        /// <summary>
        /// Static, so it switches sending off or on for every instance at once.
        /// </summary>
        public static bool DebugMode { get; set; }
        public IStatusHandler StatusHandler { get; set; }
        private IHttpWebRequestFactory m_webRequestFactory = null;

        public LordaTorAPI(UnityContainer container)
        {
            m_container = container;
            logger = container.Resolve<ILogger>();
            m_eventCallback = container.Resolve<IAgentCommunication>();
        }

        public void PostResult(FetchResult result)
        {
            string xml = result.ToXml();
            logger.WriteDebug(xml);

            var data = Encoding.UTF8.GetBytes(xml);
            int dataLength = xml.Length;

            NameValueCollection parameters = new NameValueCollection();

            // Add the customer credentials to be passed to Pridanor CARE
            parameters.Add(Settings.Default.CredentialKey, Settings.Default.CredentialToken);
            // "fetch_instance" is added only when set, and the owner pair only when both its key
            // and its token are non-null.
            if (Settings.Default.FetchInstance != null)
            {
                parameters.Add("fetch_instance", Settings.Default.FetchInstance);
            }

            if (Settings.Default.OwnerKey != null && Settings.Default.OwnerToken != null)
            {
                parameters.Add(Settings.Default.OwnerKey, Settings.Default.OwnerToken);
            }

            try
            {
                if (result.Status == FetchStatus.Success)
                {
                    StatusHandler?.SetStatusText("Sending data...");
                }

                // A WebException that carries no response is rethrown by post and lands here,
                // where it is only logged. Any other exception leaves the method before the agent
                // is told.
                post(LordaTorAPI.BuildURL(Settings.Default.BaseURL, "/device_fetches", parameters), data);
            }
            catch (WebException e)
            {
                logger.WriteError("Failed to post fetch result", e);
            }

            // Runs after a successful post and also after a logged WebException, so the agent
            // receives the result either way.
            m_eventCallback.PostResultMessage(result.ToDictionary());
        }

        public void PostException(Exception ex)
        {
            logger.WriteError("PostException", ex);

            // Without the required settings, the exception is only logged.
            if (Settings.Default.HaveAllRequiredSettings())
            {
                try
                {
                    FetchResult result = new FetchResult(m_container);
                    result.FailWithException(ex, FetchErrorCode.NonspecificError);

                    PostResult(result);
                }
                catch (Exception ex2)
                {
                    // Failures while reporting are logged and not rethrown, so PostException does
                    // not throw from its reporting step.
                    logger.WriteError("Another exception occurred while reporting exception to LordaTor", ex2);
                }
            }
        }

        public static string EncodeString(string unescapedString)
        {
            // EscapeDataString turns spaces into %20, which are then swapped for '+'. Example: "a
            // b&c" becomes "a+b%26c".
            return Uri.EscapeDataString(unescapedString).Replace("%20", "+");
        }

        /// <summary>
        /// Keys are appended as they are, and only values are encoded. A key with several values
        /// yields one pair per value. Example: base "B", path "/p", {k: ["x y", "z"]} gives
        /// "B/p?k=x+y&amp;k=z", and an empty collection gives "B/p".
        /// </summary>
        public static string BuildURL(string baseURL, string postPath, NameValueCollection parameters)
        {

            StringBuilder urlBuilder = new StringBuilder();
            urlBuilder.Append(baseURL);
            urlBuilder.Append(postPath);

            if (parameters.Count > 0)
            {
                urlBuilder.Append('?');

                bool first = true;
                foreach (string key in parameters.Keys)
                {
                    foreach (var value in parameters.GetValues(key))
                    {
                        // The flag puts '&' only between pairs, never before the first one.
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            urlBuilder.Append('&');
                        }

                        urlBuilder.Append(key);
                        urlBuilder.Append('=');
                        urlBuilder.Append(EncodeString(value));
                    }
                }
            }

            return urlBuilder.ToString();
        }

        private string post(string url, byte[] postData)
        {
            logger.WriteInfo("About to sendRequestToLordaTor");
            // Logs only the part before '?', keeping the credential query parameters out of the
            // log.
            logger.WriteInfo("Request url " + url.Split('?')[0]);
            
            string respData = null;

            // In debug mode no request is made and null is returned.
            if (!DebugMode)
            {
                var computerInformation = m_container.Resolve<IComputerInformation>();

                m_webRequestFactory = m_container.Resolve<IHttpWebRequestFactory>();
                // The user agent takes the form "LordaTor/<operating system>/<app version>".
                var req = m_webRequestFactory.Create(url,
                    contentType: "text/xml; charset=utf-8",
                    contentLength: postData == null ? 0 : postData.Length,
                    userAgent: "LordaTor/" + computerInformation.OperatingSystem + "/" + computerInformation.AppVersionInfo);

                using (Stream requestWriter = req.GetRequestStream())
                {
                    // A null body is sent with a content length of 0 and nothing is written.
                    if (postData != null && requestWriter != null)
                    {
                        int position = 0;
                        // Example: 2500 bytes are written as 1024, 1024 and 452, reporting
                        // progress 1024/2500, 2048/2500 and 2500/2500. A non-null empty array
                        // still runs once, writing 0 bytes and reporting 0/0.
                        do
                        {
                            int blockSize = Math.Min(postData.Length - position, LordaTorAPI.WRITE_BLOCK_SIZE);
                            requestWriter.Write(postData, position, blockSize);
                            position += blockSize;
                            
                            StatusHandler?.SetProgress((uint)position, (uint)postData.Length);
                        }
                        while(position < postData.Length);

                    }
                }

                HttpWebResponse resp = null;
                try
                {
                    resp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException e)
                {
                    // An HTTP error status arrives as a WebException that carries a response. That
                    // response is read like a normal one so its status and body get logged. Only
                    // failures without any response are rethrown.
                    if (e.Response != null)
                    {
                        resp = (HttpWebResponse)e.Response;
                    }
                    else
                    {
                        throw e;
                    }
                }

                if (resp != null)
                {
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    {
                        respData = sr.ReadToEnd();
                        logger.WriteInfo($"Status Code: {(int)resp.StatusCode}");
                        logger.WriteInfo("Response Body: \r\n" + respData);
                    }
                    resp.Close();
                }

                // Also logged when the server answered with an error status.
                logger.WriteInfo("successfully sent request to Pridanor");
            }
            // This is the response body, or null in debug mode or when no response was obtained.
            return respData;
        }
    }
}
