/*
 * Checks whether a URI answers over HTTP and logs the outcome, plus the proxy in use when the
 * check fails. Ping first lets an app.config pingTimeout value replace the timeout. It then sends
 * a GET over TLS 1.2 with a certificate callback that rejects any SSL policy error, and it reports
 * success only for statuses 200 through 399. Every failure is logged and returns false rather than
 * throwing.
 */
using Pridanor.Agent.Core.Config;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Pridanor.Agent.Core.Utils
{
    /// <summary>
    /// Debugging tools
    /// </summary>
    public class DiagTools
    {
        private ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagTools"/> class.
        /// </summary>
        public DiagTools(ILogger logger)
        {
            logger.ThrowOnNull(() => logger);
            this.logger = logger;
        }

        /// <summary>
        /// Resolves the Proxy and tries to contact the specified uri.
        /// </summary>
        /// <param name="requestUri">Request uri</param>
        /// <param name="timeoutSeconds">timeout in seconds</param>
        /// <returns>
        /// return true if there is a status code and it is greater than or equal to 200
        /// and less than 400, returns false otherwise.
        /// </returns>
        public bool Ping(Uri requestUri, int timeoutSeconds = 5)
        {
            requestUri.ThrowOnNull(() => requestUri);

            // If app.config setting found, override
            timeoutSeconds = pingTimeoutSettings(timeoutSeconds);
            // This check runs after the config override, so a pingTimeout of 0 or below in config
            // throws here even when the caller passed a valid value; e.g. pingTimeout="10" gives a
            // 10000 ms request timeout.
            if (timeoutSeconds <= 0) throw new ArgumentException("must be greater than 0", "timeoutSeconds");

            bool success = false;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.Method = "GET";
            request.Timeout = timeoutSeconds * 1000;
            request.UserAgent = "LordaTor Agent";
            request.AllowAutoRedirect = true;
            request.KeepAlive = false;
            request.ProtocolVersion = HttpVersion.Version11;
            // Both ServicePointManager settings here are process-wide, so they also apply to every
            // later HttpWebRequest the process makes, not only to the ping.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(remoteCertValidation);

            try
            {
                logger.WriteInfo("attempting to ping " + requestUri.AbsoluteUri);

                // GetResponse throws WebException for 4xx and 5xx statuses, so those reach the
                // catch block and success stays false; redirects are followed before the status is
                // read.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    reader.ReadToEnd();
                }

                int code = (int)response.StatusCode;
                success = code >= 200 && code < 400;

                logger.WriteInfo(string.Format("ping uri: {0} response: {1}", requestUri.AbsoluteUri, code));
            }
            catch (Exception ex)
            {
                string proxy = "NOT FOUND!";
                if (request != null && request.Proxy.IsNotNull())
                {
                    // GetProxy returns the destination URI itself when the proxy is bypassed for
                    // it, so the log then shows the target instead of a proxy.
                    proxy = request.Proxy.GetProxy(requestUri).ToString();
                }

                string err = "unable to ping " + requestUri.ToString() + " via proxy " + proxy;
                logger.WriteError(err, ex);
            }

            return success;
        }

        private int pingTimeoutSettings(int fallbackTimeout)
        {
            try
            {
                int result;
                // A missing key yields null, which TryParse rejects, so the caller's value is
                // kept.
                if (Int32.TryParse( ConfigurationManager.AppSettings["pingTimeout"], out result))
                {
                    return result;
                }
            }
            catch (ConfigurationErrorsException)
            {
                return fallbackTimeout;
            }

            return fallbackTimeout;
        }

        private bool remoteCertValidation( object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Returning false makes the request fail with a WebException, which Ping logs as
            // unreachable; no certificate with any policy error is accepted.
            if( sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                string msg = $"The SSL Policy Error '{sslPolicyErrors.ToString()}' was detected during a ping.";
                logger.WriteWarning(msg);
                return false;
            }

            return true;
        }
    }
}
