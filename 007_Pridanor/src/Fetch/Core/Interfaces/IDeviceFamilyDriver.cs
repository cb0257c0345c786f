/*
 * Driver for one device family: lists devices, returns a FetchResult from a fetch or a command,
 * reports through a settable status handler, and cleans up.
 */
using System.Collections.Generic;
using Pridanor.Fetch.Core.Models;

namespace Pridanor.Fetch.Core.Interfaces
{
    public interface IDeviceFamilyDriver
    {
        IStatusHandler StatusHandler { get; set; }

        List<DeviceInfo> GetDeviceList();

        FetchResult Fetch(string deviceType = null);

        FetchResult ExecuteCommand(string deviceType, string command, string deviceSerial, string transmitterId);

        void Cleanup();

        string DeviceFamily { get; }

        string DisplayName { get; }
    }
}
