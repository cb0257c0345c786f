namespace Pridanor.Agent.Core.Fetch.Models
{
    /// <summary>
    /// Description of a device type, as the upload report (ReceiverUpload) names it.
    /// </summary>
    public class DeviceType
    {
        public DeviceType(string deviceTypeId, string deviceFamily, string deviceDriverId)
        {
            DeviceTypeId = deviceTypeId;
            DeviceFamily = deviceFamily;
            DeviceDriverId = deviceDriverId;
        }

        public string DeviceTypeId { get; private set; }
        public string DeviceFamily { get; private set; }
        public string DeviceDriverId { get; private set; }
    }
}
