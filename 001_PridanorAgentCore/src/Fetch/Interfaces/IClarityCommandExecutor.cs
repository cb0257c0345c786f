using System.Collections.Generic;
using Pridanor.Agent.Core.Fetch.ClarityAuthenticator;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Pridanor.Agent.Core.Fetch.Interfaces
{
    /// <summary>
    /// Executor for receiver commands; Initialize takes the device type and auth parameters before
    /// the other calls, and disposal releases whatever writer state it set up.
    /// </summary>
    public interface IClarityCommandExecutor : IDisposable
    {
        /// <summary>
        /// Initialize any writer state on the command executor
        /// </summary>
        /// <param name="deviceType">What device will we be writing to?</param>
        /// <param name="authParams">The auth params used to grab what server we are writing to.</param>
        /// <param name="driverFactory">Optional factory used to create the device driver</param>
        void Initialize(PridanorDeviceType deviceType, ClarityAuthParameters authParams, IDeviceDriverFactory driverFactory = null);

        List<DeviceInfoLegacy> GetDeviceList(ClarityAuthParameters authInfo, IDeviceDriverFactory driverFactory = null);

        /// <summary>
        /// The cursor and the excluded partition numbers go through to the driver's Fetch; binary
        /// is the upload format unless xml is asked for.
        /// </summary>
        FetchResult ReadDeviceData(IStatusHandler statusHandler, JObject cursor, string domainUrl, int[] excludedPartitions, UploadFormat format = UploadFormat.binary);

        FetchResult ExecuteCustomCommand(string deviceType, string command, string deviceSerial, string transmitterId);

        FetchErrorCode Blind(string deviceSerial);

        FetchErrorCode Unblind(string deviceSerial);

        FetchErrorCode Reset(string deviceSerial);

        /// <summary>
        /// Reset and ResetReader both take a serial, but only ResetReader is awaitable, so callers
        /// must not treat them as the same call.
        /// </summary>
        Task<FetchErrorCode> ResetReader(string deviceSerial);

        Dictionary<string, object> ConnectToReader();

        Task<FetchErrorCode> PairWithTransmitter(string transmitterId);
        /// <summary>
        /// Each timeout covers its own stage, matching the WritingApplication, WritingResources and
        /// WritingBootloader progress actions; the handler receives progress along the way.
        /// </summary>
        FWUpgradeResult UpdateFirmware(string receiverSerial, string imageUrl, string imageChecksum, int writingApplicationTimeout, int writingResourcesTimeout, int writingBootloaderTimeout, int firmwareUpdateTimeout, IStatusHandler handler);
    }
}
