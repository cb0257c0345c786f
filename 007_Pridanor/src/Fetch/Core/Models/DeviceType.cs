/*
 * Immutable description of one device type: every value is fixed by the constructor and exposed
 * only through get-only properties.
 */
namespace Pridanor.Fetch.Core.Models
{
    public class DeviceType
    {
        private string _deviceTypeId;
        private string _deviceFamily;
        private string _humanReadableShortName;
        private string _humanReadableLongName;
        private string _deviceDriverId;

        /// <summary>
        /// ReceiverUpload writes DeviceFamily, DeviceDriverId and DeviceTypeId as device_family,
        /// device_driver_id and device_type. The two human-readable names are not part of that
        /// upload.
        /// </summary>
        public DeviceType(string deviceTypeId, string deviceFamily, string humanReadableShortName, string humanReadableLongName, string deviceDriverId)
        {
            _deviceTypeId = deviceTypeId;
            _deviceFamily = deviceFamily;
            _humanReadableShortName = humanReadableShortName;
            _humanReadableLongName = humanReadableLongName;
            _deviceDriverId = deviceDriverId;
        }

        public string DeviceTypeId { get { return _deviceTypeId; } }
        public string DeviceFamily { get { return _deviceFamily; } }
        public string HumanReadableShortName { get { return _humanReadableShortName; } }
        public string HumanReadableLongName { get { return _humanReadableLongName; } }

        public string DeviceDriverId { get { return _deviceDriverId; } }
    }
}
