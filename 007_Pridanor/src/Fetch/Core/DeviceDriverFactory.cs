/*
 * Maps a device family name to its driver through one shared static factory instance; each call
 * builds a new driver bound to the given container.
 */
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using Unity;
using System;
using Pridanor.Fetch.Core.Devices;

namespace Pridanor.Fetch.Core
{
    public class DeviceDriverFactory
    {
        private static readonly DeviceDriverFactory _instance = new DeviceDriverFactory();

        public static DeviceDriverFactory Instance
        {
            get { return _instance; }
        }

        public IDeviceFamilyDriver LoadDriverForDeviceFamily(UnityContainer container, string deviceFamily = "pridanor")
        {
            IDeviceFamilyDriver driver = null;
            // Matching ignores case; a null name or any family other than pridanor leaves driver
            // null, which is returned.
            switch(deviceFamily?.ToLower())
            {
                case "pridanor": driver = new PridanorDeviceFamily(container); break;
            }

            return driver;
        }
    }
}
