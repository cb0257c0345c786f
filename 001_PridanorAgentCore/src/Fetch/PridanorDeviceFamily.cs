/*
 * Drives the older receivers and readers through an IReceiverApi. It lists the one attached
 * receiver and runs the blind, unblind, reset, pair and reader reset commands. Data fetch and
 * firmware update are refused. Most commands first attach and connect, then compare the receiver's
 * serial number with the one the command names, and act only on a match. The outcome is a
 * FetchErrorCode, which FetchResult turns into success or failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pridanor.Agent.Core.Fetch.ClarityAuthenticator;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Models;
using Pridanor.Receiver.Common;
using Newtonsoft.Json.Linq;

namespace Pridanor.Agent.Core.Fetch
{
    /// <summary>
    /// Driver of the older receivers and readers (IReceiverApi of Pridanor.Receiver.Common): the
    /// receiver commands. Their data is fetched by Pridanor.Fetch.exe and their firmware is not
    /// updated by the agent.
    /// </summary>
    public class PridanorDeviceFamily : IDeviceFamilyDriver
    {
        private readonly IReceiverApi api;
        private readonly ILogger logger;
        private readonly AppPaths appPaths;

        public PridanorDeviceFamily(IReceiverApi api, ILogger logger, AppPaths appPaths)
        {
            this.api = api;
            this.logger = logger;
            this.appPaths = appPaths;
        }

        public IStatusHandler StatusHandler { get; set; }

        public string DisplayName { get { return "Pridanor"; } }

        /// <summary>
        /// Both parameters are ignored. The list holds at most one device, and it is empty when no
        /// receiver attaches.
        /// </summary>
        public List<DeviceInfoLegacy> GetDeviceList(ClarityAuthParameters authInfo = null, ILogger logger = null)
        {
            var devices = new List<DeviceInfoLegacy>();
            if (api.AttachReceiver())
            {
                // Every read below needs this connection, which is closed again once the entry is
                // built.
                api.Connect();
                devices.Add(new DeviceInfoLegacy
                {
                    ProductId = api.CachedFirmwareHeader.ProductId,
                    ProductName = api.CachedFirmwareHeader.ProductName,
                    SoftwareNumber = api.CachedFirmwareHeader.SoftwareNumber,
                    SerialNumber = api.ReadReceiverSerialNumber(),
                    Firmware = api.CachedFirmwareHeader.FirmwareVersion,
                    TransmitterId = api.ReadTransmitterId(),
                    IsBlinded = api.ReadBlindMode() == BlindedModeType.Blinded,
                    IsMgdl = api.ReadGlucoseUnits() == GlucoseUnitType.mgPerDL,
                    SystemTime = api.ReadSystemTime(),
                    DisplayTime = api.ReadDisplayTime()
                });
                api.Disconnect();
            }
            return devices;
        }

        public FetchResult Fetch(IStatusHandler statusHander, string domainUrl, int[] excludedPartitions, JObject cursorJson = null, UploadFormat format = UploadFormat.binary)
        {
            // Every call throws NotSupportedException; no FetchResult is ever returned.
            throw new NotSupportedException("The data of this receiver is fetched by Pridanor.Fetch.exe (fetch.run).");
        }

        /// <summary>
        /// The command is matched case-insensitively, and a null or unknown command throws
        /// ArgumentException. Pair uses only transmitterId; the others use only deviceSerial.
        /// Reading .Result does not wait, since both methods return completed tasks.
        /// </summary>
        public FetchResult ExecuteCommand(string deviceType, string command, string deviceSerial, string transmitterId)
        {
            var result = new FetchResult();
            switch (command?.ToLower())
            {
                case "blind":
                    result.ErrorCode = Blind(deviceSerial);
                    break;
                case "unblind":
                    result.ErrorCode = Unblind(deviceSerial);
                    break;
                case "reset":
                    result.ErrorCode = Reset(deviceSerial);
                    break;
                case "pair":
                    result.ErrorCode = PairWithTransmitter(transmitterId).Result;
                    break;
                case "reader.reset":
                    result.ErrorCode = ResetReader(deviceSerial).Result;
                    break;
                default:
                    throw new ArgumentException("not recognized", nameof(command));
            }
            return result;
        }

        /// <summary>
        /// Closes the connection the commands opened; Dispose is what releases the api.
        /// </summary>
        public void Cleanup()
        {
            api.Disconnect();
        }

        public FetchErrorCode Blind(string deviceSerial)
        {
            return WriteBlindMode(deviceSerial, BlindedModeType.Blinded);
        }

        public FetchErrorCode Unblind(string deviceSerial)
        {
            return WriteBlindMode(deviceSerial, BlindedModeType.Unblinded);
        }

        /// <summary>
        /// The new mode is not read back, so NoError means only that the serial matched and the
        /// write returned.
        /// </summary>
        private FetchErrorCode WriteBlindMode(string deviceSerial, BlindedModeType mode)
        {
            var status = VerifyDeviceSerial(deviceSerial);
            if (status != FetchErrorCode.NoError)
            {
                return status;
            }
            api.WriteBlindMode(mode);
            return FetchErrorCode.NoError;
        }

        /// <summary>
        /// Erases the receiver's database; the receiver reboots.
        /// </summary>
        public FetchErrorCode Reset(string deviceSerial)
        {
            var status = VerifyDeviceSerial(deviceSerial);
            if (status != FetchErrorCode.NoError)
            {
                return status;
            }
            logger.WriteInfo("Erasing Pridanor device database.");
            api.EraseDatabase();
            return FetchErrorCode.NoError;
        }

        /// <summary>
        /// Erases the reader's database without a reboot.
        /// </summary>
        public Task<FetchErrorCode> ResetReader(string deviceSerial)
        {
            // The erase happens only on a match, but the verification status is returned either
            // way, for example DeviceSerialDoesNotMatch with nothing erased.
            var status = VerifyDeviceSerial(deviceSerial);
            if (status == FetchErrorCode.NoError)
            {
                logger.WriteInfo("Erasing Pridanor Reader database.");
                api.EraseDatabaseNoReboot();
            }
            return Task.FromResult(status);
        }

        public Task<FetchErrorCode> PairWithTransmitter(string transmitterId)
        {
            // A null, empty or whitespace ID fails before any receiver access.
            if (transmitterId.IsNullOrWhiteSpace())
            {
                return Task.FromResult(FetchErrorCode.MissingParameter);
            }
            if (!api.AttachReceiver())
            {
                return Task.FromResult(FetchErrorCode.ErrNoReceiverConnected);
            }
            api.Connect();
            api.WriteTransmitterId(transmitterId);
            // Success is judged by reading the ID back: an exact string match gives ErrOk,
            // anything else gives PairingError.
            return Task.FromResult(api.ReadTransmitterId() == transmitterId ? FetchErrorCode.ErrOk : FetchErrorCode.PairingError);
        }

        /// <summary>
        /// Connects without a prior AttachReceiver. The flag the connect reports is returned under
        /// "receiverAttached", next to the current transmitter ID.
        /// </summary>
        public Dictionary<string, object> ConnectToReader()
        {
            bool isAirReady;
            api.Connect(out isAirReady);
            return new Dictionary<string, object>() {
              { "receiverAttached", isAirReady },
              { "transmitterId", api.ReadTransmitterId() }
            };
        }

        public FWUpgradeResult UpdateFirmware(string receiverSerial, string imageUrl, string imageChecksum, int writingApplicationTimeout, int writingResourceTimeout, int writingBootloaderTimeout, int firmwareUpdateTimeout, IStatusHandler statusHandler)
        {
            // Every call reports failure, with no image version and UnspecifiedError.
            return new FWUpgradeResult(null, true, ReceiverError.UnspecifiedError, "The firmware of this receiver is not updated by the agent.");
        }

        /// <summary>
        /// Leaves the receiver connected on both match and mismatch, and DeviceNotFound means
        /// AttachReceiver failed. The comparison is an exact, case-sensitive string match.
        /// </summary>
        private FetchErrorCode VerifyDeviceSerial(string deviceSerial)
        {
            if (!api.AttachReceiver())
            {
                return FetchErrorCode.DeviceNotFound;
            }
            api.Connect();
            return api.ReadReceiverSerialNumber() == deviceSerial ? FetchErrorCode.NoError : FetchErrorCode.DeviceSerialDoesNotMatch;
        }

        public void Dispose()
        {
            api.Dispose();
        }
    }
}
