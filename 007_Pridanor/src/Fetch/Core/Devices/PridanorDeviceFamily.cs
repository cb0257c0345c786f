/*
 * Drives a family of USB COM-port glucose receivers and readers for a fetch agent. It lists
 * attached devices, works out the model from the firmware header's software number, and downloads
 * settings, firmware data and database partitions into the shared _result as structured text. All
 * device work goes through one IReceiverApi resolved from the Unity container, and the reset path
 * disposes it and resolves a fresh one. Commands arrive through InternalExecuteCommand, and most
 * of them connect and compare the caller's serial number before acting. Pairing a reader polls its
 * state until it settles and then runs the same read path as a normal fetch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using Pridanor.Receiver.Common;
using Unity;
using Newtonsoft.Json;
using PacketTools = Pridanor.Receiver.Secure.PacketTools;

namespace Pridanor.Fetch.Core.Devices
{
    /// <summary>
    /// Gets its device communication from an IReceiverApi held in the api field, which Init fills
    /// from the container passed to the constructor.
    /// </summary>
    public class PridanorDeviceFamily : DeviceFamilyDriver
    {
        /// <summary>
        /// Finer model split than the three device strings registered in Init.
        /// GetDeviceTypeBySWNumber produces it, and GetDeviceStringFromDeviceType folds it into
        /// those strings.
        /// </summary>
        public enum PridanorDeviceType
        {
            // Gen 4
            G4,
            // G5
            G5,
            /// <summary>
            /// Scout models and the two reader models below all map to the "scout" device string.
            /// </summary>
            G5Scout,
            G6Scout,
            G7Scout,
            /// <summary>
            /// IsReader treats this one and G6Pro as readers, but only this one is accepted by
            /// PairWithTransmitter.
            /// </summary>
            Discovery,
            G6Pro
        };

        // Number of seconds to wait for Receiver to finish resetting and booting.
        public int ResetSleepTimer { get; set; } = 18;

        /// <summary>
        /// Gives the structured-data key for each partition's page dump.
        /// ReadDatabasePageRangesByPartion skips any partition whose type has no entry here, so its
        /// pages are never read.
        /// </summary>
        private static readonly Dictionary<ReceiverRecordType, String> PartitionType = new Dictionary<ReceiverRecordType, String>
        {
            // Please do not consume this from the Web Gateway! There is no compatibility gaurantee on the partition names!
            {ReceiverRecordType.ManufacturingData, "manufacturing_data"},
            {ReceiverRecordType.FirmwareParameterData, "firmware_parameter_data"},
            {ReceiverRecordType.PcSoftwareParameter, "pc_software_parameter"},
            {ReceiverRecordType.SensorData, "sensor_data"},
            {ReceiverRecordType.EGVData, "egv_data"},
            {ReceiverRecordType.CalSet, "cal_set"},
            {ReceiverRecordType.Aberration, "aberration"},
            {ReceiverRecordType.InsertionTime, "insertion_time"},
            {ReceiverRecordType.ReceiverLogData, "receiver_log_data"},
            {ReceiverRecordType.ReceiverErrorData, "receiver_error_data"},
            {ReceiverRecordType.MeterData, "meter_data"},
            {ReceiverRecordType.UserEventData, "user_event_data"},
            {ReceiverRecordType.UserSettingData, "user_setting_data"},
            {ReceiverRecordType.SessionCommandData, "session_command_data"},
            {ReceiverRecordType.TransmitterInfoData, "transmitter_info_data"},
            {ReceiverRecordType.Reserved1, "reserved1"},
            {ReceiverRecordType.TransmitterPrivateData, "transmitter_private_data"},
            {ReceiverRecordType.TransmitterManifest, "transmitter_manifest"},
            {ReceiverRecordType.BackfilledEGV, "backfilled_egv"},
            {ReceiverRecordType.ProcessorErrorData, "processor_error_data"},
            {ReceiverRecordType.DiscoveryReaderData, "discovery_reader_data"},
            {ReceiverRecordType.DiscoveryReaderPrivateData, "discovery_reader_private_data"},
        };

        /// <summary>
        /// When skipManufacturingData is set, partitions in this list are left out of both the
        /// page-range scan and the page download.
        /// </summary>
        private static readonly List<ReceiverRecordType> PII_PartitionTypes = new List<ReceiverRecordType>
        {
            ReceiverRecordType.ManufacturingData,
            ReceiverRecordType.TransmitterInfoData,
            ReceiverRecordType.TransmitterPrivateData,
            ReceiverRecordType.TransmitterManifest
        };

        /// <summary>
        /// Shares its page index with PROCESSOR_ERROR_PAGE_INDEX.
        /// </summary>
        private const UInt32 SPECIAL_INFO_AREA_FIRST_PAGE_INDEX = 1272; //  Address 0x9e800
        /// <summary>
        /// Read as one raw flash page by ReadProcessorError and stored base64-encoded.
        /// </summary>
        private const UInt32 PROCESSOR_ERROR_PAGE_INDEX = 1272; // Address 0x9e800 - This is where the device stores the page for Processor Error data

        /// <summary>
        /// Caps pages per ReadDatabasePages call. The value is cast to Byte at the call, so it must
        /// stay below 256.
        /// </summary>
        private const UInt32 MAX_PAGES_PER_READ_REQUEST = 4;

        /// <summary>
        /// Replaced by ReconnectAfterReset after Reset disposes it. Every method reads this field
        /// afresh, so the new instance is picked up.
        /// </summary>
        private IReceiverApi api;
        /// <summary>
        /// Set only by DetectDevice. Fetch's error results and ExtractDiscoveryReaderData use it,
        /// so until detection runs it holds null.
        /// </summary>
        private DeviceType deviceType;

        /// <summary>
        /// Wraps the base fetch so that communication failures become a result carrying
        /// DeviceCommunicationsError instead of an exception.
        /// </summary>
        public override Pridanor.Fetch.Core.Models.FetchResult Fetch(string deviceTypeName = null)
        {
            FetchResult _result;
            try
            {
                // The base implementation calls the overrides below (detection,
                // ReadDataFromDevice, cleanup), so their exceptions surface here.
                _result = base.Fetch(deviceTypeName);
            }
            catch (PridaNorException ex)
            {
                // Case-insensitive match: any PridaNorException whose message contains "timed out"
                // (for example "Read Timed Out") is treated as a communication error. Any other
                // PridaNorException is rethrown.
                if (ex.Message != null && ex.Message.ToLower().Contains("timed out"))
                {
                    _result = new FetchResult(_container)
                    {
                        DeviceType = deviceType,
                        ErrorCode = FetchErrorCode.DeviceCommunicationsError
                    };
                }
                else
                {
                    throw ex;
                }

            }
            catch (Exception)
            {
                _result = new FetchResult(_container)
                {
                    DeviceType = deviceType,
                    ErrorCode = FetchErrorCode.DeviceCommunicationsError
                };
            }

            return _result;
        }
        /// <summary>
        /// Init runs after _container is assigned because it resolves the api from that container.
        /// </summary>
        public PridanorDeviceFamily(UnityContainer container)
        {
            _container = container;
            Init();
        }

        /// <summary>
        /// Probes each receiver COM port in turn. A port whose attach fails gives null from
        /// GetDeviceInfo and is left out, so an empty list means nothing answered.
        /// </summary>
        public override List<DeviceInfo> GetDeviceList()
        {
            var foundDevices = new List<DeviceInfo>();
            var ports = UsbComPort.LookupReceiverComPortList();
            foreach(var port in ports)
            {
              var comPort = UsbComPort.LookupPort(port);            
              var deviceInfo = GetDeviceInfo(comPort);
              if (deviceInfo != null)
              {
                foundDevices.Add(deviceInfo);
              }
            }
            return foundDevices;
        }

        /// <summary>
        /// Returns null without connecting if no receiver attaches. Otherwise it caches the
        /// detected type in the deviceType field.
        /// </summary>
        public override DeviceType DetectDevice(DeviceType specificDeviceType)
        {
            if (!api.AttachReceiver())
            {
                return null;
            }
            api.Connect();
            var deviceString = GetDeviceStringBySWNumber();
            // The dictionary indexer throws KeyNotFoundException for a key that is missing.
            // GetDeviceStringFromDeviceType only returns "gen4", "gen5" or "scout", the three
            // names registered in Init.
            deviceType = _deviceTypes[deviceString];
            return deviceType;
        }

        /// <summary>
        /// The base-class read path always downloads the manufacturing and transmitter partitions
        /// as well.
        /// </summary>
        protected override void ReadDataFromDevice(DeviceType deviceType)
        {
          ReadDataFromDevice(deviceType, false);
        }

        /// <summary>
        /// After Dispose, the api cannot be used again until a new one is resolved, as
        /// ReconnectAfterReset does.
        /// </summary>
        public override void Cleanup()
        {
            api.Disconnect();
            api.Dispose();
        }

        /// <summary>
        /// Dispatches on the lowercased command, so "Reset" and "RESET" both reach Reset. A null or
        /// empty command throws ArgumentNullException, and an unknown one throws ArgumentException.
        /// </summary>
        protected override FetchErrorCode InternalExecuteCommand(DeviceType deviceType, string command, string deviceSerial, string transmitterId)
        {
            if (string.IsNullOrEmpty(command)) throw new ArgumentNullException("command");

            switch (command.ToLower())
            {
                case "blind":
                    return Blind(deviceSerial);
                case "unblind":
                    return Unblind(deviceSerial);
                case "reset":
                    return Reset(deviceSerial);
                // Same read as a fetch, but the PII partitions and transmitter_id are left out. It
                // reports NoError even if the read stopped early.
                case "read_device_data_without_manufacturing_data":
                    ReadDataFromDevice(deviceType, true);
                    return FetchErrorCode.NoError;
                case "pair":
                    // .Result blocks this thread until the async pairing finishes, which can take
                    // as long as the reader takes to leave its pairing states.
                    return PairWithTransmitter(transmitterId).Result;
                case "reader.reset":
                    return ResetReader(deviceSerial).Result;
                default:
                    throw new ArgumentException("not recognized", "command");
            }
        }

        public override string DeviceFamily { get { return "pridanor"; } }
        public override string DisplayName { get { return "Pridanor"; } }

        /// <summary>
        /// Attaches to one specific port, reads identity and settings, then disconnects. Returns
        /// null only when the attach fails. Exceptions from the individual reads propagate to the
        /// caller.
        /// </summary>
        public DeviceInfo GetDeviceInfo(UsbComPort deviceUsbPort)
        {
            if (api.AttachReceiver(deviceUsbPort))
            {                
                api.Connect();

                var deviceInfo = new DeviceInfo();
                // Product id, name, software number and firmware come from the header the api
                // cached during Connect. Serial, transmitter, modes and clocks are read live.
                deviceInfo.ProductId = api.CachedFirmwareHeader.ProductId;
                deviceInfo.ProductName = api.CachedFirmwareHeader.ProductName;
                deviceInfo.SoftwareNumber = api.CachedFirmwareHeader.SoftwareNumber;
                deviceInfo.SerialNumber = api.ReadReceiverSerialNumber();
                deviceInfo.Firmware = api.CachedFirmwareHeader.FirmwareVersion;
                deviceInfo.TransmitterId = api.ReadTransmitterId();
                deviceInfo.IsBlinded = api.ReadBlindMode() == BlindedModeType.Blinded ? true : false;
                deviceInfo.IsMgdl = api.ReadGlucoseUnits() == GlucoseUnitType.mgPerDL ? true : false;
                deviceInfo.RealTimeClock = api.ReadRTC();
                deviceInfo.SystemTime = api.ReadSystemTime();
                deviceInfo.DisplayTime = api.ReadDisplayTime();
                api.Disconnect();
                return deviceInfo;
            }

            return null;
        }
        

        /// <summary>
        /// The three names registered here ("scout", "gen5", "gen4") are the only strings
        /// GetDeviceStringFromDeviceType can return, so the two must stay in step.
        /// </summary>
        private void Init()
        {
            base.RegisterDeviceType("scout", "pridanor", "Pridanor Receiver", "Pridanor Receiver", "pridanor_scout");
            base.RegisterDeviceType("gen5", "pridanor", "Pridanor G5", "Pridanor G5 Platinum", "pridanor_gen5");
            base.RegisterDeviceType("gen4", "pridanor", "Pridanor G4", "Pridanor G4 Platinum", "pridanor_gen4");

            api = _container.Resolve<IReceiverApi>();
        }

        private bool IsCancelPending()
        {
            return false;
        }

        /// <summary>
        /// The order matters. State and the internet clock offset are captured before the erase so
        /// RestoreAfterReset can write back the pre-erase serial, blind mode, firmware id and
        /// transmitter id. The api is disposed before the sleep because the device reboots after
        /// the erase.
        /// </summary>
        private FetchErrorCode Reset(string deviceSerial)
        {
            api.Connect();
            // A serial mismatch returns before anything is written to the device.
            if (!VerifyDeviceSerial(deviceSerial))
            {
                return FetchErrorCode.DeviceSerialDoesNotMatch;
            }

            WriteLog("Resetting Pridanor device...");

            ResetDeviceState deviceStatePriorToReset = ResetDeviceState.GetCurrentState(api);

            TimeSpan clockOffset = ResetReceiverTimeToInternetTime();

            WriteLog("Erasing Pridanor device database..");
            api.EraseDatabase();

            api.Disconnect();
            api.Dispose();
            // Blocks the calling thread: with the default ResetSleepTimer of 18 this sleeps 18000
            // ms before the first reconnect attempt.
            WaitSeconds(ResetSleepTimer);
            if (!ReconnectAfterReset())
            {
                return FetchErrorCode.NonspecificError;
            }

            // Both failure paths have already stored an error message in _result through
            // RecordError before returning NonspecificError.
            if (!VerifyAfterReset(deviceStatePriorToReset))
            {
                return FetchErrorCode.NonspecificError;
            }

            RestoreAfterReset(deviceStatePriorToReset, clockOffset);
            

            WriteLog("Device successfully reset.");
            return FetchErrorCode.NoError;
        }

        /// <summary>
        /// Also resyncs the device clock to internet time when a time source is reachable. If none
        /// is reachable, the clock is left unchanged.
        /// </summary>
        private FetchErrorCode Blind(string deviceSerial)
        {
            api.Connect();
            if (!VerifyDeviceSerial(deviceSerial))
            {
                return FetchErrorCode.DeviceSerialDoesNotMatch;
            }

            api.WriteBlindMode(BlindedModeType.Blinded);
            ResetReceiverTimeToInternetTime();
            return FetchErrorCode.NoError;
        }

        /// <summary>
        /// Reader-only reset. Unlike Reset, it erases without rebooting, keeps the same api
        /// instance and restores nothing, then sets the clock at the end.
        /// </summary>
        public async Task<FetchErrorCode> ResetReader(string deviceSerial)
        {
            api.Connect();
            if (!VerifyDeviceSerial(deviceSerial))
            {
                return FetchErrorCode.DeviceSerialDoesNotMatch;
            }

            // Checked after the serial, so a wrong serial reports DeviceSerialDoesNotMatch even on
            // a non-reader.
            if(!this.IsReader())
            {
                return FetchErrorCode.IncorrectDeviceType;
            }

            // Captured before the erase so VerifyAfterReset can compare the serial number
            // afterwards.
            ResetDeviceState deviceStatePriorToReset = ResetDeviceState.GetCurrentState(api);

            WriteLog("Erasing Pridanor Reader database..");
            api.EraseDatabaseNoReboot();

            // Even though EraseDatabaseNoReboot doesnt reboot the Reader,
            // the Reader will not respond to immediate requests, so wait
            // max of 20s total... Step in at 2s intervals 
            if (!await ResponseAfterErase(2000, 10))
            {
                return FetchErrorCode.NonspecificError;
            }

            if (!VerifyAfterReset(deviceStatePriorToReset))
            {
                return FetchErrorCode.NonspecificError;
            }

            WriteLog("Device successfully erased.");

            ResetReceiverTimeToInternetTime();

            return FetchErrorCode.NoError;
        }
        /// <summary>
        /// Returns a result map instead of an error code. A non-reader gets a map with only an
        /// "error" entry, and a reader gets attachment status, transmitter id and reader state.
        /// </summary>
        public Dictionary<string, object> ConnectToReader()
        {
            bool isAirReady = false;
            // The out value from Connect is reported back unchanged as receiverAttached.
            api.Connect(out isAirReady);

            if (!this.IsReader())
            {
                return new Dictionary<string, object>() { { "error", "Device type does not support connect to reader functionality" } };
            }

            DiscoveryReaderState readerState = GetDiscoveryReaderState();

            // The clock is rewritten only when the reader has not reached Completed.
            if (readerState != DiscoveryReaderState.Completed)
            {
              ResetReceiverTimeToInternetTime();
            }
            
            var transmitterId = api.ReadTransmitterId();
            return new Dictionary<string, object>() {
              { "receiverAttached", isAirReady },
              { "transmitterId", transmitterId },
              { "readerState", readerState.ToString() }
            };
        }

        /// <summary>
        /// Throws InvalidOperationException, through GetDeviceTypeBySWNumber, when the cached
        /// software number is not in its table.
        /// </summary>
        private bool IsReader()
        {
            var deviceType = GetDeviceTypeBySWNumber();
            return 
            deviceType == PridanorDeviceType.G6Pro ||
              deviceType == PridanorDeviceType.Discovery;
        }

        /// <summary>
        /// A missing id returns MissingParameter before any device traffic. Only the Discovery
        /// model may pair, and a reader already in Extract or Completed skips straight to
        /// extraction. The final answer comes from asking the device again for its state.
        /// </summary>
        private async Task<FetchErrorCode> PairWithTransmitter(String transmitterId)
        {
            if (string.IsNullOrEmpty(transmitterId)) return FetchErrorCode.MissingParameter;

            UpdateStatusText("Attempting to pair with Transmitter " + transmitterId);
            api.Connect();

            // Check User has requested Cancel
            if (IsCancelPending()) return FetchErrorCode.CancelledError;

            if (GetDeviceTypeBySWNumber() != PridanorDeviceType.Discovery)
            {
                return FetchErrorCode.IncorrectDeviceType;
            }
            
            DiscoveryReaderState readerState = GetDiscoveryReaderState();

            //Discovery Reader will have one chance to read data during connection process
            if (!IsDiscoveryReaderExtractionComplete(readerState))
            {
                // The transmitter id is written before polling starts, so the reader pairs with
                // this transmitter.
                api.WriteTransmitterId(transmitterId);

                var progress = new Progress<DiscoveryReaderState>();
                // Runs through Progress<T>, so each report is posted to the synchronization
                // context captured when progress was created, or to the thread pool if there was
                // none.
                Action<object, DiscoveryReaderState> progressUpdates = (object sender, DiscoveryReaderState state) =>
                {
                    //Send update for every new read state except the last 'Complete'
                    if (state != DiscoveryReaderState.Completed)
                    {
                        UpdateStatusText("Current Discovery Reader State : " + state.ToString() + " using transmitter: " + transmitterId);
                    }
                };

                progress.ProgressChanged += new EventHandler<DiscoveryReaderState>(progressUpdates);
                // Returns Undefined if cancelled, and Undefined counts as not complete, so no
                // extraction follows.
                readerState = await TrackDiscoveryReaderState(transmitterId, progress);

                UpdateStatusText("Current Discovery Reader State : "
                    + readerState.ToString());
            }

            //Start Discovery Reader Data Extraction             
            if (IsDiscoveryReaderExtractionComplete(readerState))
            {
                 // The reader must still hold the requested transmitter id. Otherwise no data is
                 // read and TransmitterDoesNotMatch is returned.
                 if (api.ReadTransmitterId()!=transmitterId)
                   return FetchErrorCode.TransmitterDoesNotMatch;

                ExtractDiscoveryReaderData(transmitterId);                               
            }

            // Passing null forces a fresh device query, so this reflects the reader's state after
            // the extraction rather than the cached readerState.
            if (!IsDiscoveryReaderExtractionComplete(null))
            {
                return FetchErrorCode.PairingError;
            }

            return FetchErrorCode.NoError;
        }

        /// <summary>
        /// With no argument it queries the device. Both Extract and Completed count as complete, so
        /// a reader left in Extract by ExtractDiscoveryReaderData passes.
        /// </summary>
        private Boolean IsDiscoveryReaderExtractionComplete(DiscoveryReaderState? readerState = null)
        {
            if (readerState == null)
                readerState = GetDiscoveryReaderState();

            return readerState == DiscoveryReaderState.Completed ||  readerState == DiscoveryReaderState.Extract;
        }

        private void ExtractDiscoveryReaderData(String transmitterId)
        {
            // The device is put into Extract before the full read starts.
            SetDiscoveryReaderState(DiscoveryReaderState.Extract);
            UpdateStatusText("Current Discovery Reader State : "
                    + DiscoveryReaderState.Extract.ToString() + " using transmitter: " + transmitterId);
            // Passes false, so the full read includes the PII partitions and transmitter_id.
            ReadDataFromDevice(deviceType, false);
        }

        /// <summary>
        /// Sends the state as a single byte and expects an acknowledgement with an empty payload
        /// within 2000 ms. A different command byte or a non-zero payload length fails through the
        /// Verify calls.
        /// </summary>
        private void SetDiscoveryReaderState(DiscoveryReaderState state)
        {
            var parameters = new byte[1];
            int index = 0;
            index += PacketTools.StoreBytes((byte)state, parameters, index);
            api.WriteGenericCommandPacket(ReceiverCommands.SetReaderStatus, parameters);
            // The initial 1 is only there to assign the variable. The out parameter in the next
            // call always replaces it.
            Byte responseCommandByte = 1;
            byte[] responsePayload = api.ReadGenericCommandPacket(TimeSpan.FromMilliseconds(2000), out responseCommandByte);
            api.VerifyResponseCommandByte(responseCommandByte, responsePayload);
            api.VerifyPayloadLength(responsePayload.Length, 0);
        }

        /// <summary>
        /// Polls about once a second until the state leaves Undefined, Pairing, Scanning and
        /// AppPaired. It has no time limit, so a reader stuck in one of those states keeps it
        /// looping until the agent cancels.
        /// </summary>
        private async Task<DiscoveryReaderState> TrackDiscoveryReaderState(String transmitterId, IProgress<DiscoveryReaderState> stateEventListener, CancellationToken cancelToken = default(CancellationToken), int UpdateCount = 20)
        {
            // The token passed to Task.Run only stops the work if it is already cancelled before
            // it starts. Once running, the explicit check inside the loop handles cancellation.
            return await Task.Run(async () =>
            {
                DiscoveryReaderState discoveryState = DiscoveryReaderState.Undefined;
                DiscoveryReaderState lastState = discoveryState;

                int count = 0;
                do
                {
                    // Ability to cancel
                    if (IsCancelPending() || cancelToken.IsCancellationRequested || _container.Resolve<IAgentCommunication>().IsCancelled)
                    {
                        return DiscoveryReaderState.Undefined;
                    }
                    discoveryState = GetDiscoveryReaderState();
                    // Limit how often we report back, or if there is a change in state
                    if (count++ % UpdateCount == 0 || lastState != discoveryState)
                    {
                        lastState = discoveryState;
                        stateEventListener.Report(discoveryState);
                        WriteLog("Discovery State: " + discoveryState.ToString());
                    }
                    
                     // The delay also runs after the last poll, so the method waits at least one
                     // second after the reader reaches a settled state.
                     await Task.Delay(1000);
                }
                while (discoveryState == DiscoveryReaderState.Undefined ||
                    discoveryState == DiscoveryReaderState.Pairing ||
                    discoveryState == DiscoveryReaderState.Scanning ||
                    discoveryState == DiscoveryReaderState.AppPaired);

                return discoveryState;
            },cancelToken);
        }

        /// <summary>
        /// The reply must carry exactly one byte, sent within 2000 ms. Enum.ToObject does not
        /// validate, so an undefined byte value comes back as an unnamed enum value and does not
        /// stop the polling loop.
        /// </summary>
        private DiscoveryReaderState GetDiscoveryReaderState()
        {
            api.WriteGenericCommandPacket(ReceiverCommands.GetReaderStatus);
            Byte responseCommandByte = 1;
            byte[] responsePayload = api.ReadGenericCommandPacket(TimeSpan.FromMilliseconds(2000), out responseCommandByte);
            api.VerifyResponseCommandByte(responseCommandByte, responsePayload);
            api.VerifyPayloadLength(responsePayload.Length, 1);
            return (DiscoveryReaderState)Enum.ToObject(typeof(DiscoveryReaderState), responsePayload[0]);
        }
        private FetchErrorCode Unblind(string deviceSerial)
        {
            api.Connect();
            if (!VerifyDeviceSerial(deviceSerial))
            {
                return FetchErrorCode.DeviceSerialDoesNotMatch;
            }

            api.WriteBlindMode(BlindedModeType.Unblinded);
            ResetReceiverTimeToInternetTime();
            return FetchErrorCode.NoError;
        }

        /// <summary>
        /// Plain string equality, so a null or differently cased serial does not match the serial
        /// read from the device.
        /// </summary>
        private bool VerifyDeviceSerial(string deviceSerial)
        {            
            String actualSerialNum = api.ReadReceiverSerialNumber();
            return deviceSerial == actualSerialNum;
        }

        /// <summary>
        /// Fixed sequence, each step adding its own entries to _result: header, firmware settings,
        /// latest settings, processor error page, partition list, and finally the page dump. The
        /// partition list must be read before the pages because it drives which partitions are
        /// downloaded.
        /// </summary>
        private void ReadDataFromDevice(DeviceType deviceType, bool skipManufacturingData = false)
        {
            api.Connect();

            // Check User has requested Cancel
            if (IsCancelPending()) return;

            ReadFirmwareHeader();

            // Check User has requested Cancel
            if (IsCancelPending()) return;

            ReadFirmwareSettings();

            // Check User has requested Cancel
            if (IsCancelPending()) return;

            ReadLatestSettings(skipManufacturingData); // This is pretty quick.

            // Check User has requested Cancel
            if (IsCancelPending()) return;

            ReadProcessorError();

            // Check User has requested Cancel
            if (IsCancelPending()) return;

            List<ReceiverRecordType> partitionList = ReadPartionInfo();

            // Check User has requested Cancel
            if (IsCancelPending()) return;

            ReadDatabasePages(partitionList, skipManufacturingData);

        }

        /// <summary>
        /// All page ranges are collected first so the progress total is known before any page is
        /// read.
        /// </summary>
        private void ReadDatabasePages(List<ReceiverRecordType> partitionList, bool skipManufacturingData)
        {
            UInt32 pageCount;
            var pageRanges = GetValidDatabasePageRangeByPartion(skipManufacturingData, out pageCount, partitionList);

            // Check User has requested Cancel
            if (IsCancelPending()) return;

            SetProgress(0, pageCount);

            ReadDatabasePageRangesByPartion(skipManufacturingData, pageRanges, pageCount);
        }

        /// <summary>
        /// Each partition's pages are read in chunks of up to four, converted to bytes,
        /// base64-encoded one page at a time, and concatenated with no separator under the
        /// partition's key. Progress counts pages read against the total from
        /// GetValidDatabasePageRangeByPartion.
        /// </summary>
        private void ReadDatabasePageRangesByPartion(bool skipManufacturingData, Dictionary<ReceiverRecordType, DatabasePageRange> pageRanges, uint maxPageCount)
        {
            string[] pageRangesStringSegments =
              pageRanges.Select(pair => string.Format("{0} {1}-{2}", pair.Key, pair.Value.FirstPage, pair.Value.LastPage)).ToArray();

            string logPageRange = string.Join(", ", pageRangesStringSegments);
            WriteLog(string.Format("Starting to download database pages: {0}", logPageRange));

            UInt32 completedPageCount = 0;
            foreach (ReceiverRecordType partitionId in pageRanges.Keys)
            {
                // Needed here as well as in the range scan, because skipManufacturingData is
                // checked separately at each stage.
                if (skipManufacturingData && PII_PartitionTypes.Contains(partitionId))
                {
                    continue;
                }

                // want to issue a 4-page read (fill radio packet).  But last read may be odd count
                if (PartitionType.ContainsKey(partitionId))
                {
                    string partitionStringName = PartitionType[partitionId];
                    WriteLog(string.Format("Reading partition '#{0}' (##{1})...", partitionStringName, (Int32)partitionId));

                    DatabasePageRange range = pageRanges[partitionId];
                    List<string> prepareBuilder = new List<string>();
                    // Example: range 10 to 19 reads 4 pages at 10, 4 at 14, then min(4, 19-18+1) =
                    // 2 at 18, for 10 pages in all.
                    for (var currentPage = range.FirstPage; currentPage <= range.LastPage; currentPage += MAX_PAGES_PER_READ_REQUEST)
                    {
                        // compute an actual number of pages we want to read.  Last read may be odd count
                        uint actualPageReadCount = Math.Min(MAX_PAGES_PER_READ_REQUEST, range.LastPage - currentPage + 1);
                        var pageListOwnedByCaller = api.ReadDatabasePages(partitionId, currentPage, (Byte)actualPageReadCount);

                        foreach (var dbPage in pageListOwnedByCaller)
                        {
                            var dbPageBytes = DataTools.ConvertObjectToBytes(dbPage);
                            string base64String = Convert.ToBase64String(dbPageBytes);
                            prepareBuilder.Add(base64String);
                        }

                        completedPageCount += actualPageReadCount;
                        SetProgress(completedPageCount, maxPageCount);

                        // Check User has requested Cancel
                        if (IsCancelPending()) return;                        
                    }

                    StringBuilder pageStringBuilder = new StringBuilder();
                    prepareBuilder.ForEach(x => pageStringBuilder.Append(x));
                    _result.AddStructuredData(partitionStringName, pageStringBuilder.ToString());
                }
            }
        }

        /// <summary>
        /// Sums the pages of every kept partition into pageCount. For example, ranges 0 to 9 and 20
        /// to 24 give 10 + 5 = 15. Dictionary.Add throws if partitionList names the same partition
        /// twice.
        /// </summary>
        private Dictionary<ReceiverRecordType, DatabasePageRange> GetValidDatabasePageRangeByPartion(bool skipManufacturingData, out uint pageCount, List<ReceiverRecordType> partitionList)
        {
            pageCount = 0;
            Dictionary<ReceiverRecordType, DatabasePageRange> pageRanges = new Dictionary<ReceiverRecordType, DatabasePageRange>();
            foreach (var partitionId in partitionList)
            {
                if (skipManufacturingData && PII_PartitionTypes.Contains(partitionId))
                {
                    continue;
                }

                var pageRange = api.ReadDatabasePageRange(partitionId);
                // A LastPage of UInt32.MaxValue marks a partition with no pages. It is left out of
                // both the ranges and the count.
                if (pageRange.LastPage == UInt32.MaxValue)
                {
                    // database with no pages still has an emptry EGV database.
                    continue;
                }
                pageRanges.Add(partitionId, pageRange);
                pageCount += pageRange.LastPage - pageRange.FirstPage + 1;
            }
            return pageRanges;
        }

        /// <summary>
        /// Returns the list of partions to download.
        /// </summary>
        /// <returns>List of partion Numbers.</returns>
        private List<ReceiverRecordType> ReadPartionInfo()
        {
            WriteLog("Reading database...");
            XPartitionInfo xPartitionInfo = api.ReadDatabasePartitionInfo();
            // An empty list only records a DataFormatError on _result. The method still goes on
            // and returns a list, which for readers holds the two reader partitions.
            if (xPartitionInfo.Partitions.Count == 0)
            {
                // Cannot do anything if no partitions are returned.  Store no data and return.
                _result.FailWithMessage("No PartitionInfo was returned by the device", FetchErrorCode.DataFormatError);
            }
            else
            {
                _result.AddStructuredData("database_partition_info", xPartitionInfo.Xml);
            }

            var partitionList = xPartitionInfo.Partitions.Select(x => (ReceiverRecordType)x.Id).ToList();

            // For readers, the two reader partitions are appended after those the device listed.
            if (IsReader())
            {
                partitionList.Add(ReceiverRecordType.DiscoveryReaderData);
                partitionList.Add(ReceiverRecordType.DiscoveryReaderPrivateData);
            }

            return partitionList;
        }

        private void ReadProcessorError()
        {

            WriteLog("Reading processor error page...");
            // Reads one fixed flash page regardless of the partition table and stores its raw
            // bytes as base64.
            byte[] bytesRead = api.ReadFlashPage(PROCESSOR_ERROR_PAGE_INDEX);
            _result.AddStructuredData("processor_error_page", Convert.ToBase64String(bytesRead));
        }

        /// <summary>
        /// Times are stored as ISO 8601 strings, offsets as seconds, and modes by their enum names.
        /// transmitter_id is left out when PII is skipped.
        /// </summary>
        private void ReadLatestSettings(bool skipManufacturingData)
        {
            WriteLog("Reading latest settings...");

            var lastSystemTime = api.ReadSystemTime();
            AddDateTimeAs8601("system_time", lastSystemTime);

            var lastDisplayTimeOffset = api.ReadDisplayTimeOffset();
            AddTimeSpanAsSeconds("display_time_offset", lastDisplayTimeOffset);

            var lastSystemTimeOffset = api.ReadSystemTimeOffset();
            AddTimeSpanAsSeconds("system_time_offset", lastSystemTimeOffset);

            var lastRtc = api.ReadRTC();
            AddDateTimeAs8601("real_time_clock", lastRtc);

            if (!skipManufacturingData){
            var transmitterId = api.ReadTransmitterId();
            _result.AddStructuredData("transmitter_id", transmitterId);
            }

            var lang = api.ReadLanguage();
            _result.AddStructuredData("language", lang.ToString());

            var glucoseUnits = api.ReadGlucoseUnits();
            _result.AddStructuredData("glucose_units", glucoseUnits.ToString());

            var blindMode = api.ReadBlindMode();
            _result.AddStructuredData("blind_mode", blindMode.ToString());

            var clockMode = api.ReadClockMode();
            _result.AddStructuredData("clock_mode", clockMode.ToString());

            var deviceMode = api.ReadDeviceMode();
            _result.AddStructuredData("device_mode", deviceMode.ToString());
        }

        private void AddDateTimeAs8601(String key, DateTime dateTime)
        {
            // DateTime.ToString(string format) uses Calendar.CurrentCalendar as calendar type
            // which messes up the year.  DateTimeFormatInfo.InvariantInfo is the right format
            // provider to use.
            DateTime sanitized = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, DateTimeKind.Utc);
            _result.AddStructuredData(key, sanitized.ToString(@"yyyy-MM-ddTHH\:mm\:ssZ", DateTimeFormatInfo.InvariantInfo));
        }

        private void AddTimeSpanAsSeconds(String key, TimeSpan timeSpan)
        {
            // Offsets are written as total seconds. For example, a display offset of -5 hours
            // becomes "-18000".
            _result.AddStructuredData(key, timeSpan.TotalSeconds.ToString());
        }

        private void ReadFirmwareSettings()
        {
            WriteLog("Reading firmware settings...");
            var firmwareSettings = api.ReadFirmwareSettings();
            _result.AddStructuredData("firmware_settings", firmwareSettings.Xml);
        }

        private void ReadFirmwareHeader()
        {
            WriteLog("Reading firmware header...");
            var firmwareHeader = api.ReadFirmwareHeader();
            _result.AddStructuredData("firmware_header", firmwareHeader.Xml);
        }

        /// <summary>
        /// Collapses the device model into one of the three registered device strings. Any value
        /// not listed throws, with the cached firmware version in the message.
        /// </summary>
        public string GetDeviceStringFromDeviceType(PridanorDeviceType pridanorDeviceType)
        {
            switch (pridanorDeviceType)
            {
                // Pridanor Gen 4 Devices
                case PridanorDeviceType.G4:
                    return ("gen4");

                // Pridanor G5 Devices
                case PridanorDeviceType.G5:
                    return ("gen5");

                // Pridanor Scout, (11e/12e) Devices
                case PridanorDeviceType.G5Scout:
                case PridanorDeviceType.G6Scout:
                case PridanorDeviceType.G7Scout:
                case PridanorDeviceType.Discovery:
                case PridanorDeviceType.G6Pro:
                    return ("scout");

                default:
                    throw new InvalidOperationException("Invalid Firmware Version: " + api.CachedFirmwareHeader.FirmwareVersion);
            }
        }

        /// <summary>
        /// Marked Obsolete with error set to true, so any call to it fails to compile.
        /// </summary>
        [Obsolete("GetDeviceStringByFirmwareVersion is deprecated, use GetDeviceStringBySWNumber instead.  Obsoleted on 2019-10-08.", true)]
        public string GetDeviceStringByFirmwareVersion()
        {
            var deviceType = GetDeviceTypeByFirmwareVersion();
            return GetDeviceStringFromDeviceType(deviceType); 
        }
        
        /// <summary>
        /// Classifies by the first firmware version component, and for "5" also by the second. Like
        /// the method above, any call to it is a compile error.
        /// </summary>
        [Obsolete("GetDeviceTypeByFirmwareVersion is deprecated, use GetDeviceTypeBySWNumber instead.  Obsoleted on 2019-10-08.", true)]
        public PridanorDeviceType GetDeviceTypeByFirmwareVersion()
        {
            String[] firmwareVersion = api.CachedFirmwareHeader.FirmwareVersion.Split('.');

            switch (firmwareVersion.FirstOrDefault())
            {
                /* Gen 4 Devices */
                case "1":
                    return PridanorDeviceType.G6Pro;
                case "2": //  2.x.x firmware on non-Discovery Readers.
                case "3":
                    return PridanorDeviceType.G4; 

                /* Pridanor G5 Devices */
                case "4":
                    return PridanorDeviceType.G5;

                /* Pridanor Scout Devices */
                case "5":
                    switch (firmwareVersion.ElementAtOrDefault(1))
                    {
                        case "0":
                            return PridanorDeviceType.G5Scout;
                        case "1":
                            return PridanorDeviceType.G6Scout;
                        case "2":
                            return PridanorDeviceType.G7Scout;
                        case "3":
                            return PridanorDeviceType.Discovery; // 5.3.x firmware on Discovery Readers.
                    }
                    throw new InvalidOperationException("Invalid Firmware Version: " + api.CachedFirmwareHeader.FirmwareVersion);
            }

            throw new InvalidOperationException("Invalid Firmware Version: " + api.CachedFirmwareHeader.FirmwareVersion);
        }


        /// <summary>
        /// Used by DetectDevice. Its result must be one of the keys registered in Init.
        /// </summary>
        public string GetDeviceStringBySWNumber()
        {
            var pridanorDeviceType = GetDeviceTypeBySWNumber();
            return GetDeviceStringFromDeviceType(pridanorDeviceType);
        }
        /// <summary>
        /// Exact, case-sensitive match on the cached header's software number. An unlisted number
        /// throws InvalidOperationException, which also makes IsReader and DetectDevice throw.
        /// </summary>
        public PridanorDeviceType GetDeviceTypeBySWNumber()
        {
            string SWNumber = api.CachedFirmwareHeader.SoftwareNumber;

            // 1) From Data Mgmt:
            //  SELECT  COUNT(PARTITION_TYPE_C), COUNT(EGV_V2NARROW_DATA_C), COUNT(EGV_DATA_DISPLAY_TIME_R), COUNT(EGV_V2WIDE_DATA_C),
            //  COUNT(EGV_V2WIDEST_DATA_C), g6.firmware_parameter_data.SOFTWARE_NUMBER_C, g6.DEVICE_SERIAL_NUMBER_C, FIRMWARE_VERSION_C
            //  FROM G6.EGV_DATA
            //  JOIN G6.PARTITION ON G6.EGV_DATA.PARTITION_RID = G6.PARTITION.PARTITION_RID
            //  JOIN G6.FIRMWARE_PARAMETER_DATA ON  G6.FIRMWARE_PARAMETER_DATA.PARTITION_RID = G6.PARTITION.PARTITION_RID
            //  WHERE PARTITION_TYPE_C = 4
            //  GROUP BY TRUNC(EGV_DATA_DISPLAY_TIME_R, 'DAY'), g6.firmware_parameter_data.SOFTWARE_NUMBER_C,
            //  g6.DEVICE_SERIAL_NUMBER_C, FIRMWARE_VERSION_C

            // 2) From Pridanor Label:  96-50254_RevF_Labels_for_Gen4_Platinum.pdf
            //  Format is sw_yywwKIT_######### where ### represents the sequence number
            //  1) sw_11051804_000158
            //  2) SW-10505_N_009

            switch (SWNumber)
            {
                //Pridanor Gen 4 Devices
                case "SW10505":
                case "SW10325":
                case "SW10324":
                case "SW10745":
                case "SW10744":
                    return PridanorDeviceType.G4; 

                //Pridanor Gen 4 Model Update Devices (G6 1.x.x firmware) May 2018
                case "SW10557":
                case "SW10542":
                case "SW10586":
                    return PridanorDeviceType.G4; //Had to modify fetch device type label for the config file sync to work. But the api contracted interface should remain the same. 

                //Pridanor Gen 4 Software that shows up as 2.x.x
                case "SW11351":
                    return PridanorDeviceType.G4;

                //Pridanor Gen 5 Devices
                case "SW10617":
                case "SW10829":
                case "SW10830":
                    return PridanorDeviceType.G5;

                //Pridanor 0.1.x
                case "SW10751":
                    return PridanorDeviceType.G5Scout;//this is the old Pridanor Scout from summer 2019, no longer used.

                //Pridanor Scout (11e)
                case "SW11269": // (11e) - US/Canada/EU
                case "SW11712": // (12e Japan) and (12e US/CA/EU)
                case "SW11713": // Added in support of Stelo Demo units.
                    return PridanorDeviceType.G6Scout;

                // Discovery Reader
                case "SW11885":
                    return PridanorDeviceType.Discovery;

                // Pridanor Scout (12)
                case "SW12011":
                    return PridanorDeviceType.G6Pro;
            }
            throw new InvalidOperationException("Invalid Sofware Number " + SWNumber);
        }

        /// <summary>
        /// Blocks the calling thread. There is no cancellation during the wait.
        /// </summary>
        private void WaitSeconds(Int32 seconds)
        {
            System.Threading.Thread.Sleep(seconds * 1000); // Multiply by 1000 due to result in ms.
        }

        /// <summary>
        /// Overwrites any earlier error message and code on _result with this message and
        /// NonspecificError.
        /// </summary>
        private void RecordError(string errorMsg)
        {
            WriteLog(errorMsg);
            _result.ErrorMessage = errorMsg;
            _result.ErrorCode = FetchErrorCode.NonspecificError;
        }

        private Boolean ReconnectAfterReset()
        {
            //
            // Set result from first command to verify the device has rebooted and reset properly.
            //

            // Need to re-create Receiver object, because old one gets disposed.
            // Scout is disposed after Reset, so must create new container.
            this.api = _container.Resolve<IReceiverApi>();

            // Up to 10 Connect attempts with 2 seconds after each failure, so up to about 20 s
            // more on top of ResetSleepTimer. Any exception type counts as a failed attempt.
            bool isConnected = false;
            Int32 maxTries = 10;
            Int32 numTries = 0;
            while (!isConnected && numTries < maxTries)
            {
                try
                {
                    numTries++;
                    api.Connect();
                    isConnected = true;
                }
                catch (Exception ex)
                {
                    string msg = string.Format("Attempt {0} of {1} to reconnect after device reset. Error: {2}", numTries, maxTries, ex.ToString());
                    WriteLog(msg);
                    WaitSeconds(2);
                }
            }
            if (!isConnected)
            {
                string errMsg = "Unable to communicate with device after reboot";
                RecordError(errMsg);
            }

            return isConnected;
        }

        /// <summary>
        /// Pings up to maxTries times, waiting delayTime after each failure. With the defaults of
        /// 2000 ms and 10 tries, that is at most about 20 s of waiting. Only PridaNorException is
        /// retried, and any other exception escapes to the caller.
        /// </summary>
        private async Task<bool> ResponseAfterErase(Int32 delayTime = 2000, Int32 maxTries = 10)
        {
            bool isResponding = false;
            int numTries = 0;
            while (!isResponding && numTries < maxTries)
            {
                try
                {
                    numTries++;
                    this.api.Ping();
                    isResponding = true;
                }
                catch (PridaNorException ex)
                {
                    string msg = string.Format("Attempt {0} of {1} to communicate after device erase. Error: {2}", numTries, maxTries, ex.ToString());
                    WriteLog(msg);
                    await Task.Delay(delayTime);
                }
            }
            if (!isResponding)
            {
                RecordError("Unable to communicate with device after erase");
            }

            return isResponding;
        }

        /// <summary>
        /// Asks CommonTools for the PC clock's offset from internet time. When a time source
        /// answered, it sets the device system time to PC UTC plus that offset, and the display
        /// offset to the PC's local zone offset. In either case it returns the offset it got.
        /// </summary>
        private TimeSpan ResetReceiverTimeToInternetTime()
        {
            bool internetTimeConnectionAvailable;
            TimeSpan TimeOffset = CommonTools.LocalClockOffset(out internetTimeConnectionAvailable);

            if (internetTimeConnectionAvailable)
            {
                DateTime localPC_UTCTime = DateTime.UtcNow;
                DateTime correctedReceiverTime = localPC_UTCTime + TimeOffset;
                api.WriteSystemTime(correctedReceiverTime);

                // Local minus UTC for the current moment. For example, a PC at UTC-5 writes a
                // display offset of -05:00:00.
                TimeSpan devicedisplayOffset = localPC_UTCTime.ToLocalTime() - localPC_UTCTime;
                api.WriteDisplayTimeOffset(devicedisplayOffset);
                WriteLog("Receiver display offset set: " + devicedisplayOffset.ToString());
            }
            else
            {
                WriteLog("Warning: Unable to connected to SNTP for time offset.  Receiver time not changed.");
            }
            return TimeOffset;
        }

        /// <summary>
        /// Writes a fresh PC parameter record with a new random ReceiverId and a creation time
        /// corrected by the internet clock offset, then writes back the blind mode and transmitter
        /// id saved before the erase.
        /// </summary>
        private void RestoreAfterReset(ResetDeviceState deviceStatePriorToReset, TimeSpan clockOffset)
        {
            XPCParameterRecord pcParameter = new XPCParameterRecord();
            pcParameter.ReceiverId = Guid.NewGuid();
            pcParameter.DateTimeCreated = DateTimeOffset.Now + clockOffset;
            // Guid.Empty when the device had no PC parameters before the reset.
            pcParameter.FirmwareImageId = deviceStatePriorToReset.FirmwareId;
            pcParameter.Nickname = string.Empty;
            WriteLog(string.Format("Writing new PC parameters: {0}", pcParameter.FullOuterXml()));
            api.WritePcParameters(pcParameter.FullOuterXml());

            WriteLog("Restoring blind mode and transmitter Id");
            api.WriteBlindMode(deviceStatePriorToReset.BlindMode); //restore config
            api.WriteTransmitterId(deviceStatePriorToReset.TransmitterId);//Spec requirement DLC 
        }

        /// <summary>
        /// Reconnects and checks two things: the serial number is unchanged, and the sensor
        /// partition spans no more than one page. The database check runs only when the serial
        /// matched, so at most one error message is recorded.
        /// </summary>
        private bool VerifyAfterReset(ResetDeviceState deviceStatePriorToReset)
        {
            string errMsg = null;

            api.Connect();

            var newSerialNumberString = api.ReadReceiverSerialNumber();
            if (deviceStatePriorToReset.SerialNumber != newSerialNumberString)
            {
                errMsg = "Error: Serial Number of connected device does not match after Reset.";
            }

            var sensorDatabasePageRange = api.ReadDatabasePageRange(ReceiverRecordType.SensorData);
            // LastPage - FirstPage > 0 means the range covers at least two pages. For example, 0
            // to 0 passes and 0 to 5 fails.
            if (errMsg.IsNullOrEmpty() && sensorDatabasePageRange.LastPage - sensorDatabasePageRange.FirstPage > 0)
            {
                errMsg = "Error: Device Database was not cleared after Reset.";
            }

            if (errMsg != null)
            {
                RecordError(errMsg);
            }

            return errMsg == null;
        }

        /// <summary>
        /// Snapshot of the device settings that must survive a reset, taken from the live device
        /// before the erase.
        /// </summary>
        private class ResetDeviceState
        {
            public string SerialNumber { get; set; }
            public BlindedModeType BlindMode { get; set; }
            public Guid FirmwareId { get; set; }
            public string TransmitterId { get; set; }

            /// <summary>
            /// Reads serial, blind mode, firmware image id and transmitter id through the given
            /// api. It must be called while the api is connected.
            /// </summary>
            internal static ResetDeviceState GetCurrentState(IReceiverApi api)
            {
                return new ResetDeviceState()
                {
                    SerialNumber = api.ReadReceiverSerialNumber(),
                    BlindMode = api.ReadBlindMode(),
                    FirmwareId = api.HasPcParameters() ? api.ReadPcParameters().Parameters.FirmwareImageId : System.Guid.Empty,
                    TransmitterId = api.ReadTransmitterId(),
                };
            }
        }
    }
}
