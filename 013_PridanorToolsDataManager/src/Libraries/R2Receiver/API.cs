using System;
using System.Linq;
using Pridanor.Common.Data;

namespace Pridanor.R2Receiver
{
    /// <summary>
    /// The R2 receiver's commands over its virtual COM port: the headers, hardware configuration and settings
    /// are read and written as their records, the database as blocks of its address space, the logs whole.
    /// </summary>
    public class API : IDisposable
    {
        private const string BiosHeaderArea = "BiosHeader";
        private const string FirmwareHeaderArea = "FirmwareHeader";
        private const string HardwareConfigurationArea = "HardwareConfiguration";
        private const string SettingsArea = "Settings";
        private const string ClockArea = "RTC";
        private const string DatabaseArea = "Database";
        private const string EventLogArea = "EventLog";
        private const string ErrorLogArea = "ErrorLog";

        private UsbComPort m_port;

        public API(UsbComPort port)
        {
            m_port = port;
        }

        /// <summary>
        /// The port of the last known number if a receiver is on it, else the first port with a receiver, or null.
        /// </summary>
        public static UsbComPort FindPortWithReceiver(int lastKnownPortNumber)
        {
            UsbComPort port = UsbComPort.Open(lastKnownPortNumber);
            int[] portNumbers = UsbComPort.GetPortNumbersWithReceiver();
            if (port == null && portNumbers.Length > 0)
            {
                port = UsbComPort.Open(portNumbers[0]);
            }
            return port;
        }

        public bool IsReceiverAttached
        {
            get { return m_port != null && m_port.IsConnected; }
        }

        public uint CachedBiosRevision { get; private set; }

        public uint CachedFirmwareRevision { get; private set; }

        public HardwareConfiguration CachedHardwareConfiguration { get; private set; }

        /// <summary>
        /// Connects to the receiver's firmware and caches its revision and hardware configuration; false when no
        /// receiver answers on the port.
        /// </summary>
        public bool ConnectToFirmware(bool reconnect)
        {
            if (!DoConnect(reconnect))
            {
                return false;
            }
            CachedFirmwareRevision = ReadFirmwareHeader().m_revision;
            CachedHardwareConfiguration = ReadHardwareConfiguration();
            return true;
        }

        /// <summary>
        /// Connects to the receiver's BIOS and caches its revision and hardware configuration; false when no
        /// receiver answers on the port.
        /// </summary>
        public bool ConnectToBios(bool reconnect)
        {
            if (!DoConnect(reconnect))
            {
                return false;
            }
            CachedBiosRevision = ReadBiosHeader();
            CachedHardwareConfiguration = ReadHardwareConfiguration();
            return true;
        }

        private bool DoConnect(bool reconnect)
        {
            if (m_port == null)
            {
                return false;
            }
            return m_port.IsConnected || (reconnect && m_port.Reconnect());
        }

        public uint ReadBiosHeader()
        {
            return BitConverter.ToUInt32(m_port.Read(BiosHeaderArea), 0);
        }

        public R2FWHeader ReadFirmwareHeader()
        {
            return (R2FWHeader)DataTools.ConvertBytesToObject(m_port.Read(FirmwareHeaderArea), 0, typeof(R2FWHeader));
        }

        public uint ReadDatabaseRevision()
        {
            return ReadFirmwareHeader().m_databaseRevision;
        }

        public HardwareConfiguration ReadHardwareConfiguration()
        {
            return (HardwareConfiguration)DataTools.ConvertBytesToObject(m_port.Read(HardwareConfigurationArea), 0, typeof(HardwareConfiguration));
        }

        public void WriteHWConfig(HardwareConfiguration hardwareConfiguration)
        {
            m_port.Write(HardwareConfigurationArea, DataTools.ConvertObjectToBytes(hardwareConfiguration));
            CachedHardwareConfiguration = hardwareConfiguration;
        }

        public SettingsRecord ReadSettings()
        {
            return new SettingsRecord(m_port.Read(SettingsArea), 0);
        }

