/*
 * Drives the secure receivers through an IClaritySecureReceiverApi. It lists attached receivers,
 * exports their record partitions, runs the blind, unblind, reset and pair commands, and updates
 * firmware. Commands attach, compare the receiver serial with the one named and act only on a
 * match, returning a FetchErrorCode; blind mode and transmitter writes are confirmed by reading
 * the value back. The firmware update chains a serial check, an image download with a checksum
 * test, a flash write per assembly, verification, a restart and a final header read, and stops at
 * the first failure with that step's ReceiverError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Pridanor.Agent.Core.Fetch.ClarityAuthenticator;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Pridanor.Receiver.Secure;
using Pridanor.Receiver.Secure.Enumerations;
using Pridanor.Receiver.Secure.FirmwareUpdate;
using Newtonsoft.Json.Linq;

namespace Pridanor.Agent.Core.Fetch
{
    /// <summary>
    /// Driver of the secure receivers (the receiver API of Pridanor.Receiver.Secure, authenticated with
    /// certificates from the authentication server): the receiver commands and the firmware update.
    /// </summary>
    public class SecureDeviceFamily : IDeviceFamilyDriver
    {
        /// <summary>
        /// The image is saved under this fixed name in the temp directory, so each update
        /// overwrites the previous download.
        /// </summary>
        private const string FirmwareImageFileName = "receiver-firmware.xml";

        private readonly IClaritySecureReceiverApi api;
        private readonly ILogger logger;
        private readonly AppPaths appPaths;

        public SecureDeviceFamily(IClaritySecureReceiverApi api, ILogger logger, AppPaths appPaths)
        {
            this.api = api;
            this.logger = logger;
            this.appPaths = appPaths;
        }

        public IStatusHandler StatusHandler { get; set; }

        public string DisplayName { get { return "Pridanor Secure Receiver"; } }

        /// <summary>
        /// The secure receivers attached, each connected and authenticated on its own.
        /// </summary>
        public static List<DeviceInfoLegacy> GetDeviceList(ClarityAuthParameters authInfo, ILogger logger)
        {
            var devices = new List<DeviceInfoLegacy>();
            // Each port gets its own authenticator and connection. Initialize depends only on
            // authInfo, so without an auth URL every port is skipped and the list is empty.
            foreach (var port in UsbSerialPort.FindReceiverPorts())
            {
                var authenticator = new ClarityAuthenticator.Authenticator(authInfo, logger);
                if (!authenticator.Initialize())
                {
                    continue;
                }
                // The using block disposes each receiver once its entry is read. Firmware is null
                // when the header's software version is not a string.
                using (var receiver = new ClaritySecureReceiverApi(port, authenticator))
                {
                    devices.Add(new DeviceInfoLegacy
                    {
                        SerialNumber = receiver.ReadReceiverSerialNumber(),
                        Firmware = receiver.ReadFirmwareHeader()[EnumNames.ElementSwVersion] as string,
                        TransmitterId = receiver.ReadTransmitterId(),
                        IsBlinded = receiver.ReadBlindedMode(),
                        SystemTime = receiver.ReadSystemTime()
                    });
                }
            }
            return devices;
        }

        List<DeviceInfoLegacy> IDeviceFamilyDriver.GetDeviceList(ClarityAuthParameters authInfo, ILogger logger)
        {
            // The instance logger stands in when the caller passes none.
            return GetDeviceList(authInfo, logger ?? this.logger);
        }

        /// <summary>
        /// Reads every record partition that holds records, raw and base64 encoded by partition name.
        /// </summary>
        public FetchResult Fetch(IStatusHandler statusHander, string domainUrl, int[] excludedPartitions, JObject cursorJson = null, UploadFormat format = UploadFormat.binary)
        {
            var result = new FetchResult();
            if (!api.AttachReceiver())
            {
                result.ErrorCode = FetchErrorCode.DeviceNotFound;
                return result;
            }
            foreach (var recordType in api.GetAllReceiverRecordTypes())
            {
                // Because && binds tighter than ||, a type is skipped when its numeric value is in
                // excludedPartitions or when it holds no records. With excludedPartitions {2}, the
                // type whose value is 2 is never read.
                if (excludedPartitions != null && Array.IndexOf(excludedPartitions, (int)recordType) >= 0 || !api.HasRecords(recordType))
                {
                    continue;
                }
                var partition = api.ExportRawPartitionWithoutHeader(DateTime.MinValue, recordType);
                // Only the first dataOffsetRead bytes of the buffer are encoded, keyed by the
                // record type's enum name.
                result.StructuredData[recordType.ToString()] = Convert.ToBase64String(partition.rawPartition, 0, partition.dataOffsetRead);
            }
            // NoError is set even when every type was skipped, leaving StructuredData empty.
            result.ErrorCode = FetchErrorCode.NoError;
            return result;
        }

        /// <summary>
        /// Same dispatch as the older family, except that "reader.reset" is not listed, so it
        /// throws ArgumentException like any unknown or null command.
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
                default:
                    throw new ArgumentException("not recognized", nameof(command));
            }
            return result;
        }

        public void Cleanup()
        {
            api.Disconnect();
        }

        public FetchErrorCode Blind(string deviceSerial)
        {
            return WriteBlindedMode(deviceSerial, true);
        }

        public FetchErrorCode Unblind(string deviceSerial)
        {
            return WriteBlindedMode(deviceSerial, false);
        }

        private FetchErrorCode WriteBlindedMode(string deviceSerial, bool blinded)
        {
            var status = VerifyDeviceSerial(deviceSerial);
            if (status != FetchErrorCode.NoError)
            {
                return status;
            }
            api.WriteBlindedMode(blinded);
            // The mode is read back, and a receiver that still reports the old value yields
            // DeviceCommunicationsError.
            return api.ReadBlindedMode() == blinded ? FetchErrorCode.NoError : FetchErrorCode.DeviceCommunicationsError;
        }

        /// <summary>
        /// Erases the receiver's database; the receiver keeps its transmitter, blinded mode and time.
        /// </summary>
        public FetchErrorCode Reset(string deviceSerial)
        {
            var status = VerifyDeviceSerial(deviceSerial);
            if (status != FetchErrorCode.NoError)
            {
                return status;
            }
            logger.WriteInfo("Erasing the receiver database.");
            api.EraseDatabase();
            return FetchErrorCode.NoError;
        }

        /// <summary>
        /// A secure receiver is no reader.
        /// </summary>
        public Task<FetchErrorCode> ResetReader(string deviceSerial)
        {
            // Always IncorrectDeviceType, without touching the receiver.
            return Task.FromResult(FetchErrorCode.IncorrectDeviceType);
        }

        public Task<FetchErrorCode> PairWithTransmitter(string transmitterId)
        {
            if (transmitterId.IsNullOrWhiteSpace())
            {
                return Task.FromResult(FetchErrorCode.MissingParameter);
            }
            if (!api.AttachReceiver())
            {
                return Task.FromResult(FetchErrorCode.ErrNoReceiverConnected);
            }
            // Once attach succeeds the ID is written and read back; only an exact match counts as
            // ErrOk.
            api.WriteTransmitterId(transmitterId);
            return Task.FromResult(api.ReadTransmitterId() == transmitterId ? FetchErrorCode.ErrOk : FetchErrorCode.PairingError);
        }

        public Dictionary<string, object> ConnectToReader()
        {
            // Always returns an error entry rather than a connection.
            return new Dictionary<string, object>() { { "error", "Device type does not support connect to reader functionality" } };
        }

        /// <summary>
        /// Downloads the firmware image, checks its MD5 (base64) against the checksum, writes its
        /// application, resources and bootloader assemblies to flash, has the receiver verify them and
        /// restarts it into the new firmware.
        /// </summary>
        public FWUpgradeResult UpdateFirmware(string receiverSerial, string imageUrl, string imageChecksum, int writingApplicationTimeout, int writingResourceTimeout, int writingBootloaderTimeout, int firmwareUpdateTimeout, IStatusHandler statusHandler)
        {
            // Kept so the handler is also reachable through the StatusHandler property during the
            // update.
            StatusHandler = statusHandler;
            // A missing receiver and a wrong serial both end here. Both are reported alike, as
            // ExpectedDeviceNotFound with the text "DeviceSerialDoesNotMatch".
            if (VerifyDeviceSerial(receiverSerial) != FetchErrorCode.NoError)
            {
                return new FWUpgradeResult(null, true, ReceiverError.ExpectedDeviceNotFound, FetchErrorCode.DeviceSerialDoesNotMatch.ToString());
            }

            // CreateDirectory does nothing when the directory already exists.
            Directory.CreateDirectory(appPaths.TempDirectory);
            string imageFile = Path.Combine(appPaths.TempDirectory, FirmwareImageFileName);
            // Download progress goes to statusHandler.SetProgress. The value DownloadFile returns
            // must equal imageChecksum exactly, case included, or no flash is touched.
            if (HttpClientHelper.DownloadFile(imageUrl, imageFile, statusHandler.SetProgress).Result != imageChecksum)
            {
                return new FWUpgradeResult(null, true, ReceiverError.FailedDownloadingFirmwareImage, "The firmware image does not match its checksum.");
            }

            var image = new FirmwareImage(imageFile);
            // api must also implement ISecureReceiverApi, or this cast throws
            // InvalidCastException.
            var receiver = (ISecureReceiverApi)api;
            // Fixed order: application, then resources, then bootloader. Each step carries its
            // timeout in seconds, the action shown while writing and the error returned if it
            // fails.
            var steps = new[]
            {
                (FirmwareAssemblyType.PrimaryApplicationAssembly, writingApplicationTimeout, ReceiverAction.WritingApplicationToFlash, ReceiverError.FailedWritingApplicationToFlash),
                (FirmwareAssemblyType.PrimaryResourceAssembly, writingResourceTimeout, ReceiverAction.WritingResourcesToFlash, ReceiverError.FailedWritingResourcesToFlash),
                (FirmwareAssemblyType.MCUBootAssembly, writingBootloaderTimeout, ReceiverAction.WritingBootloaderToFlash, ReceiverError.FailedWritingBootloaderToFlash)
            };
            foreach (var (assemblyType, timeout, action, error) in steps)
            {
                // Assemblies absent from the image or of size zero are skipped, so an image
                // holding only an application writes just that one.
                if (!image.HasAssembly(assemblyType) || image.GetAssembly(assemblyType).Size == 0)
                {
                    continue;
                }
                try
                {
                    // A fresh worker per step relays write progress to statusHandler under that
                    // step's action.
                    var worker = new FWUpdateBackgroundWorker(statusHandler) { Action = action, WorkerReportsProgress = true };
                    worker.ProgressChanged += worker.UpdateProgress;
                    UpdateTools.WriteFlashAssembly(receiver, image.GetAssembly(assemblyType), TimeSpan.FromSeconds(timeout), worker);
                    // The bootloader is written but not verified. The application is verified as
                    // ImageID.Application and the resources as ImageID.ResourceImage.
                    if (assemblyType != FirmwareAssemblyType.MCUBootAssembly)
                    {
                        receiver.VerifyReceiverFirmwareUpdate(assemblyType == FirmwareAssemblyType.PrimaryApplicationAssembly ? ImageID.Application : ImageID.ResourceImage);
                    }
                }
                catch (PridanorException ex)
                {
                    // Only PridanorException is caught here. A failure stops the loop, earlier
                    // steps stay written, and the result carries this step's error, for example
                    // FailedWritingResourcesToFlash when the second step fails.
                    logger.WriteError("Writing the firmware image failed.", ex);
                    return new FWUpgradeResult(null, true, error, ex.Message);
                }
            }

            // The restart runs even when every assembly was skipped.
            statusHandler.SetStatusText("Restarting the receiver.", ReceiverAction.RebootingReceiver);
            if (!receiver.ResetReceiverAndWait(TimeSpan.FromSeconds(firmwareUpdateTimeout)))
            {
                return new FWUpgradeResult(null, true, ReceiverError.FailedRebootingReceiver, "The receiver did not come back after the firmware update.");
            }

            // The software version comes from the restarted receiver's header. The application,
            // resource and bootloader versions come from the image header, and are null where a
            // key is missing.
            var header = api.ReadFirmwareHeader();
            return new FWUpgradeResult(new ImageVersion(header[EnumNames.ElementSwVersion] as string, image.Header.TryGetValue("ApplicationVersion", out var application) ? application : null,
                image.Header.TryGetValue("ResourceVersion", out var resource) ? resource : null, image.Header.TryGetValue("BootloaderVersion", out var bootloader) ? bootloader : null));
        }

        /// <summary>
        /// There is no Connect call here, unlike the older family. Failed attach gives
        /// DeviceNotFound; otherwise the serial must match exactly.
        /// </summary>
        private FetchErrorCode VerifyDeviceSerial(string deviceSerial)
        {
            if (!api.AttachReceiver())
            {
                return FetchErrorCode.DeviceNotFound;
            }
            return api.ReadReceiverSerialNumber() == deviceSerial ? FetchErrorCode.NoError : FetchErrorCode.DeviceSerialDoesNotMatch;
        }

        public void Dispose()
        {
            api.Dispose();
        }
    }
}
