/*
 * Picks the device family driver for a device type and auth parameters; IClarityCommandExecutor
 * methods take it optionally.
 */
using Pridanor.Agent.Core.Fetch.ClarityAuthenticator;
using Pridanor.Agent.Core.Fetch.Models;

namespace Pridanor.Agent.Core.Fetch.Interfaces
{
    public interface IDeviceDriverFactory
    {
        IDeviceFamilyDriver GetDeviceFamilyDriver(PridanorDeviceType deviceType, ClarityAuthParameters authParams);
    }
}
