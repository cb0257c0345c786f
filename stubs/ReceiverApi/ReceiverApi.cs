// Stand-in for ReceiverApi, the older receiver's API (the IReceiverApi implementation that is not in the
// repo). It is not the device and drives no USB port: it answers the receiver commands (ReceiverCommands)
// as one simulated receiver, from the data it holds: a firmware header, partition info, database pages
// of records, settings, flash pages and the reader state. The typed methods send their command and read
// the answer just as the generic packet methods do.
// The receiver's state is kept in memory and, when the environment variable PRIDANOR_READER_STATE names a
// file, in that key=value file (read before and written after every command), so a test can unplug the
// receiver ("attached=0"), take its transmitter out of range ("transmitter_in_range=0") or look at what a
// command changed (blinded, transmitter, erased, resets, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Answers receiver commands in process from shared static state rather than a device. Most
    /// typed methods go through Command: WriteGenericCommandPacket needs Connect first, then
    /// Execute, under StateLock, loads the state (the key=value file named by PRIDANOR_READER_STATE
    /// laid over DefaultState, else the in-memory copy), throws a timed-out error unless attached
    /// is 1, lets Answer read or change it and saves it only on Ack. The answer waits in
    /// pendingResponse for exactly one ReadGenericCommandPacket, and Command throws on any response
    /// but Ack. Unhandled commands get InvalidCommand, bad parameters InvalidParam; flash pages
    /// stay in memory only.
    /// </summary>
    public class ReceiverApi : IReceiverApi
    {
        private const string StateVariable = "PRIDANOR_READER_STATE";
        private const int PageDataLength = 500;
        private const int FlashPageLength = 512;
        private const int RecordLength = 15;
        private static readonly DateTime ReceiverBaseTime = new DateTime(2009, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // The records the simulated receiver holds: one page each of EGV and sensor data.
        private static readonly ReceiverRecordType[] Partitions = { ReceiverRecordType.SensorData, ReceiverRecordType.EGVData };
        private static readonly uint[] RecordTimes = { 0x20000000u, 0x2000012Cu, 0x20000258u };
        private static readonly ushort[] RecordValues = { 110, 115, 121 };

        private static readonly Dictionary<string, string> DefaultState = new Dictionary<string, string>
        {
            { "attached", "1" }, { "serial", "SM00000002" }, { "product_id", "PridanorReader" },
            { "product_name", "Pridanor Reader" }, { "software_number", "SW11885" }, { "firmware_version", "4.1.2.0" },
            { "api_version", "3.0.0.0" }, { "transmitter", "8G1234" }, { "blinded", "0" }, { "glucose_unit", "1" },
            { "language", "1033" }, { "clock_mode", "0" }, { "device_mode", "0" }, { "system_offset", "0" },
            { "display_offset", "0" }, { "setup_wizard_flag", "0" }, { "setup_wizard_state", "0" }, { "reader_state", "1" },
            { "charger", "2" }, { "database_erased", "0" }, { "resets", "0" }, { "erases", "0" }, { "pc_parameters", "" },
            { "transmitter_in_range", "1" },
        };

        private static readonly Dictionary<uint, byte[]> FlashPages = new Dictionary<uint, byte[]>();
        private static readonly object StateLock = new object();
        private static Dictionary<string, string> memoryState = new Dictionary<string, string>(DefaultState);

        private UsbComPort port;
        private bool connected;
        private XFirmwareHeader cachedFirmwareHeader;
        private byte[] pendingResponse;
        private byte pendingResponseCommand;
        private event BytesTransferredEventHandler BytesWritten;
        private event BytesTransferredEventHandler BytesRead;

        public ReceiverApi()
        {
        }

        public ReceiverApi(UsbComPort usbPort)
        {
            AttachReceiver(usbPort);
        }

        public static bool IsReceiverOnPort(int portNumber)
        {
            UsbComPort found = UsbComPort.LookupPort();
            return found != null && found.PortNumber == portNumber;
        }

        #region Port and connection

        public string PortName { get { return port?.PortName ?? string.Empty; } }
        public string PortDeviceName { get { return port?.PortDeviceName ?? string.Empty; } }
        public int PortNumber { get { return port?.PortNumber ?? 0; } }
        public XFirmwareHeader CachedFirmwareHeader { get { return cachedFirmwareHeader; } }
        public bool IsReceiverAttached { get { return port != null && UsbComPort.LookupPort(port.PortName) != null; } }

        public bool AttachReceiver()
        {
            return AttachReceiver(UsbComPort.LookupPort());
        }

        public bool AttachReceiver(UsbComPort usbPort)
        {
            if (usbPort == null || UsbComPort.LookupPort(usbPort.PortName) == null)
            {
                return false;
            }
            port = usbPort;
            return true;
        }

        public void Connect()
        {
            if (port == null && !AttachReceiver())
            {
                throw new PridaNorException("No receiver is attached.");
            }
            connected = true;
            ReadFirmwareHeader();
        }

        public bool Connect(out bool isReceiverAttached)
        {
            isReceiverAttached = AttachReceiver();
            if (!isReceiverAttached)
            {
                return false;
            }
            Connect();
            return true;
        }

        public void Disconnect()
        {
            connected = false;
            pendingResponse = null;
        }

        public void Dispose()
        {
            Disconnect();
            port = null;
        }

        #endregion

        #region Simulated receiver

        private static Dictionary<string, string> LoadState()
        {
            string path = Environment.GetEnvironmentVariable(StateVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return memoryState;
            }
            var state = new Dictionary<string, string>(DefaultState);
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    state[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return state;
        }

        private static void SaveState(Dictionary<string, string> state)
        {
            memoryState = state;
            string path = Environment.GetEnvironmentVariable(StateVariable);
            if (!string.IsNullOrEmpty(path))
            {
                File.WriteAllLines(path, state.Select(pair => pair.Key + "=" + pair.Value).ToArray());
            }
        }

        private static int Number(Dictionary<string, string> state, string key)
        {
            return int.Parse(state[key], CultureInfo.InvariantCulture);
        }

        private static uint ReceiverClock()
        {
            return (uint)(DateTime.UtcNow - ReceiverBaseTime).TotalSeconds;
        }

        /// <summary>
        /// Runs one command on the simulated receiver and returns its answer (Ack and the payload, or a
        /// negative response code).
        /// </summary>
        private static byte[] Execute(ReceiverCommands command, byte[] parameters, out ReceiverCommands response)
        {
            lock (StateLock)
            {
                var state = LoadState();
                response = ReceiverCommands.Ack;
                if (state["attached"] != "1")
                {
                    throw new PridaNorException("The receiver did not answer: timed out.");
                }
                byte[] answer = Answer(state, command, parameters ?? new byte[0], ref response);
                if (response == ReceiverCommands.Ack)
                {
                    SaveState(state);
                }
                return answer;
            }
        }

        private static byte[] Answer(Dictionary<string, string> state, ReceiverCommands command, byte[] p, ref ReceiverCommands response)
        {
            uint clock = ReceiverClock();
            int systemOffset = Number(state, "system_offset");
            switch (command)
            {
                case ReceiverCommands.Ping:
                    return new byte[0];
                case ReceiverCommands.ReadFirmwareHeader:
                    return Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                        "<FirmwareHeader SchemaVersion=\"1\" ApiVersion=\"{0}\" TestApiVersion=\"{0}\" ProductId=\"{1}\" ProductName=\"{2}\" SoftwareNumber=\"{3}\" FirmwareVersion=\"{4}\" />",
                        state["api_version"], state["product_id"], state["product_name"], state["software_number"], state["firmware_version"]));
                case ReceiverCommands.ReadDatabaseParitionInfo:
                    return Encoding.ASCII.GetBytes("<PartitionInfo>" + string.Concat(Partitions.Select(type =>
                        string.Format(CultureInfo.InvariantCulture, "<Partition Name=\"{0}\" Id=\"{1}\" RecordRevision=\"1\" RecordLength=\"{2}\" />", type, (int)type, RecordLength))) + "</PartitionInfo>");
                case ReceiverCommands.ReadDatabasePageRange:
                    if (p.Length < 1) break;
                    bool hasPage = state["database_erased"] == "0" && Partitions.Contains((ReceiverRecordType)p[0]);
                    return Concat(BitConverter.GetBytes(hasPage ? 0u : uint.MaxValue), BitConverter.GetBytes(hasPage ? 0u : uint.MaxValue));
                case ReceiverCommands.ReadDatabasePages:
                case ReceiverCommands.ReadDatabasePageHeader:
                    if (p.Length < 5) break;
                    int count = command == ReceiverCommands.ReadDatabasePages ? (p.Length > 5 ? p[5] : 1) : 1;
                    if (state["database_erased"] != "0" || !Partitions.Contains((ReceiverRecordType)p[0]) || BitConverter.ToUInt32(p, 1) != 0 || count != 1) break;
                    byte[] page = Page((ReceiverRecordType)p[0], Number(state, "display_offset"));
                    return command == ReceiverCommands.ReadDatabasePages ? page : page.Take(page.Length - PageDataLength).ToArray();
                case ReceiverCommands.ReadTransmitterID:
                    return Encoding.ASCII.GetBytes(state["transmitter"]);
                case ReceiverCommands.WriteTransmitterID:
                    if (p.Length == 0) break;
                    state["transmitter"] = Encoding.ASCII.GetString(p);
                    // a reader pairs with the transmitter and extracts its data at once, or keeps pairing while
                    // no transmitter is in range
                    state["reader_state"] = ((int)(state["transmitter_in_range"] == "0" ? ProReaderState.Pairing : ProReaderState.DataExtractionComplete)).ToString(CultureInfo.InvariantCulture);
                    return new byte[0];
                case ReceiverCommands.ReadLanguage:
                    return BitConverter.GetBytes((ushort)Number(state, "language"));
                case ReceiverCommands.WriteLanguage:
                    if (p.Length < 2 || !Enum.IsDefined(typeof(LanguageType), BitConverter.ToUInt16(p, 0))) break;
                    state["language"] = BitConverter.ToUInt16(p, 0).ToString(CultureInfo.InvariantCulture);
                    return new byte[0];
                case ReceiverCommands.ReadDisplayTimeOffset:
                    return BitConverter.GetBytes(Number(state, "display_offset"));
                case ReceiverCommands.WriteDisplayTimeOffset:
                    if (p.Length < 4) break;
                    state["display_offset"] = BitConverter.ToInt32(p, 0).ToString(CultureInfo.InvariantCulture);
                    return new byte[0];
                case ReceiverCommands.ReadRTC:
                    return BitConverter.GetBytes(clock);
                case ReceiverCommands.ReadSystemTime:
                    return BitConverter.GetBytes((uint)(clock + systemOffset));
                case ReceiverCommands.ReadSystemTimeOffset:
                    return BitConverter.GetBytes(systemOffset);
                case ReceiverCommands.WriteSystemTime:
                    if (p.Length < 4) break;
                    state["system_offset"] = ((long)BitConverter.ToUInt32(p, 0) - clock).ToString(CultureInfo.InvariantCulture);
                    return new byte[0];
                case ReceiverCommands.ResetReceiver:
                case ReceiverCommands.ShutdownReceiver:
                case ReceiverCommands.EnterFirmwareUpgradeMode:
                case ReceiverCommands.EnterSambaAccessMode:
                    state["resets"] = (Number(state, "resets") + 1).ToString(CultureInfo.InvariantCulture);
                    return new byte[0];
                case ReceiverCommands.ReadBatteryLevel:
                    return BitConverter.GetBytes(85u);
                case ReceiverCommands.ReadBatteryState:
                    return new[] { (byte)BatteryState.NotCharging };
                case ReceiverCommands.ReadHardwareBoardId:
                    return BitConverter.GetBytes((ushort)1);
                case ReceiverCommands.ReadGlucoseUnit:
                    return new[] { (byte)Number(state, "glucose_unit") };
                case ReceiverCommands.ReadBlindedMode:
                    return new[] { (byte)Number(state, "blinded") };
                case ReceiverCommands.ReadClockMode:
                    return new[] { (byte)Number(state, "clock_mode") };
                case ReceiverCommands.ReadDeviceMode:
                    return new[] { (byte)Number(state, "device_mode") };
                case ReceiverCommands.ReadEnableSetUpWizardFlag:
                    return new[] { (byte)Number(state, "setup_wizard_flag") };
                case ReceiverCommands.ReadSetUpWizardState:
                    return new[] { (byte)Number(state, "setup_wizard_state") };
                case ReceiverCommands.ReadChargerCurrentSetting:
                    return new[] { (byte)Number(state, "charger") };
                case ReceiverCommands.GetReaderStatus:
                    return new[] { (byte)Number(state, "reader_state") };
                case ReceiverCommands.WriteGlucoseUnit:
                case ReceiverCommands.WriteBlindedMode:
                case ReceiverCommands.WriteClockMode:
                case ReceiverCommands.WriteEnableSetUpWizardFlag:
                case ReceiverCommands.WriteSetUpWizardState:
                case ReceiverCommands.WriteChargerCurrentSetting:
                case ReceiverCommands.SetReaderStatus:
                    if (p.Length != 1) break;
                    state[SettingKey(command)] = p[0].ToString(CultureInfo.InvariantCulture);
                    return new byte[0];
                case ReceiverCommands.EraseDatabase:
                case ReceiverCommands.EraseDatabaseNoReboot:
                    state["database_erased"] = "1";
                    state["pc_parameters"] = string.Empty;
                    state["reader_state"] = ((int)ProReaderState.NotPaired).ToString(CultureInfo.InvariantCulture);
                    state["erases"] = (Number(state, "erases") + 1).ToString(CultureInfo.InvariantCulture);
                    if (command == ReceiverCommands.EraseDatabase)
                    {
                        state["resets"] = (Number(state, "resets") + 1).ToString(CultureInfo.InvariantCulture);
                    }
                    return new byte[0];
                case ReceiverCommands.WritePCParameters:
                    if (p.Length == 0) break;
                    state["pc_parameters"] = Convert.ToBase64String(p);
                    return new byte[0];
                case ReceiverCommands.ReadFlashPage:
                    if (p.Length < 4) break;
                    lock (FlashPages)
                    {
                        byte[] flash;
                        return FlashPages.TryGetValue(BitConverter.ToUInt32(p, 0), out flash) ? flash : Enumerable.Repeat((byte)0xFF, FlashPageLength).ToArray();
                    }
                case ReceiverCommands.WriteFlashPage:
                    if (p.Length != 4 + FlashPageLength) break;
                    lock (FlashPages)
                    {
                        FlashPages[BitConverter.ToUInt32(p, 0)] = p.Skip(4).ToArray();
                    }
                    return new byte[0];
                case ReceiverCommands.ReadFirmwareSettings:
                    string imageId = PcParameterAttribute(state, "FirmwareImageId") ?? Guid.Empty.ToString();
                    return Encoding.ASCII.GetBytes("<FirmwareSettings FirmwareImageId=\"" + imageId + "\" />");
                default:
                    response = ReceiverCommands.InvalidCommand;
                    return new byte[0];
            }
            response = ReceiverCommands.InvalidParam;
            return new byte[0];
        }

        private static string SettingKey(ReceiverCommands command)
        {
            switch (command)
            {
                case ReceiverCommands.WriteGlucoseUnit: return "glucose_unit";
                case ReceiverCommands.WriteBlindedMode: return "blinded";
                case ReceiverCommands.WriteClockMode: return "clock_mode";
                case ReceiverCommands.WriteEnableSetUpWizardFlag: return "setup_wizard_flag";
                case ReceiverCommands.WriteSetUpWizardState: return "setup_wizard_state";
                case ReceiverCommands.WriteChargerCurrentSetting: return "charger";
                default: return "reader_state";
            }
        }

        private static string PcParameterAttribute(Dictionary<string, string> state, string name)
        {
            if (string.IsNullOrEmpty(state["pc_parameters"]))
            {
                return null;
            }
            var document = new XmlDocument();
            document.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(state["pc_parameters"])));
            XmlAttribute attribute = document.DocumentElement.Attributes[name];
            return attribute?.Value;
        }

        /// <summary>
        /// Page 0 of a partition: the page header (DatabasePageHeader layout, CRC-16 over the header) and
        /// the records (revision 1 EGV layout, ReceiverEGVRecord: system time u32, display time u32, value u16, trend u8,
        /// noise u8, flags u8, CRC-16), padded with 0xFF.
        /// </summary>
        private static byte[] Page(ReceiverRecordType type, int displayOffset)
        {
            var header = Concat(BitConverter.GetBytes(0u), BitConverter.GetBytes((uint)RecordTimes.Length), new[] { (byte)type, (byte)1 },
                BitConverter.GetBytes(0u), new byte[12]);
            var data = Enumerable.Repeat((byte)0xFF, PageDataLength).ToArray();
            for (int i = 0; i < RecordTimes.Length; i++)
            {
                var record = Concat(BitConverter.GetBytes(RecordTimes[i]), BitConverter.GetBytes((uint)(RecordTimes[i] + displayOffset)),
                    BitConverter.GetBytes(RecordValues[i]), new[] { (byte)TrendArrow.Flat, (byte)NoiseMode.Clean, (byte)0 });
                Array.Copy(Concat(record, BitConverter.GetBytes(Crc16(record))), 0, data, i * RecordLength, RecordLength);
            }
            return Concat(header, BitConverter.GetBytes(Crc16(header)), data);
        }

        private static ushort Crc16(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }

        private byte[] Command(ReceiverCommands command, params byte[][] parameters)
        {
            WriteGenericCommandPacket(new[] { (byte)command }.Concat(Concat(parameters)).ToArray(), 1 + parameters.Sum(part => part.Length));
            byte response;
            byte[] payload = ReadGenericCommandPacket(TimeSpan.FromSeconds(2), out response);
            VerifyResponseCommandByte(response, payload);
            return payload;
        }

        private static XmlElement Element(byte[] xml)
        {
            var document = new XmlDocument();
            document.LoadXml(Encoding.UTF8.GetString(xml));
            return document.DocumentElement;
        }

        private static DateTime ToDateTime(uint receiverSeconds)
        {
            return ReceiverBaseTime.AddSeconds(receiverSeconds);
        }

        #endregion

        #region Commands

        public void Ping()
        {
            VerifyPayloadLength(Command(ReceiverCommands.Ping).Length, 0);
        }

        public XFirmwareHeader ReadFirmwareHeader()
        {
            cachedFirmwareHeader = new XFirmwareHeader(Element(Command(ReceiverCommands.ReadFirmwareHeader)));
            return cachedFirmwareHeader;
        }

        public XPartitionInfo ReadDatabasePartitionInfo()
        {
            return new XPartitionInfo(Element(Command(ReceiverCommands.ReadDatabaseParitionInfo)));
        }

        public DatabasePageRange ReadDatabasePageRange(ReceiverRecordType recordType)
        {
            byte[] payload = Command(ReceiverCommands.ReadDatabasePageRange, new[] { (byte)recordType });
            VerifyPayloadLength(payload.Length, 8);
            return new DatabasePageRange { FirstPage = BitConverter.ToUInt32(payload, 0), LastPage = BitConverter.ToUInt32(payload, 4) };
        }

        public DatabasePage ReadDatabasePage(ReceiverRecordType recordType, uint pageNumber)
        {
            return ReadDatabasePages(recordType, pageNumber, 1)[0];
        }

        public List<DatabasePage> ReadDatabasePages(ReceiverRecordType recordType, uint pageNumber, byte numberOfPages)
        {
            byte[] payload = Command(ReceiverCommands.ReadDatabasePages, new[] { (byte)recordType }, BitConverter.GetBytes(pageNumber), new[] { numberOfPages });
            var pages = new List<DatabasePage>();
            int pageLength = payload.Length / Math.Max(1, (int)numberOfPages);
            for (int offset = 0; offset + pageLength <= payload.Length; offset += pageLength)
            {
                pages.Add(new DatabasePage
                {
                    PageHeader = ToPageHeader(payload, offset),
                    PageData = payload.Skip(offset + pageLength - PageDataLength).Take(PageDataLength).ToArray(),
                });
            }
            return pages;
        }

        public DatabasePageHeader ReadDatabasePageHeader(ReceiverRecordType recordType, uint pageNumber)
        {
            return ToPageHeader(Command(ReceiverCommands.ReadDatabasePageHeader, new[] { (byte)recordType }, BitConverter.GetBytes(pageNumber)), 0);
        }

        private static DatabasePageHeader ToPageHeader(byte[] b, int offset)
        {
            return new DatabasePageHeader
            {
                FirstRecordIndex = BitConverter.ToUInt32(b, offset),
                NumberOfRecords = BitConverter.ToUInt32(b, offset + 4),
                RecordType = (ReceiverRecordType)b[offset + 8],
                Revision = b[offset + 9],
                PageNumber = BitConverter.ToUInt32(b, offset + 10),
                Reserved2 = BitConverter.ToUInt32(b, offset + 14),
                Reserved3 = BitConverter.ToUInt32(b, offset + 18),
                Reserved4 = BitConverter.ToUInt32(b, offset + 22),
                Crc = BitConverter.ToUInt16(b, offset + 26),
            };
        }

        public string ReadTransmitterId()
        {
            return Encoding.ASCII.GetString(Command(ReceiverCommands.ReadTransmitterID));
        }

        public void WriteTransmitterId(string transmitterCode)
        {
            Command(ReceiverCommands.WriteTransmitterID, Encoding.ASCII.GetBytes(transmitterCode ?? string.Empty));
        }

        public LanguageType ReadLanguage()
        {
            return (LanguageType)BitConverter.ToUInt16(Command(ReceiverCommands.ReadLanguage), 0);
        }

        public void WriteLanguage(LanguageType languageType)
        {
            Command(ReceiverCommands.WriteLanguage, BitConverter.GetBytes((ushort)languageType));
        }

        public DateTime ReadDisplayTime()
        {
            return ReadSystemTime() + ReadDisplayTimeOffset();
        }

        public TimeSpan ReadDisplayTimeOffset()
        {
            return TimeSpan.FromSeconds(BitConverter.ToInt32(Command(ReceiverCommands.ReadDisplayTimeOffset), 0));
        }

        public void WriteDisplayTimeOffset(TimeSpan timeOffset)
        {
            Command(ReceiverCommands.WriteDisplayTimeOffset, BitConverter.GetBytes((int)timeOffset.TotalSeconds));
        }

        public DateTime ReadRTC()
        {
            return ToDateTime(BitConverter.ToUInt32(Command(ReceiverCommands.ReadRTC), 0));
        }

        public void ResetReceiver()
        {
            Command(ReceiverCommands.ResetReceiver);
            Disconnect();
        }

        public uint ReadBatteryLevel()
        {
            return BitConverter.ToUInt32(Command(ReceiverCommands.ReadBatteryLevel), 0);
        }

        public DateTime ReadSystemTime()
        {
            return ToDateTime(BitConverter.ToUInt32(Command(ReceiverCommands.ReadSystemTime), 0));
        }

        public TimeSpan ReadSystemTimeOffset()
        {
            return TimeSpan.FromSeconds(BitConverter.ToInt32(Command(ReceiverCommands.ReadSystemTimeOffset), 0));
        }

        public void WriteSystemTime(DateTime systemTime)
        {
            Command(ReceiverCommands.WriteSystemTime, BitConverter.GetBytes((uint)(systemTime.ToUniversalTime() - ReceiverBaseTime).TotalSeconds));
        }

        public GlucoseUnitType ReadGlucoseUnits()
        {
            return (GlucoseUnitType)Command(ReceiverCommands.ReadGlucoseUnit)[0];
        }

        public void WriteGlucoseUnits(GlucoseUnitType glucoseUnits)
        {
            Command(ReceiverCommands.WriteGlucoseUnit, new[] { (byte)glucoseUnits });
        }

        public BlindedModeType ReadBlindMode()
        {
            return (BlindedModeType)Command(ReceiverCommands.ReadBlindedMode)[0];
        }

        public void WriteBlindMode(BlindedModeType blindMode)
        {
            Command(ReceiverCommands.WriteBlindedMode, new[] { (byte)blindMode });
        }

        public bool AreMethodsAvailableForSetupWizardFlag()
        {
            return true;
        }

        public bool ReadEnableSetUpWizardFlag()
        {
            return Command(ReceiverCommands.ReadEnableSetUpWizardFlag)[0] != 0;
        }

        public void WriteEnableSetUpWizardFlag(bool isEnabled)
        {
            Command(ReceiverCommands.WriteEnableSetUpWizardFlag, new[] { isEnabled ? (byte)1 : (byte)0 });
        }

        public bool AreMethodsAvailableForSetupWizardState()
        {
            return true;
        }

        public SetUpWizardState ReadSetUpWizardState()
        {
            return (SetUpWizardState)Command(ReceiverCommands.ReadSetUpWizardState)[0];
        }

        public void WriteSetUpWizardState(SetUpWizardState setupWizardState)
        {
            Command(ReceiverCommands.WriteSetUpWizardState, new[] { Convert.ToByte(setupWizardState) });
        }

        public ClockModeType ReadClockMode()
        {
            return (ClockModeType)Command(ReceiverCommands.ReadClockMode)[0];
        }

        public void WriteClockMode(ClockModeType clockMode)
        {
            Command(ReceiverCommands.WriteClockMode, new[] { (byte)clockMode });
        }

        public byte ReadDeviceMode()
        {
            return Command(ReceiverCommands.ReadDeviceMode)[0];
        }

        public bool IsManufacturingMode()
        {
            return ReadDeviceMode() == (byte)DeviceModeType.Manufactuiring;
        }

        public bool IsGen5Receiver()
        {
            return IsSoftwareNumberOf("SW10617", "SW10829", "SW10830");
        }

        public bool IsGen7Receiver()
        {
            return false;
        }

        private bool IsSoftwareNumberOf(params string[] softwareNumbers)
        {
            return softwareNumbers.Contains((cachedFirmwareHeader ?? ReadFirmwareHeader()).SoftwareNumber);
        }

        public bool HasManufacturingParameters()
        {
            return true;
        }

        public ManufacturingParameterRecord ReadManufacturingParameters()
        {
            var record = new ManufacturingParameterRecord();
            record.Parameters.SetAttribute("SerialNumber", ReadReceiverSerialNumber());
            return record;
        }

        public void EraseDatabase()
        {
            Command(ReceiverCommands.EraseDatabase);
            Disconnect();
        }

        public void EraseDatabaseNoReboot()
        {
            Command(ReceiverCommands.EraseDatabaseNoReboot);
        }

        public void ShutDownReceiver()
        {
            Command(ReceiverCommands.ShutdownReceiver);
            Disconnect();
        }

        public void WritePcParameters(string xmlData)
        {
            Command(ReceiverCommands.WritePCParameters, Encoding.UTF8.GetBytes(xmlData ?? string.Empty));
        }

        public bool HasPcParameters()
        {
            lock (StateLock)
            {
                return !string.IsNullOrEmpty(LoadState()["pc_parameters"]);
            }
        }

        public PCParameterRecord ReadPcParameters()
        {
            string stored;
            lock (StateLock)
            {
                stored = LoadState()["pc_parameters"];
            }
            if (string.IsNullOrEmpty(stored))
            {
                throw new PridaNorException("The receiver holds no PC parameters.");
            }
            return new PCParameterRecord { Parameters = new XPCParameterRecord(Element(Convert.FromBase64String(stored))) };
        }

        public BatteryState ReadBatteryState()
        {
            return (BatteryState)Command(ReceiverCommands.ReadBatteryState)[0];
        }

        public ushort ReadHardwareBoardId()
        {
            return BitConverter.ToUInt16(Command(ReceiverCommands.ReadHardwareBoardId), 0);
        }

        public void EnterFirmwareUpgradeMode()
        {
            Command(ReceiverCommands.EnterFirmwareUpgradeMode);
            Disconnect();
        }

        public byte[] ReadFlashPage(uint pageIndex)
        {
            return Command(ReceiverCommands.ReadFlashPage, BitConverter.GetBytes(pageIndex));
        }

        public void WriteFlashPage(uint pageIndex, byte[] data)
        {
            Command(ReceiverCommands.WriteFlashPage, BitConverter.GetBytes(pageIndex), data ?? new byte[0]);
        }

        public void EnterSambaAccessMode()
        {
            Command(ReceiverCommands.EnterSambaAccessMode);
            Disconnect();
        }

        public XFirmwareSettings ReadFirmwareSettings()
        {
            return new XFirmwareSettings(Element(Command(ReceiverCommands.ReadFirmwareSettings)));
        }

        public PowerLevel ReadChargerCurrentSetting()
        {
            return (PowerLevel)Command(ReceiverCommands.ReadChargerCurrentSetting)[0];
        }

        public void WriteChargerCurrentSetting(PowerLevel level)
        {
            Command(ReceiverCommands.WriteChargerCurrentSetting, new[] { (byte)level });
        }

        public XObject ReadLatestSettingsAsXml()
        {
            var settings = new XObject("LatestSettings");
            settings.SetAttribute("SystemTime", ReadSystemTime());
            settings.SetAttribute("DisplayTimeOffset", ReadDisplayTimeOffset());
            settings.SetAttribute("TransmitterId", ReadTransmitterId());
            settings.SetAttribute("Language", ReadLanguage());
            settings.SetAttribute("GlucoseUnits", ReadGlucoseUnits());
            settings.SetAttribute("BlindMode", ReadBlindMode());
            settings.SetAttribute("ClockMode", ReadClockMode());
            return settings;
        }

        public string ReadReceiverSerialNumber()
        {
            lock (StateLock)
            {
                return LoadState()["serial"];
            }
        }

        #endregion

        #region Versions and packets

        /// <summary>
        /// The major version of the receiver command interface this API speaks.
        /// </summary>
        private const int SupportedApiMajorVersion = 3;

        public void VerifyApiVersion()
        {
            if (!IsCompatibleApiVersion())
            {
                throw new PridaNorException("The receiver's API version " + (cachedFirmwareHeader ?? ReadFirmwareHeader()).ApiVersion + " is not supported.");
            }
        }

        public bool IsCompatibleApiVersion()
        {
            Version version;
            return Version.TryParse((cachedFirmwareHeader ?? ReadFirmwareHeader()).ApiVersion, out version) && version.Major == SupportedApiMajorVersion;
        }

        public void VerifyTestApiVersion()
        {
            Version version;
            if (!Version.TryParse((cachedFirmwareHeader ?? ReadFirmwareHeader()).TestApiVersion, out version) || version.Major != SupportedApiMajorVersion)
            {
                throw new PridaNorException("The receiver's test API version is not supported.");
            }
        }

        public void VerifyPayloadLength(int actual, int expected)
        {
            if (actual != expected)
            {
                throw new PridaNorException(string.Format(CultureInfo.InvariantCulture, "The receiver returned {0} bytes where {1} were expected.", actual, expected));
            }
        }

        public void VerifyResponseCommandByte(byte commandByte)
        {
            VerifyResponseCommandByte(commandByte, null);
        }

        public void VerifyResponseCommandByte(byte commandByte, byte[] payload)
        {
            if (commandByte != (byte)ReceiverCommands.Ack)
            {
                throw new PridaNorException("The receiver answered " + (ReceiverCommands)commandByte + ".");
            }
        }

        public void WriteGenericCommandPacket(ReceiverCommands command) { Write(command); }
        public void WriteGenericCommandPacket(ReceiverCommands command, byte payload) { Write(command, new[] { payload }); }
        public void WriteGenericCommandPacket(ReceiverCommands command, short payload) { Write(command, BitConverter.GetBytes(payload)); }
        public void WriteGenericCommandPacket(ReceiverCommands command, ushort payload) { Write(command, BitConverter.GetBytes(payload)); }
        public void WriteGenericCommandPacket(ReceiverCommands command, int payload) { Write(command, BitConverter.GetBytes(payload)); }
        public void WriteGenericCommandPacket(ReceiverCommands command, uint payload) { Write(command, BitConverter.GetBytes(payload)); }
        public void WriteGenericCommandPacket(ReceiverCommands command, long payload) { Write(command, BitConverter.GetBytes(payload)); }
        public void WriteGenericCommandPacket(ReceiverCommands command, ulong payload) { Write(command, BitConverter.GetBytes(payload)); }
        public void WriteGenericCommandPacket(ReceiverCommands command, byte payload1, uint payload2) { Write(command, new[] { payload1 }, BitConverter.GetBytes(payload2)); }
        public void WriteGenericCommandPacket(ReceiverCommands command, byte payload1, uint payload2, byte payload3) { Write(command, new[] { payload1 }, BitConverter.GetBytes(payload2), new[] { payload3 }); }
        public void WriteGenericCommandPacket(ReceiverCommands command, byte[] payload) { Write(command, payload ?? new byte[0]); }

        private void Write(ReceiverCommands command, params byte[][] parameters)
        {
            byte[] packet = new[] { (byte)command }.Concat(Concat(parameters)).ToArray();
            WriteGenericCommandPacket(packet, packet.Length);
        }

        /// <summary>
        /// Sends a packet already built as the command byte followed by its parameters.
        /// </summary>
        public void WriteGenericCommandPacket(byte[] packet, int packetLength)
        {
            if (packet == null || packetLength < 1 || packetLength > packet.Length)
            {
                throw new ArgumentException("The packet must hold at least the command byte.", nameof(packet));
            }
            if (!connected)
            {
                throw new PridaNorException("Not connected to the receiver.");
            }
            BytesWritten?.Invoke(packet, packetLength);
            ReceiverCommands response;
            pendingResponse = Execute((ReceiverCommands)packet[0], packet.Skip(1).Take(packetLength - 1).ToArray(), out response);
            pendingResponseCommand = (byte)response;
        }

        public byte[] ReadGenericCommandPacket(TimeSpan maxWait)
        {
            byte commandId;
            return ReadGenericCommandPacket(maxWait, out commandId);
        }

        public byte[] ReadGenericCommandPacket(TimeSpan maxWait, out byte commandId)
        {
            if (pendingResponse == null)
            {
                throw new PridaNorException("The receiver did not answer: timed out.");
            }
            byte[] payload = pendingResponse;
            commandId = pendingResponseCommand;
            pendingResponse = null;
            BytesRead?.Invoke(payload, payload.Length);
            return payload;
        }

        public void AddBytesWrittenEventHandler(BytesTransferredEventHandler handler) { BytesWritten += handler; }
        public void RemoveBytesWrittenEventHandler(BytesTransferredEventHandler handler) { BytesWritten -= handler; }
        public void AddBytesReadEventHandler(BytesTransferredEventHandler handler) { BytesRead += handler; }
        public void RemoveBytesReadEventHandler(BytesTransferredEventHandler handler) { BytesRead -= handler; }

        #endregion
    }
}
