using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.Win32;

namespace Pridanor.ReceiverApi
{
    /// <summary>
    /// A receiver the system registry lists: the device instance (named by its serial number) and its COM port.
    /// Tag holds what the program reads from the receiver itself.
    /// </summary>
    public class DeviceRegistryInfo : IComparable<DeviceRegistryInfo>
    {
        public string SerialNumber { get; set; }
        public string Path { get; set; }
        public string PortName { get; set; }
        public int PortNumber { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// By serial number, then by registry path.
        /// </summary>
        public int CompareTo(DeviceRegistryInfo other)
        {
            int result = string.CompareOrdinal(SerialNumber, other.SerialNumber);
            return result != 0 ? result : string.CompareOrdinal(Path, other.Path);
        }

        /// <summary>
        /// The receiver's registry entry as an element of the given document (the reset log keeps it).
        /// </summary>
        public XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement("DeviceRegistryInfo");
            element.SetAttribute("SerialNumber", SerialNumber);
            element.SetAttribute("Path", Path);
            element.SetAttribute("PortName", PortName);
            element.SetAttribute("PortNumber", PortNumber.ToString(CultureInfo.InvariantCulture));
            return element;
        }
    }

    /// <summary>
    /// Finds the commercial receivers through the system registry (HKEY_LOCAL_MACHINE): Windows lists each
    /// receiver ever plugged in as a device instance under the USB enumerator key (its COM port in "Device
    /// Parameters", ConfigFlags marking a failed driver install), and each port present now under the serial
    /// device map.
    /// </summary>
    public static class GlobalReceiverRegistryTools
    {
        public const string ReceiverEnumKeyPath = @"SYSTEM\CurrentControlSet\Enum\USB\PridaNorGlobalReceiver";
        public const string SerialDeviceMapKeyPath = @"HARDWARE\DEVICEMAP\SERIALCOMM";
        public const string Vcp1002DriverKeyPath = @"SYSTEM\CurrentControlSet\Services\PridaNorVcp1002";
        private const int ConfigFlagFailedInstall = 0x40;

        /// <summary>
        /// The receivers attached now, sorted by serial number then path.
        /// </summary>
        public static List<DeviceRegistryInfo> GetAttachedGlobalReceiverDeviceList()
        {
            List<string> presentPorts = new List<string>();
            using (RegistryKey deviceMap = Registry.LocalMachine.OpenSubKey(SerialDeviceMapKeyPath))
            {
                if (deviceMap != null)
                {
                    presentPorts.AddRange(deviceMap.GetValueNames().Select(name => deviceMap.GetValue(name) as string));
                }
            }

            List<DeviceRegistryInfo> devices = DoGetReceiverInstances().Where(device => presentPorts.Contains(device.PortName, StringComparer.OrdinalIgnoreCase)).ToList();
            devices.Sort();
            return devices;
        }

        /// <summary>
        /// The receivers whose driver install failed.
        /// </summary>
        public static List<DeviceRegistryInfo> GetListOfFailedAttachedReceivers()
        {
            List<DeviceRegistryInfo> failed = new List<DeviceRegistryInfo>();
            foreach (DeviceRegistryInfo device in DoGetReceiverInstances())
            {
                using (RegistryKey instance = Registry.LocalMachine.OpenSubKey(device.Path))
                {
                    if ((Convert.ToInt32(instance.GetValue("ConfigFlags", 0), CultureInfo.InvariantCulture) & ConfigFlagFailedInstall) != 0)
                    {
                        failed.Add(device);
                    }
                }
            }
            return failed;
        }

        public static bool IsEvidenceOfPridaNorCommercialGlobalReceiverEverAttached()
        {
            using (RegistryKey receivers = Registry.LocalMachine.OpenSubKey(ReceiverEnumKeyPath))
            {
                return receivers != null && receivers.SubKeyCount > 0;
            }
        }

        public static bool IsPridaNorCommercialGlobalReceiverCurrentlyAttached()
        {
            return GetAttachedGlobalReceiverDeviceList().Count > 0;
        }

        public static bool IsPridaNorVcp1002DriverInstalled()
        {
            using (RegistryKey driver = Registry.LocalMachine.OpenSubKey(Vcp1002DriverKeyPath))
            {
                return driver != null;
            }
        }

        private static List<DeviceRegistryInfo> DoGetReceiverInstances()
        {
            List<DeviceRegistryInfo> devices = new List<DeviceRegistryInfo>();
            using (RegistryKey receivers = Registry.LocalMachine.OpenSubKey(ReceiverEnumKeyPath))
            {
                if (receivers == null)
                {
                    return devices;
                }
                foreach (string serialNumber in receivers.GetSubKeyNames())
                {
                    string path = ReceiverEnumKeyPath + @"\" + serialNumber;
                    using (RegistryKey parameters = Registry.LocalMachine.OpenSubKey(path + @"\Device Parameters"))
                    {
                        string portName = parameters == null ? null : parameters.GetValue("PortName") as string;
                        int portNumber;
                        if (portName != null && portName.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(portName.Substring(3), NumberStyles.Integer, CultureInfo.InvariantCulture, out portNumber))
                        {
                            devices.Add(new DeviceRegistryInfo { SerialNumber = serialNumber, Path = path, PortName = portName, PortNumber = portNumber });
                        }
                    }
                }
            }
            return devices;
        }
    }
}
