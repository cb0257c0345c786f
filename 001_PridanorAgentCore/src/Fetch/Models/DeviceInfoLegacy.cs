/*
 * Holds a flat set of device-reported values as a Newtonsoft.Json data object. Each public
 * property is a plain get/set wrapper over its own private field and carries a JsonProperty
 * attribute that fixes its camelCase JSON name. No property validates, converts or depends on
 * another, so an instance can be filled by deserializing JSON or by setting properties in any
 * order. Keys absent from the JSON leave CLR defaults in place: null for strings, false for bools
 * and DateTime.MinValue for the three times.
 */
using Newtonsoft.Json;
using System;

namespace Pridanor.Agent.Core.Fetch.Models
{
    /// <summary>
    /// With no declared constructor, Newtonsoft builds instances through the implicit parameterless
    /// one, so every member starts at its default until a matching JSON key or a setter overwrites
    /// it.
    /// </summary>
    public class DeviceInfoLegacy
    {
        [JsonProperty("receiverGeneration")]
        public string ReceiverGeneration
        {
            get
            {
                return this.receiverGeneration;
            }
            set
            {
                this.receiverGeneration = value;
            }
        }

        [JsonProperty("productId")]
        public string ProductId
        {
            get
            {
                return this.productId;
            }
            set
            {
                this.productId = value;
            }
        }

        [JsonProperty("productName")]
        public string ProductName
        {
            get
            {
                return this.productName;
            }
            set
            {
                this.productName = value;
            }
        }

        [JsonProperty("softwareNumber")]
        public string SoftwareNumber
        {
            get
            {
                return this.softwareNumber;
            }
            set
            {
                this.softwareNumber = value;
            }
        }

        /// <summary>
        /// The JSON key is "serial", not "serialNumber", so renaming the C# property is harmless,
        /// but changing this attribute stops existing payloads from filling it.
        /// </summary>
        [JsonProperty("serial")]
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
            set
            {
                this.serialNumber = value;
            }
        }

        [JsonProperty("firmware")]
        public string Firmware
        {
            get
            {
                return this.firmware;
            }
            set
            {
                this.firmware = value;
            }
        }

        [JsonProperty("applicationVersion")]
        public string ApplicationVersion
        {
            get
            {
                return this.applicationVersion;
            }
            set
            {
                this.applicationVersion = value;
            }
        }

        [JsonProperty("resourceVersion")]
        public string ResourceVersion
        {
            get
            {
                return this.resourceVersion;
            }
            set
            {
                this.resourceVersion = value;
            }
        }

        [JsonProperty("bootloaderVersion")]
        public string BootloaderVersion
        {
            get
            {
                return this.bootloaderVersion;
            }
            set
            {
                this.bootloaderVersion = value;
            }
        }

        [JsonProperty("transmitterId")]
        public string TransmitterId
        {
            get
            {
                return this.transmitterId;
            }
            set
            {
                this.transmitterId = value;
            }
        }

        /// <summary>
        /// A missing "isBlinded" key reads as false, so absent data cannot be told apart from an
        /// explicit false; the same holds for IsMgdl and HasEgvData.
        /// </summary>
        [JsonProperty("isBlinded")]
        public bool IsBlinded
        {
            get
            {
                return this.isBlinded;
            }
            set
            {
                this.isBlinded = value;
            }
        }

        [JsonProperty("isMgdl")]
        public bool IsMgdl
        {
            get
            {
                return this.isMgdl;
            }
            set
            {
                this.isMgdl = value;
            }
        }

        /// <summary>
        /// Because this is a non-nullable DateTime, a missing key leaves DateTime.MinValue, while
        /// an explicit JSON null makes Newtonsoft deserialization throw; SystemTime and DisplayTime
        /// behave the same.
        /// </summary>
        [JsonProperty("realTimeClock")]
        public DateTime RealTimeClock
        {
            get
            {
                return this.realTimeClock;
            }
            set
            {
                this.realTimeClock = value;
            }
        }

        [JsonProperty("systemTime")]
        public DateTime SystemTime
        {
            get
            {
                return this.systemTime;
            }
            set
            {
                this.systemTime = value;
            }
        }

        [JsonProperty("displayTime")]
        public DateTime DisplayTime
        {
            get
            {
                return this.displayTime;
            }
            set
            {
                this.displayTime = value;
            }
        }

        [JsonProperty("hasEgvData")]
        public bool HasEgvData
        {
            get
            {
                return this.hasEgvData;
            }
            set
            {
                this.hasEgvData = value;
            }
        }

        /// <summary>
        /// Kept as an opaque string; nothing in this type parses, trims or checks it.
        /// </summary>
        [JsonProperty("cursorKey")]
        public string CursorKey
        {
            get
            {
                return this.cursorKey;
            }
            set
            {
                this.cursorKey = value;
            }
        }

        /// <summary>
        /// These backing fields are private and carry no attributes, so Newtonsoft's default
        /// contract ignores them and serializes only the attributed properties above.
        /// </summary>
        private string receiverGeneration;
        private string productId;
        private string productName;
        private string softwareNumber;
        private string serialNumber;
        private string firmware;
        private string applicationVersion;
        private string resourceVersion;
        private string bootloaderVersion;
        private string transmitterId;
        private bool isBlinded;
        private bool isMgdl;
        private DateTime realTimeClock;
        private DateTime systemTime;
        private DateTime displayTime;
        private bool hasEgvData;
        private string cursorKey;
    }
}
