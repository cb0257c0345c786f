/*
 * Sends a byte payload by HTTP POST, writing it in 1024-byte blocks and reporting progress, then
 * returns the status code with the response body decoded as UTF-8. A static DebugMode flag applies
 * to every instance and bypasses the network completely: the payload is traced and a placeholder
 * result is returned. Error statuses that arrive inside a WebException are returned like normal
 * results. Failures with no response attached propagate to the caller. The returned Task is
 * already completed, because all of the work runs synchronously before post returns.
 */
#region Using Directives

using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

#endregion

namespace Pridanor.Agent.Core.Fetch.Communications
{
    /// <summary>
    /// This class encapsulates all of the logic for HTTP communications.
    /// </summary>
    public class LordaTorAPI : DataPoster
    {
        #region Private static variables
        /// <summary>
        /// With a 2500-byte payload the loop writes 1024, 1024 and then 452 bytes, reporting
        /// progress at 1024, 2048 and 2500.
        /// </summary>
        private static readonly int WRITE_BLOCK_SIZE = 1024;

        /// <summary>
        /// A static backing field, so changing DebugMode affects every LordaTorAPI in the process.
        /// </summary>
        private static bool mj;

        /// <summary>
        /// Default value: false
        /// </summary>
        public static bool DebugMode
        {
            set { mj = value; }
            get { return mj; }
        }

        #endregion

        #region Constructor

        public LordaTorAPI(ILogger logger, IHttpWebRequestFactory httpWebRequestFactory) : base(logger, httpWebRequestFactory)
        {
        }
        #endregion

        #region Public routines
        /// <summary>
        /// Attempts to POST the given data to the specified url.
        /// </summary>
        /// <param name="url"> URL to request </param>
        /// <param name="computerInfo"> contains operating system and application version </param>
        /// <param name="contentType">The constructed content-type header</param>
        /// <param name="postData">The data to be posted in the request, if any</param>
        /// <returns>The HTTP status code and response body, if successful.</returns>
        protected override Task<(HttpStatusCode, string)> post(string url, byte[] postData, string contentType,
            IComputerInformation computerInfo, System.Collections.Generic.Dictionary<string, string> headers = null)
        {
            string responseStr = null;
            // Unused is the result callers receive when nothing was sent or no response object was
            // obtained.
            HttpStatusCode httpStatus = HttpStatusCode.Unused;

            if (DebugMode)
            {
                // A null payload is traced as an empty string.
                Trace.WriteLine("**LordaTorAPI**:Post = " + (postData == null ? string.Empty : Encoding.UTF8.GetString(postData)));
                Trace.WriteLine("*****************");
                return Task.FromResult((httpStatus, responseStr));
            }

            // The content length is 0 when there is no payload. The user agent is built from the
            // operating system and the application version.
            HttpWebRequest request = m_webRequestFactory.Create(url, contentType, postData == null ? 0 : postData.Length,
                    "DesktopApp/" + computerInfo.OperatingSystem + "#" + computerInfo.AppVersionInfo);

            using (Stream dataStream = request.GetRequestStream())
            {
                if (postData != null && dataStream != null)
                {
                    int sent = 0;
                    // The do-while runs at least once, so an empty array performs a single
                    // zero-length write and reports progress 0 of 0.
                    do
                    {
                        int count = Math.Min(postData.Length - sent, WRITE_BLOCK_SIZE);
                        dataStream.Write(postData, sent, count);
                        sent += count;

                        // statusHandler comes from DataPoster and is optional, so progress is
                        // reported only when one is set.
                        if (statusHandler != null)
                        {
                            statusHandler.SetProgress((uint)sent, (uint)postData.Length, ReceiverAction.TransferringDataToServer);
                        }
                    }
                    while (sent < postData.Length);
                }
            }

            HttpWebResponse response = null;
            try
            {
                // HttpWebRequest throws WebException for non-success statuses such as 404 or 500,
                // as well as for transport failures.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // Using the attached response lets the caller receive the status and body of an
                // error reply. Failures without a response, such as a refused connection, are
                // rethrown.
                if (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                else
                {
                    throw ex;
                }
            }
            if (response != null)
            {
                // The body is always decoded as UTF-8, whatever charset the response declares.
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    responseStr = streamReader.ReadToEnd();
                    logger?.WriteInfo(String.Format("Response Http Status Code {0}", (int)response.StatusCode));
                    logger?.WriteInfo("Response: " + responseStr);
                }
                httpStatus = response.StatusCode;
                // Closing the response releases the underlying connection for reuse.
                response.Close();
            }
            logger?.WriteInfo("==No response==");

            return Task.FromResult((httpStatus, responseStr));
        }
        #endregion
    }
}
