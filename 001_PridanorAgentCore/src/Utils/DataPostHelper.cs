/*
 * Reports telemetry events as query-string parameters on an HTTP GET, through one HttpClient
 * shared by all calls. Callers build the parameter set with GetWinParameters or GetMacParameters
 * and pass it to SendMessage. SendMessage catches exceptions and only logs them, and it also logs
 * any status other than Accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Pridanor.Agent.Core.Utils
{
    public class DataPostHelper
    {
        private static HttpClient httpClient = new HttpClient();
        private const string devEndpoint = "https://dev.telemetry.example/202";
        private const string prodEndpoint = "https://telemetry.example/202";


        public static  async Task SendMessage(Dictionary<string, object> parameters, string domain, ILogger logger)
        {
            var message = "";
            try
            {
                // The endpoint is picked by a fixed substring in the domain; every other domain
                // goes to the production endpoint.
                var endpoint = domain.Contains("dexcomdev") ? devEndpoint : prodEndpoint;
                // Removing first lets Add succeed when the caller already set "time", replacing it
                // with the current UTC timestamp; this changes the caller's dictionary.
                parameters.Remove("time");
                parameters.Add("time", DateTime.UtcNow.ToString("yyy-MM-dd HH:mm:ss.fff"));
                // Each key and value is encoded on its own, so the "=" and "&" separators stay literal.
                message = string.Join("&", parameters.Select(KeyValuePair => string.Format("{0}={1}", WebUtility.UrlEncode(KeyValuePair.Key), WebUtility.UrlEncode(Convert.ToString(KeyValuePair.Value)))));
                var uri = $"{endpoint}?{message}";
                var response = await httpClient.GetAsync(uri);
                if(response.StatusCode != HttpStatusCode.Accepted)
                {
                    logger.WriteInfo($"Endpoint returned {response.StatusCode}");
                }

            }
            catch(Exception ex)
            {
                logger.WriteError($"exception {ex} ignored for {message}");
            }
            
        }
        public static Dictionary<string, object> GetWinParameters(string productString, string status)
        {
            // The Windows variant matches lowercase "agent" and the Mac variant matches "Agent",
            // both case-sensitively; any other product string maps to "fetch".
            var product = productString.Contains("agent") ? "agent" : "fetch";
            return new Dictionary<string, object>
            {
                { "os", "win" },
                { "product", product },
                { "event", status }
            };
        }
         public static Dictionary<string, object> GetMacParameters(string productString, string status)
        {
            var product = productString.Contains("Agent") ? "agent" : "fetch";
            return new Dictionary<string, object>
            {
                { "os", "mac" },
                { "product", product },
                { "event", status }
            };
        }
       }
}
