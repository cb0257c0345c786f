/*
 * Carries a connected device's identity, unit and clock details for JSON exchange through
 * Newtonsoft.Json, with each property mapped to a camelCase key.
 */
using Newtonsoft.Json;
using System;

namespace Pridanor.Fetch.Core.Models
{
    public class DeviceInfo
    {
        [JsonProperty("productId")]
        public string ProductId { get; set; }
        [JsonProperty("productName")]
        public string ProductName { get; set; }
        [JsonProperty("softwareNumber")]
        public string SoftwareNumber { get; set; }
        /// <summary>
        /// The JSON key is "serial", not a name derived from SerialNumber, so renaming the
        /// attribute changes the wire format.
        /// </summary>
        [JsonProperty("serial")]
        public string SerialNumber { get; set; }
        [JsonProperty("firmware")]
        public string Firmware { get; set; }
        [JsonProperty("transmitterId")]
        public string TransmitterId { get; set; }
        [JsonProperty("isBlinded")]
        public bool IsBlinded { get; set; }
        [JsonProperty("isMgdl")]
        public bool IsMgdl { get; set; }
        [JsonProperty("realTimeClock")]
        public DateTime RealTimeClock { get; set; }
        [JsonProperty("systemTime")]
        public DateTime SystemTime { get; set; }
        [JsonProperty("displayTime")]
        public DateTime DisplayTime { get; set; }
    }
}
