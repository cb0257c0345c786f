/*
 * Holds one run's parameters as properties filled from a query-string collection, with one shared
 * Default instance. HaveAllRequiredSettings then tells whether an upload can go ahead.
 */
using System.Collections.Specialized;

namespace Pridanor.Fetch.Core
{
    /// <summary>
    /// The settings of one fetch run, loaded from the query string the agent passes on the command line
    /// (fetch.run: session_id=..&amp;plugin_mode=true&amp;device_family=..&amp;...). BaseURL is where the
    /// result is uploaded.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// One process-wide instance. Every string starts null and PipeResult starts false until
        /// LoadFromURLParameters is called.
        /// </summary>
        public static Settings Default { get; } = new Settings();

        public string BaseURL { get; set; }
        public string CredentialKey { get; set; }
        public string CredentialToken { get; set; }
        public string OwnerKey { get; set; }
        public string OwnerToken { get; set; }
        public string FetchInstance { get; set; }
        public string SystemKey { get; set; }
        public string DeviceFamily { get; set; }
        public string DeviceType { get; set; }
        public string DeviceSerial { get; set; }
        public string TransmitterId { get; set; }
        public string CustomCommand { get; set; }
        public string LogFile { get; set; }
        public bool PipeResult { get; set; }

        public void LoadFromURLParameters(NameValueCollection parameters)
        {
            // NameValueCollection returns null for an absent key, so each unset parameter leaves
            // its property null. Every property is overwritten on each call, with null if need be.
            BaseURL = parameters["base_url"];
            CredentialKey = parameters["credential_key"];
            CredentialToken = parameters["credential_token"];
            OwnerKey = parameters["owner_key"];
            OwnerToken = parameters["owner_token"];
            FetchInstance = parameters["fetch_instance"];
            SystemKey = parameters["system_key"];
            DeviceFamily = parameters["device_family"];
            DeviceType = parameters["device_type"];
            DeviceSerial = parameters["device_serial"];
            TransmitterId = parameters["transmitter_id"];
            CustomCommand = parameters["custom_command"];
            LogFile = parameters["log_file"];
            // An exact, case-sensitive match: "True" or "1" gives false. A repeated key such as
            // pipe_result=true given twice reads "true,true" from NameValueCollection, which also
            // gives false.
            PipeResult = parameters["pipe_result"] == "true";
        }

        /// <summary>
        /// An upload needs the base URL and the customer credentials.
        /// </summary>
        public bool HaveAllRequiredSettings()
        {
            // Null and empty both count as missing. The owner, device and other fields are not
            // required by this check.
            return !string.IsNullOrEmpty(BaseURL) && !string.IsNullOrEmpty(CredentialKey) && !string.IsNullOrEmpty(CredentialToken);
        }
    }
}