        public void WriteSettings1(R2SettingsRecord settingsRecord)
        {
            m_port.Write(SettingsArea, DataTools.ConvertObjectToBytes(settingsRecord));
        }

        public void WriteSettings2(R2Settings2Record settingsRecord)
        {
            m_port.Write(SettingsArea, DataTools.ConvertObjectToBytes(settingsRecord));
        }

        public void WriteDisplayTimeOffset(TimeSpan displayTimeOffset)
        {
            R2Settings2Record settings = ReadSettings().GetInternalRecordAsSettings2Record();
            settings.m_externalOffset = Convert.ToInt64(displayTimeOffset.TotalMilliseconds);
            DoWriteSettings(settings);
        }

        public void WriteBlindedMode(bool isBlinded)
        {
            R2Settings2Record settings = ReadSettings().GetInternalRecordAsSettings2Record();
            settings.m_displayMode = (byte)(isBlinded ? R2DisplayMode.Blinded : R2DisplayMode.Unblinded);
            DoWriteSettings(settings);
        }

        public void WriteTransmitterId(uint transmitterSerialNumber)
        {
            R2Settings2Record settings = ReadSettings().GetInternalRecordAsSettings2Record();
            settings.m_transmitterSerialNumber = transmitterSerialNumber;
            DoWriteSettings(settings);
        }

        /// <summary>
        /// Writes the settings back with their CRC renewed (all settings records share this layout).
        /// </summary>
        private void DoWriteSettings(R2Settings2Record settings)
        {
            byte[] recordAsBytes = DataTools.ConvertObjectToBytes(settings);
            settings.m_footer.m_crc = Crc.CalculateCrc16(recordAsBytes, 0, recordAsBytes.Length - 3);
            WriteSettings2(settings);
        }

        /// <summary>
        /// Seconds since R2ReceiverValues.R2BaseDateTime.
        /// </summary>
        public void WriteRTC(uint seconds)
        {
            m_port.Write(ClockArea, BitConverter.GetBytes(seconds));
        }

        /// <summary>
        /// length bytes of the database from its address; erased flash reads as 0xFF.
        /// </summary>
        public byte[] ReadBlock(uint address, uint length)
        {
            uint databaseSize = R2ReceiverValues.DatabaseBlockSize * R2ReceiverValues.DatabaseBlockCount;
            if (address < R2ReceiverValues.DatabaseStartAddress || address + length > R2ReceiverValues.DatabaseStartAddress + databaseSize)
            {
                throw new ArgumentOutOfRangeException("address", "The block lies outside the receiver's database.");
            }
            byte[] database = m_port.Read(DatabaseArea);
            byte[] block = Enumerable.Repeat((byte)0xFF, (int)length).ToArray();
            long offset = address - R2ReceiverValues.DatabaseStartAddress;
            if (offset < database.Length)
            {
                Array.Copy(database, offset, block, 0, Math.Min(length, database.Length - offset));
            }
            return block;
        }

        public bool EraseDatabase()
        {
            m_port.Erase(DatabaseArea);
            return true;
        }

        public bool IsEventLogEmpty()
        {
            return m_port.Read(EventLogArea).All(value => value == 0xFF);
        }

        public bool IsErrorLogEmpty()
        {
            return m_port.Read(ErrorLogArea).All(value => value == 0xFF);
        }

        public byte[] ReadEventLog()
        {
            return m_port.Read(EventLogArea);
        }

        public byte[] ReadErrorLog()
        {
            return m_port.Read(ErrorLogArea);
        }

        public bool EraseEventLog()
        {
            m_port.Erase(EventLogArea);
            return true;
        }

        public bool EraseErrorLog()
        {
            m_port.Erase(ErrorLogArea);
            return true;
        }

        /// <summary>
        /// The port stays open: it belongs to the caller that found it.
        /// </summary>
        public void Dispose()
        {
            m_port = null;
        }
    }
}
