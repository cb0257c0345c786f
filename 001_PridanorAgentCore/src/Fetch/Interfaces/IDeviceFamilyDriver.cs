/*
 * Driver for one device family that lists connected devices, fetches their data and runs device
 * commands such as blinding, reset, transmitter pairing and firmware update. Its members line up
 * with IClarityCommandExecutor's: data reads return a FetchResult, and simple commands return a
 * FetchErrorCode. It is disposable and also has a separate Cleanup method.
 */
using Pridanor.Agent.Core.Fetch.ClarityAuthenticator;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pridanor.Agent.Core.Fetch.Interfaces
{
    public interface IDeviceFamilyDriver : IDisposable
    {
        IStatusHandler StatusHandler { get; set; }

        List<DeviceInfoLegacy> GetDeviceList(ClarityAuthParameters authInfo = null, ILogger logger = null);

        /// <summary>
        /// A status handler is passed in here as well as held by StatusHandler; with no cursor the
        /// cursor is null, and binary is the default format.
        /// </summary>
        FetchResult Fetch(IStatusHandler statusHander, string domainUrl, int[] excludedPartitions, JObject cursorJson = null, UploadFormat format = UploadFormat.binary);

        FetchResult ExecuteCommand(string deviceType, string command, string deviceSerial, string transmitterId);

        void Cleanup();

        string DisplayName { get; }

        FetchErrorCode Blind(string deviceSerial);

        FetchErrorCode Unblind(string deviceSerial);

        FetchErrorCode Reset(string deviceSerial);

        /// <summary>
        /// ResetReader and PairWithTransmitter are the only asynchronous commands; the others
        /// return their code directly.
        /// </summary>
        Task<FetchErrorCode> ResetReader(string deviceSerial);

        Task<FetchErrorCode> PairWithTransmitter(string transmitterId);
        Dictionary<string, object> ConnectToReader();
        FWUpgradeResult UpdateFirmware(string receiverSerial, string imageUrl, string imageChecksum, int writingApplicationTimeout, int writingResourceTimeout, int writingBootloaderTimeout, int firmwareUpdateTimeout, IStatusHandler statusHandler);
    }
}
