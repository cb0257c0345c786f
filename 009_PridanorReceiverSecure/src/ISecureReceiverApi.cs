using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using Pridanor.Receiver.Secure.Enumerations;
using Pridanor.Receiver.Secure.Schema;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Everything a host can ask of a connected receiver; dispose to release the serial port.
    /// </summary>
    public interface ISecureReceiverApi : IDisposable
    {
        IAuthenticator Authenticator
        { get; set; }

        int BaudRate
        { get; set; }

        IDataDecrypter DatabaseDecrypter
        { get; set; }

        XmlDocument DatabaseSchemaXml
        { get; }

        string PortName
        { get; }

        TimeSpan Timeout
        { get; set; }

        void Connect();

        void Connect(TimeSpan timeout);

        void Connect(TimeSpan timeout, int baudRate);

        /// <summary>
        /// whileWaiting is invoked repeatedly while the connection attempt waits, so it should
        /// return quickly.
        /// </summary>
        void Connect(TimeSpan timeout, int baudRate, System.Action whileWaiting);

        /// <summary>
        /// Creates an empty record of the specified type.
        /// </summary>
        /// <param name="recordType">Type of record to create.</param>
        /// <returns>A DynamicRecord set at the indicated offset using the indicated schema.</returns>
        IDynamicRecord CreateEmptyRecord(ReceiverRecordType recordType);

        /// <summary>
        /// Creates an empty record of the specified type.
        /// </summary>
        /// <param name="recordName">Name of the record to create.</param>
        /// <returns>A DynamicRecord set at the indicated offset using the indicated schema.</returns>
        IDynamicRecord CreateEmptyRecord(string recordName);

        /// <summary>
        /// The enumeration name must exist in the receiver schema for the value to resolve.
        /// </summary>
        DynamicEnumeration CreateEnumeration(string enumerationName);

        DynamicEnumeration CreateEnumeration(string enumerationName, int value);

        DynamicEnumeration CreateEnumeration(string enumerationName, string value);

        /// <summary>
        /// Interprets data from offset onward using the named record's layout from the schema.
        /// </summary>
        IDynamicRecord CreateRecord(string recordName, byte[] data, int offset);

        string DescribeRecord(ReceiverRecordType recordId);

        string DescribeRecord(string recordName);

        string DescribeEnumeration(string enumName);

        void Disconnect();

        /// <summary>
        /// The color must name a value from the schema's color enumeration.
        /// </summary>
        void DisplayLcdTestPattern(IDynamicEnumeration color);

        /// <summary>
        /// Blocked out area is given by its top left coordinate, width and height in screen units.
        /// </summary>
        void DisplayLcdTestPattern(IDynamicEnumeration color, short coordinateX, short coordinateY, short blockedOutAreaWidth, short blockedOutAreaHeight);

        void DisplayLcdTestPattern<T>(T color) where T : Enum;

        void DisplayLcdTestPattern<T>(T color, short coordinateX, short coordinateY, short blockedOutAreaWidth, short blockedOutAreaHeight) where T : Enum;

        /// <summary>
        /// When waitForFirmwareApplication is true, the wait covers the firmware application
        /// starting, not just the port coming back.
        /// </summary>
        bool DoResetReceiverAndWait(TimeSpan maxWait, Action whileWaitingForReceiverToReboot, bool waitForFirmwareApplication);

        /// <summary>
        /// Downloads the screen buffer.
        /// </summary>
        /// <param name="rows">Number of rows to download.</param>
        /// <param name="width">Width of screen (in bytes).</param>
        Bitmap DownloadScreenBuffer(int rows, int width);

        /// <summary>
        /// maxSwapStartWaitInSeconds bounds how long to wait after the erase for the receiver to
        /// begin its swap process.
        /// </summary>
        void EraseAllDatabase(int maxSwapStartWaitInSeconds = 5);

        /// <summary>
        /// Erases all the records in the flash database.
        /// </summary>
        /// <param name="worker">A BackgroundWorker on which to report progress.</param>
        void EraseAllDatabase(BackgroundWorker worker, int maxSwapStartWaitInSeconds = 5);

        /// <summary>
        /// Erases all the records in the flash database.
        /// </summary>
        void EraseDatabase();

        /// <summary>
        /// Erases all the records in the flash database.
        /// </summary>
        /// <param name="worker">A BackgroundWorker on which to report progress.</param>
        void EraseDatabase(BackgroundWorker worker);

        /// <summary>
        /// Progress is reported on the worker while the erase runs.
        /// </summary>
        void EraseDatabase(BackgroundWorker worker, int maxSwapStartWaitInSeconds);

        /// <summary>
        /// Erases all the records in the flash database.
        /// </summary>
        /// <param name="maxSwapStartWaitInSeconds">Maximum time to wait in seconds after ereasing the database for the receiver to start the swap process.</param>
        void EraseDatabase(int maxSwapStartWaitInSeconds);

        /// <summary>
        /// Use after a firmware update so the erase also waits for the firmware to be verified and
        /// applied.
        /// </summary>
        void EraseDatabaseAfterFirmwareUpdate(BackgroundWorker worker, int maxSwapStartWaitInSeconds = 5);

        /// <summary>
        /// Export the database from the receiver.
        /// </summary>
        Dictionary<ReceiverRecordType, IDynamicRecord[]> ExportDatabase(BackgroundWorker worker);

        /// <summary>
        /// Export the database from the receiver.
        /// </summary>
        Dictionary<ReceiverRecordType, IDynamicRecord[]> ExportDatabase(DateTime timeSince, BackgroundWorker worker);

        /// <summary>
        /// Export the database from the receiver.
        /// </summary>
        Dictionary<ReceiverRecordType, IDynamicRecord[]> ExportDatabase(IDataDecrypter decrypter, BackgroundWorker worker);

        /// <summary>
        /// Export the database from the receiver.
        /// </summary>
        Dictionary<ReceiverRecordType, IDynamicRecord[]> ExportDatabase(IDataDecrypter decrypter, DateTime timeSince, BackgroundWorker worker);

        /// <summary>
        /// Export the database from the receiver in raw form.
        /// </summary>
        byte[] ExportRawDatabase(BackgroundWorker worker);

        /// <summary>
        /// Export the database from the receiver in raw form.
        /// </summary>
        byte[] ExportRawDatabase(DateTime timeSince, BackgroundWorker worker);

        /// <summary>
        /// Returns only records of one type written at or after since, in raw form.
        /// </summary>
        byte[] ExportRawPartition(DateTime since, ReceiverRecordType recordID);

        byte[] ExportRawPartition(DateTime since, ReceiverRecordType recordID, BackgroundWorker worker);

        byte[] ExportRawPartition(ReceiverRecordType recordID);

        /// <summary>
        /// Reads the whole partition for one record type, reporting progress on the worker.
        /// </summary>
        byte[] ExportRawPartition(ReceiverRecordType recordID, BackgroundWorker worker);

        /// <summary>
        /// Both values must come from the schema's alert and alert state enumerations.
        /// </summary>
        void GenerateAlert(IDynamicEnumeration alert, IDynamicEnumeration state);

        void GenerateAlert<T, V>(T alertEnum, V stateEnum)
            where T : Enum
            where V : Enum;

        /// <summary>
        /// Makes the receiver fault deliberately; the connection is dropped afterwards.
        /// </summary>
        void GenerateDeviceAssertAndDisconnect(bool assert, IDynamicEnumeration faultCode, string optionalMessage);

        /// <summary>
        /// Like the disconnecting form, but then waits up to maxWait for the receiver to come back.
        /// </summary>
        void GenerateDeviceAssertAndWaitForReconnect(bool assert, IDynamicEnumeration faultCode, string optionalMessage, TimeSpan maxWait, Action whileWaitingForReceiverToReboot);

        /// <summary>
        /// Raw bytes as the receiver sends them; no record layout is applied.
        /// </summary>
        byte[] GetAlertStatus();

        /// <summary>
        /// Lists every record type this API knows about.
        /// </summary>
        ReceiverRecordType[] GetAllReceiverRecordTypes();

        /// <summary>
        /// Reads the BLE trace records stored in the receiver's flash.
        /// </summary>
        IDynamicRecord[] GetBleTraceRecords();

        /// <summary>
        /// Gets the CGM data trace records from the receiver's flash/database.
        /// </summary>
        IDynamicRecord[] GetCgmTraceRecords();

        /// <summary>
        /// Returns the schema currently held for this connection.
        /// </summary>
        IReceiverSchema GetReceiverSchema();

        /// <summary>
        /// Counts records of one type in the receiver database.
        /// </summary>
        int GetRecordCount(ReceiverRecordType recordType);

        /// <summary>
        /// Gets the record range.
        /// </summary>
        /// <returns>The record range.</returns>
        /// <param name="recordType">Record type.</param>
        IDynamicRecord GetRecordRange(ReceiverRecordType recordType);

        /// <summary>
        /// Field names come from the schema, so they may differ between firmware builds.
        /// </summary>
        string[] GetWellKnownRecordFieldNames(string recordName);

        /// <summary>
        /// Size in bytes of the named record as defined by the schema.
        /// </summary>
        int GetWellKnownRecordSize(string recordName);

        /// <summary>
        /// True when at least one record of the type exists.
        /// </summary>
        bool HasRecords(ReceiverRecordType recordType);

        /// <summary>
        /// Checks the session is still live, not only that the port is open.
        /// </summary>
        bool IsConnected();

        /// <summary>
        /// Waits up to timeout for the receiver to answer.
        /// </summary>
        bool IsConnected(TimeSpan timeout);

        /// <summary>
        /// Screen must name a value from the schema's screen enumeration.
        /// </summary>
        void NavigateToScreen(IDynamicEnumeration screen);

        void NavigateToScreen<T>(T screenEnum)
            where T : Enum;

        /// <summary>
        /// Scenario and languageIndex pick which variant of the screen to draw.
        /// </summary>
        void NavigateToScreenScenario(IDynamicEnumeration screen, byte scenario, byte languageIndex);

        void NavigateToScreenScenario<T>(T screenEnum, byte scenario, byte languageIndex)
            where T : Enum;

        /// <summary>
        /// While enableOverride is true the receiver reports batteryLevel instead of its measured
        /// level.
        /// </summary>
        void OverrideBatteryLevel(bool enableOverride, int batteryLevel);

        /// <summary>
        /// Ping the receiver. If no response then an exception is thrown.
        /// </summary>
        /// <param name="timeout"></param>
        void Ping(TimeSpan timeout);

        /// <summary>
        /// Plays a sound tone stored in the receiver's sound tone flash region.
        /// </summary>
        /// <param name="toneId">Which sound tone in flash to play</param>
        /// <param name="repeat">Whether to repeat the sound tone continously or not</param>
        /// <param name="durationInMillisecons">Time in milliseconds to play the tone before stopping (if 0, will play until StopSoundTone is called). SoundBuffers only last for 60 seconds but you can repeat them.</param>
        void PlaySoundBuffer(IDynamicEnumeration toneId, IDynamicEnumeration volumeLevel, bool repeat, int durationInMillisecons);

        /// <summary>
        /// Plays a sound tone stored in the receiver's sound tone flash region.
        /// </summary>
        /// <param name="toneId">Which sound tone in flash to play</param>
        /// <param name="repeat">Whether to repeat the sound tone continously or not</param>
        /// <param name="duration">Time to play the tone before stopping (if 0, will play until StopSoundTone is called). SoundBuffers only last for 60 seconds but you can repeat them.</param>
        void PlaySoundBuffer(IDynamicEnumeration toneId, IDynamicEnumeration volumeLevel, bool repeat, TimeSpan duration);

        /// <summary>
        /// Plays a sound tone stored in the receiver's sound tone flash region.
        /// </summary>
        /// <param name="toneId">Which sound tone in flash to play</param>
        /// <param name="repeat">Whether to repeat the sound tone continously or not</param>
        /// <param name="durationInMillisecons">Time in milliseconds to play the tone before stopping (if 0, will play until StopSoundTone is called). SoundBuffers only last for 60 seconds but you can repeat them.</param>
        void PlaySoundBuffer<T, V>(T toneId, V volumeLevel, bool repeat, int durationInMillisecons)
            where T : Enum
            where V : Enum;

        /// <summary>
        /// Plays a sound tone stored in the receiver's sound tone flash region.
        /// </summary>
        /// <param name="toneId">Which sound tone in flash to play</param>
        /// <param name="repeat">Whether to repeat the sound tone continously or not</param>
        /// <param name="duration">Time to play the tone before stopping (if 0, will play until StopSoundTone is called). SoundBuffers only last for 60 seconds but you can repeat them.</param>
        void PlaySoundBuffer<T, V>(T toneId, V volumeLevel, bool repeat, TimeSpan duration)
            where T : Enum
            where V : Enum;

        /// <summary>
        /// Simulates a button event; button and state come from the schema enumerations.
        /// </summary>
        void PushButton(IDynamicEnumeration button, IDynamicEnumeration state);

        void PushButton<T, V>(T button, V state)
            where T : Enum
            where V : Enum;

        /// <summary>
        /// Reads every record of the type in one call; may be slow on large partitions.
        /// </summary>
        ICollection<IDynamicRecord> ReadAllRecords(ReceiverRecordType receiverRecordType);

        /// <summary>
        /// Reads the receiver's own BLE address as text.
        /// </summary>
        string ReadBleAddress();

        /// <summary>
        /// Read the top level blinded mode setting
        /// </summary>
        bool ReadBlindedMode();

        /// <summary>
        /// The source selects whether state is read from the pins or from the button driver.
        /// </summary>
        IDynamicRecord ReadButtonState(IDynamicEnumeration source);

        IDynamicRecord ReadButtonState<T>(T source)
            where T : Enum;

        /// <summary>
        /// Reads the database header.
        /// </summary>
        IDynamicRecord ReadDatabaseHeader();

        /// <summary>
        /// Read the database schema from the receiver.
        /// </summary>
        IReceiverSchema ReadDatabaseSchema();

        /// <summary>
        /// Returns the schema as XML exactly as read from the receiver.
        /// </summary>
        XmlDocument ReadDatabaseSchemaXml();

        /// <summary>
        /// Works without authentication and in the bootloader.
        /// </summary>
        IDynamicRecord ReadFirmwareHeader();

        /// <summary>
        /// Works in the bootloader.
        /// </summary>
        FirmwareStatus ReadFirmwareStatus();

        /// <summary>
        /// Reads a packet from a generic command, reporting the response identifier through
        /// responseId.
        /// </summary>
        byte[] ReadGenericCommandPacket(SecurityLevel securityLevel, TimeSpan maxWait, out short responseId);

        /// <summary>
        /// Reads a packet at the default security level.
        /// </summary>
        byte[] ReadGenericCommandPacket(TimeSpan maxWait, out short responseId);

        /// <summary>
        /// Reads the unit the receiver displays glucose values in.
        /// </summary>
        IDynamicEnumeration ReadGlucoseUnit();

        /// <summary>
        /// Reads the last receiver record of the specified type.
        /// </summary>
        /// <param name="recordType">Type of record to read.</param>
        /// <returns>A DynamicRecord set at the indicated offset using the indicated schema.</returns>
        /// <remarks>
        /// This function may return a null DynamicRecord if the specified RecordType is not found.
        /// </remarks>
        IDynamicRecord ReadLastRecord(ReceiverRecordType recordType);

        /// <summary>
        /// Reads the pairing code stored in the receiver.
        /// </summary>
        string ReadPairingCode();

        /// <summary>
        /// Reads the receiver's clocks as a record.
        /// </summary>
        IDynamicRecord ReadReceiverTimes();

        /// <summary>
        /// Reads the specified by index of the specified receiver record type.
        /// </summary>
        /// <param name="receiverRecordType">Type of record to read.</param>
        /// <param name="index">Index of Receiver Record.</param>
        /// <returns>A DynamicRecord set at the indicated offset using the indicated schema.</returns>
        /// <remarks>
        /// This function may return a null DynamicRecord if the specified RecordType is not found.
        /// </remarks>
        IDynamicRecord ReadRecord(ReceiverRecordType receiverRecordType, int index);

        /// <summary>
        /// Reads which screen the receiver is showing, as a record.
        /// </summary>
        IDynamicRecord ReadScreenState();

        /// <summary>
        /// A raw status number from the receiver's swap process.
        /// </summary>
        int ReadSwapStatus();

        /// <summary>
        /// Reads the transmitter identifier stored in the receiver.
        /// </summary>
        string ReadTransmitterId();

        /// <summary>
        /// Does not wait for the receiver to return.
        /// </summary>
        void ResetReceiver();

        /// <summary>
        /// Returns whether the receiver came back within maxWait.
        /// </summary>
        bool ResetReceiverAndWait(TimeSpan maxWait);

        bool ResetReceiverAndWait(TimeSpan maxWait, Action whileWaitingForReceiverToReboot);

        bool ResetReceiverAndWait(TimeSpan maxWait, Action whileWaitingForReceiverToReboot, bool waitForFirmwareApplication);

        /// <summary>
        /// Parameters are serialized in order into the command payload; progress goes to the
        /// worker.
        /// </summary>
        byte[] SendCommand(ReceiverCommand command, BackgroundWorker worker, TimeSpan maxWait, params object[] parameters);

        byte[] SendCommand(ReceiverCommand command, TimeSpan maxWait, params object[] parameters);

        /// <summary>
        /// Sends without reading any reply, so failures on the receiver side go unseen.
        /// </summary>
        void SendCommandNoResponse(ReceiverCommand command, params object[] parameters);

        /// <summary>
        /// Switches the receiver's BLE radio off.
        /// </summary>
        void SetBleOff();

        /// <summary>
        /// Attempt to put the receiver into the low-power sleep state... This does not wait for, or verify confirmation.
        /// </summary>
        void SetBleSleepState(bool sleepStateOn);

        /// <summary>
        /// Level must come from the schema's brightness enumeration.
        /// </summary>
        void SetLcdTestBrightness(IDynamicEnumeration level);

        void SetLcdTestBrightness<T>(T levelEnum)
            where T : Enum;

        /// <summary>
        /// Thread and level both come from schema enumerations.
        /// </summary>
        void SetLogLevel(DynamicEnumeration threadID, DynamicEnumeration logLevel);

        void SetLogLevel<T, V>(T threadID, V logLevel)
            where T : Enum
            where V : Enum;

        /// <summary>
        /// Mode must come from the schema's power mode enumeration.
        /// </summary>
        void SetPowerMode(IDynamicEnumeration mode);

        void SetPowerMode<T>(T modeEnum)
            where T : Enum;

        /// <summary>
        /// Sets how long before an unacknowledged alert sounds again.
        /// </summary>
        void SetReAlertTime(TimeSpan alertTime);

        void SetSleepModeState(bool state);

        /// <summary>
        /// The receiver goes into storage mode and the link is dropped.
        /// </summary>
        void SetStorageModeAndDisconnect();

        /// <summary>
        /// Chooses how long reads wait before timing out.
        /// </summary>
        void SetTimeoutLevel(TimeoutLevel timeoutLevel);

        /// <summary>
        /// Ends the active sensor session on the receiver.
        /// </summary>
        void StopCgmSession();

        void StopSoundTone();

        /// <summary>
        /// Plays a stored sound pattern at the given volume level.
        /// </summary>
        void TestSoundPattern(DynamicEnumeration soundPatternId, DynamicEnumeration level);

        void TestSoundPattern<T, V>(T alarmSoundId, V volumeLevel)
            where T : Enum
            where V : Enum;

        /// <summary>
        /// Runs a vibrator test of the given type.
        /// </summary>
        void TestVibrator(IDynamicEnumeration testType);

        void TestVibrator<T>(T testType)
            where T : Enum;

        /// <summary>
        /// While enabled, the receiver's USB enumeration behaviour is overridden.
        /// </summary>
        void UsbEnumerationOverrideEnable(bool enableOverride);

        /// <summary>
        /// Checks the receiver's API version against this host's.
        /// </summary>
        void VerifyDeviceApiVersion();

        /// <summary>
        /// Asks the receiver to verify the firmware image named by imageId.
        /// </summary>
        void VerifyReceiverFirmwareUpdate(IDynamicEnumeration imageId);

        void VerifyReceiverFirmwareUpdate<T>(T imageIdEnum)
            where T : Enum;

        /// <summary>
        /// Works without authentication and in the bootloader.
        /// </summary>
        void VerifyReceiverPki();

        /// <summary>
        /// Checks that value is the schema length of the named record.
        /// </summary>
        void VerifyRecordByteLength(byte[] value, string wellKnownRecordName);

        /// <summary>
        /// Waits up to maxWait for a receiver to appear on portName, calling whileWaiting in the
        /// meantime.
        /// </summary>
        bool WaitForReceiverOnPort(string portName, TimeSpan maxWait, Action whileWaiting);

        /// <summary>
        /// Writes the the top level blinded mode setting
        /// </summary>
        void WriteBlindedMode(bool mode);

        /// <summary>
        /// State must come from the schema's charger state enumeration.
        /// </summary>
        void WriteChargerState(IDynamicEnumeration state);

        void WriteChargerState<T>(T stateEnum)
            where T : Enum;

        /// <summary>
        /// Writes the record to the receiver database.
        /// </summary>
        void WriteDatabaseRecord(IDynamicRecord record);

        /// <summary>
        /// Sets the time shown on the receiver's display.
        /// </summary>
        void WriteDisplayTime(DateTime time);

        /// <summary>
        /// Payload objects are serialized in order after the command code.
        /// </summary>
        void WriteGenericCommandPacket(ReceiverCommand command, params object[] payload);

        /// <summary>
        /// Set the pairing information in the secure receiver.
        /// </summary>
        /// <param name="pairingCode">The pairing code.</param>
        void WritePairingCode(string pairingCode);

        /// <summary>
        /// Sets the receiver's system clock.
        /// </summary>
        void WriteSystemTime(DateTime systemTime);

        /// <summary>
        /// Writes data at offset in the given flash area.
        /// </summary>
        void WriteToFlashDirectly(IDynamicEnumeration area, byte[] data, int offset);

        /// <summary>
        /// Set the G5 Transmitter ID into the receiver.
        /// </summary>
        /// <param name="transmitterId">The transmitter ID.</param>
        void WriteTransmitterId(string transmitterId);
    }
}
