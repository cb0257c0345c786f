/*
 * Contract for one receiver connection: locating and attaching a port, connecting, and then typed
 * reads and writes of settings, clocks, flash and database pages. Beneath the typed calls sit
 * generic packet helpers, which send any ReceiverCommands code with a payload and read back the
 * reply within a timeout. Further helpers check the reply's length and command byte. Listeners for
 * raw bytes written and read are added and removed as BytesTransferredEventHandler delegates. The
 * interface extends IDisposable, so callers release an instance with Dispose when done.
 */
using System;
using System.Collections.Generic;
using Pridanor.Common;

namespace Pridanor.Receiver.Common
{
    public interface IReceiverApi : IDisposable
    {
        string PortName { get; }
        string PortDeviceName { get; }
        int PortNumber { get; }

        // Methods
        void Ping();
        XFirmwareHeader ReadFirmwareHeader();
        XPartitionInfo ReadDatabasePartitionInfo();
        /// <summary>
        /// Returns the first and last page numbers for one record type, which bound the pageNumber
        /// arguments of the page and header reads that follow.
        /// </summary>
        DatabasePageRange ReadDatabasePageRange(ReceiverRecordType recordType);
        DatabasePage ReadDatabasePage(ReceiverRecordType recordType, uint pageNumber);
        /// <summary>
        /// numberOfPages is a byte, so one call covers at most 255 pages and a longer range takes
        /// several calls.
        /// </summary>
        List<DatabasePage> ReadDatabasePages(ReceiverRecordType recordType, uint pageNumber, byte numberOfPages);
        DatabasePageHeader ReadDatabasePageHeader(ReceiverRecordType recordType, uint pageNumber);
        string ReadTransmitterId();
        void WriteTransmitterId(string transmitterCode);
        LanguageType ReadLanguage();
        void WriteLanguage(LanguageType languageType);
        DateTime ReadDisplayTime();
        TimeSpan ReadDisplayTimeOffset();
        void WriteDisplayTimeOffset(TimeSpan timeOffset);
        DateTime ReadRTC();
        void ResetReceiver();
        uint ReadBatteryLevel();
        DateTime ReadSystemTime();
        TimeSpan ReadSystemTimeOffset();
        void WriteSystemTime(DateTime systemTime);
        GlucoseUnitType ReadGlucoseUnits();
        void WriteGlucoseUnits(GlucoseUnitType glucoseUnits);
        BlindedModeType ReadBlindMode();
        void WriteBlindMode(BlindedModeType blindMode);
        /// <summary>
        /// Each AreMethodsAvailable query is declared just before the read and write pair it names.
        /// </summary>
        bool AreMethodsAvailableForSetupWizardFlag();
        bool ReadEnableSetUpWizardFlag();
        void WriteEnableSetUpWizardFlag(bool isEnabled);
        bool AreMethodsAvailableForSetupWizardState();
        SetUpWizardState ReadSetUpWizardState();
        void WriteSetUpWizardState(SetUpWizardState setupWizardState);
        ClockModeType ReadClockMode();
        void WriteClockMode(ClockModeType clockMode);
        /// <summary>
        /// Returns a plain byte; DeviceModeType defines 0 as Normal and 1 as Manufactuiring.
        /// </summary>
        byte ReadDeviceMode();
        bool IsManufacturingMode();
        bool IsGen5Receiver();
        bool IsGen7Receiver();
        bool HasManufacturingParameters();
        ManufacturingParameterRecord ReadManufacturingParameters();
        void EraseDatabase();
        void ShutDownReceiver();
        void WritePcParameters(string xmlData);
        bool HasPcParameters();
        PCParameterRecord ReadPcParameters();
        BatteryState ReadBatteryState();
        UInt16 ReadHardwareBoardId();
        void EnterFirmwareUpgradeMode();
        byte[] ReadFlashPage(uint pageIndex);
        void WriteFlashPage(uint pageIndex, byte[] data);
        void EnterSambaAccessMode();
        XFirmwareSettings ReadFirmwareSettings();
        PowerLevel ReadChargerCurrentSetting();
        void WriteChargerCurrentSetting(PowerLevel level);
        XObject ReadLatestSettingsAsXml();
        string ReadReceiverSerialNumber();

        // Properties
        XFirmwareHeader CachedFirmwareHeader { get; }
        bool IsReceiverAttached { get; }


        /// <summary>
        /// Each Add pairs with a Remove taking a BytesTransferredEventHandler; write and read
        /// listeners are registered separately.
        /// </summary>
        void AddBytesWrittenEventHandler(BytesTransferredEventHandler handler);
        void RemoveBytesWrittenEventHandler(BytesTransferredEventHandler handler);
        void AddBytesReadEventHandler(BytesTransferredEventHandler handler);
        void RemoveBytesReadEventHandler(BytesTransferredEventHandler handler);

        bool AttachReceiver();
        bool AttachReceiver(UsbComPort usbPort);

        /// <summary>
        /// Disconnect from loaded receiver.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Connect to loaded receiver.
        /// </summary>
        void Connect();

        /// <summary>
        /// Connect to loaded receiver.
        /// </summary>
        /// <param name="isReceiverAttached"></param>
        /// <returns>true if 'Connect' succeeded.</returns>
        bool Connect(out bool isReceiverAttached);

        // API version methods

        void VerifyApiVersion();
        /// <summary>
        /// Returns a bool, whereas VerifyApiVersion and VerifyTestApiVersion return void.
        /// </summary>
        bool IsCompatibleApiVersion();
        void VerifyTestApiVersion();

        // Packet helper methods.

        void VerifyPayloadLength(int actual, int expected);
        void VerifyResponseCommandByte(byte commandByte);
        void VerifyResponseCommandByte(byte commandByte, byte[] payload);

        /// <summary>
        /// The overloads differ only in payload: none, one integer of 1, 2, 4 or 8 bytes, a byte
        /// and uint, a byte, uint and byte, or a byte array. The last overload takes a ready-made
        /// packet and its length.
        /// </summary>
        void WriteGenericCommandPacket(ReceiverCommands command);
        void WriteGenericCommandPacket(ReceiverCommands command, byte payload);
        void WriteGenericCommandPacket(ReceiverCommands command, short payload);
        void WriteGenericCommandPacket(ReceiverCommands command, ushort payload);
        void WriteGenericCommandPacket(ReceiverCommands command, int payload);
        void WriteGenericCommandPacket(ReceiverCommands command, uint payload);
        void WriteGenericCommandPacket(ReceiverCommands command, long payload);
        void WriteGenericCommandPacket(ReceiverCommands command, ulong payload);
        void WriteGenericCommandPacket(ReceiverCommands command, byte payload1, uint payload2);
        void WriteGenericCommandPacket(ReceiverCommands command, byte payload1, uint payload2, byte payload3);
        void WriteGenericCommandPacket(ReceiverCommands command, byte[] payload);
        void WriteGenericCommandPacket(byte[] packet, int packetLength);

        /// <summary>
        /// maxWait bounds the wait for a reply; the out overload also returns the reply's command
        /// byte, the kind of value VerifyResponseCommandByte takes.
        /// </summary>
        byte[] ReadGenericCommandPacket(TimeSpan maxWait);
        byte[] ReadGenericCommandPacket(TimeSpan maxWait, out byte commandId);

        /// <summary>
        /// Matches by name the command code 0x41, which is separate from EraseDatabase at 0x2D.
        /// </summary>
        void EraseDatabaseNoReboot();
    }
}
