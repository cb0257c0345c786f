/*
 * Wraps the receiver's command set for record validation, generic packet reads, firmware header
 * lookup, sounds, device asserts and LCD tests. Most public methods turn caller-supplied .NET
 * enums into named dynamic enumerations, check each enumeration's name, then send one command
 * through SendCommand or WriteCommandRecord using the shared Timeout. Reads through
 * ReadGenericCommandPacket pick a plain or secure native call by security level. When the receiver
 * demands reauthentication, the read re-runs authentication and then still fails, so the caller
 * must connect again. The firmware header is cached after its first read.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Pridanor.Receiver.Secure.PInvoke;

namespace Pridanor.Receiver.Secure
{
    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        /// <summary>
        /// Checks a serialized record against the size the schema gives for its well-known name.
        /// For ReceiverLogInformation, TransmitterManifestAndEncryptionData and
        /// TransmitterPrivateData the size is added a second time, so the array must be twice the
        /// schema size. For example, a schema size of 64 means the array must be 128 bytes long.
        /// Any other mismatch throws PridanorException.
        /// </summary>
        public void VerifyRecordByteLength(byte[] value, string wellKnownRecordName)
        {
            if (value == null) throw new ArgumentNullException(nameof(value), $"Can't create a {nameof(IDynamicRecord)} from a null array");

            if (string.IsNullOrEmpty(wellKnownRecordName)) throw new ArgumentException($"{nameof(wellKnownRecordName)} cannot be null or empty", nameof(wellKnownRecordName));
            // Only names that MetadataTools recognises get this far, so GetWellKnownRecordSize is
            // never asked about an unknown name.
            if (!MetadataTools.IsWellKnownRecordName(wellKnownRecordName)) throw new ArgumentException("'" + wellKnownRecordName + "' is not a well-known record name", nameof(wellKnownRecordName));

            var expectedLength = GetWellKnownRecordSize(wellKnownRecordName);

            if (wellKnownRecordName == WellKnownRecordNames.ReceiverLogInformation) expectedLength += GetWellKnownRecordSize(wellKnownRecordName);
            else if (wellKnownRecordName == WellKnownRecordNames.TransmitterManifestAndEncryptionData) expectedLength += GetWellKnownRecordSize(wellKnownRecordName);
            else if (wellKnownRecordName == WellKnownRecordNames.TransmitterPrivateData) expectedLength += GetWellKnownRecordSize(wellKnownRecordName);

            if (value.Length != expectedLength) throw new PridanorException(string.Format(CultureInfo.CurrentCulture, "Length of {0} [{1}] != expected value [{2}]", wellKnownRecordName, value.Length, expectedLength));
        }

        /// <summary>
        /// Parses a record from data starting at offset, using the schema entry found under the
        /// lower-cased record name. The offset must point inside the array. That check does not
        /// guarantee that enough bytes follow it for the whole record.
        /// </summary>
        public IDynamicRecord CreateRecord(string recordName, byte[] data, int offset)
        {
            if (string.IsNullOrEmpty(recordName)) throw new ArgumentException("record name cannot be null or empty", nameof(recordName));
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (offset < 0) throw new IndexOutOfRangeException("Offset cannot be < 0");
            if (offset >= data.Length) throw new IndexOutOfRangeException($"{nameof(data)}.Length must be > {nameof(offset)}");

            // Schema keys are looked up in lower case, so "SoundBuffer" and "soundbuffer" resolve
            // to the same definition.
            var cleanRecordName = recordName.ToLower();
            return DynamicRecord.Create(ReceiverSchema[cleanRecordName], data, offset);
        }

        private static PacketTools CreatePacket()
        {
            return new PacketTools(1020);
        }

        /// <summary>
        /// Reads a generic command packet at the Authenticated level. If the receiver reports
        /// ReauthenticateRequired, it authenticates again with the default Timeout and throws
        /// ConnectionReauthenticated. The read itself is never retried.
        /// </summary>
        public byte[] ReadGenericCommandPacket(TimeSpan maxWait, out short responseId)
        {
            try
            {
                return DoReadGenericCommandPacket(SecurityLevel.Authenticated, maxWait, out responseId);
            }
            catch (ReceiverCommunicationException rce) when (rce.Code == ReceiverErrorCode.ReauthenticateRequired)
            {
                DoAuthentication(Timeout);
                throw new ReceiverCommunicationException(ReceiverErrorCode.ConnectionReauthenticated, "Must call Connect() again");
            }
        }

        public byte[] ReadGenericCommandPacket(SecurityLevel securityLevel, TimeSpan maxWait, out short responseId)
        {
            try
            {
                return DoReadGenericCommandPacket(securityLevel, maxWait, out responseId);
            }
            catch (ReceiverCommunicationException rce) when (rce.Code == ReceiverErrorCode.ReauthenticateRequired)
            {
                DoAuthentication(Timeout);
                throw new ReceiverCommunicationException(ReceiverErrorCode.ConnectionReauthenticated, "Must call Connect() again");
            }
        }

        /// <summary>
        /// Uses the unsecured native read only for NotAuthenticated and the secure variant for
        /// every other level. The cast of maxWait to uint drops fractional seconds, so 1.9 s
        /// becomes 1.
        /// </summary>
        private byte[] DoReadGenericCommandPacket(SecurityLevel securityLevel, TimeSpan maxWait, out short responseId)
        {
            ushort tmp;
            byte[] data;

            if (securityLevel == SecurityLevel.NotAuthenticated)
                data = NativeMethods.ReadGenericCommandPacket(_port.Handle, ReportProgressCallback, (uint) maxWait.TotalSeconds, out tmp);
            else
                data = NativeMethods.ReadGenericCommandPacket_Secure(_port.Handle, ReportProgressCallback, (uint)maxWait.TotalSeconds, out tmp);

            // Reinterprets the native unsigned id as signed without a range check, so 65535
            // arrives as -1.
            responseId = (short) tmp;

            return data;
        }

        /// <summary>
        /// Only the first call sends ReadFirmwareHeader. Later calls return CachedFirmwareHeader
        /// until HaveCachedFirmwareHeader turns false.
        /// </summary>
        public IDynamicRecord ReadFirmwareHeader()
        {
            if (HaveCachedFirmwareHeader)
                return CachedFirmwareHeader;

            var metadata = SendCommand(ReceiverCommand.ReadFirmwareHeader, Timeout);
            CachedFirmwareHeader = ReadOnlyDynamicRecord.CreateFromXmlNodeAttributes("receiver-firmware-header", metadata);

            return CachedFirmwareHeader;
        }

        /// <summary>
        /// Generic overloads convert the enum through Convert.ToInt32 and look the value up in the
        /// named dynamic enumeration, then forward to the IDynamicEnumeration overload.
        /// </summary>
        public void PlaySoundBuffer<T, V>(T toneId, V volumeLevel, bool repeat, TimeSpan duration) where T : Enum where V : Enum
        {
            var tone = CreateEnumeration(EnumNames.ToneId, Convert.ToInt32(toneId));
            var volume = CreateEnumeration(EnumNames.VolumeLevel, Convert.ToInt32(volumeLevel));

            PlaySoundBuffer(tone, volume, repeat, duration);
        }

        public void PlaySoundBuffer<T, V>(T toneId, V volumeLevel, bool repeat, int durationInMillisecons) where T : Enum where V : Enum
        {
            var tone = CreateEnumeration(EnumNames.ToneId, Convert.ToInt32(toneId));
            var volume = CreateEnumeration(EnumNames.VolumeLevel, Convert.ToInt32(volumeLevel));

            // Builds the duration from milliseconds only, so 1500 becomes 1.5 s.
            PlaySoundBuffer(tone, volume, repeat, new TimeSpan(0, 0, 0, 0, durationInMillisecons));
        }

        public void PlaySoundBuffer(IDynamicEnumeration toneId, IDynamicEnumeration volumeLevel, bool repeat, int durationInMillisecons)
        {
            PlaySoundBuffer(toneId, volumeLevel, repeat, new TimeSpan(0, 0, 0, 0, durationInMillisecons));
        }
        
        /// <summary>
        /// Fills an empty SoundBuffer record with tone, volume, repeat flag and loop duration, then
        /// sends it. WriteCommandRecord checks its byte length first.
        /// </summary>
        public void PlaySoundBuffer(IDynamicEnumeration toneId, IDynamicEnumeration volumeLevel, bool repeat, TimeSpan duration)
        {
            VerifyCorrectEnumerationName(toneId, EnumNames.ToneId);
            VerifyCorrectEnumerationName(volumeLevel, EnumNames.VolumeLevel);

            var soundBufferRecord = CreateEmptyRecord(WellKnownRecordNames.SoundBuffer);

            soundBufferRecord[EnumNames.ToneId] = toneId;
            soundBufferRecord[EnumNames.VolumeLevel] = volumeLevel;
            soundBufferRecord[PridanorConstants.RepeatSoundBuffer] = repeat;
            // Truncates to whole milliseconds. The cast to uint does not check for negative or
            // very long durations.
            soundBufferRecord[PridanorConstants.LoopCycleDuration] = (uint) duration.TotalMilliseconds;

            WriteCommandRecord(ReceiverCommand.PlaySoundBuffer, soundBufferRecord);
        }

        /// <summary>
        /// Sends the assert command and disconnects, then sleeps in one-second steps for
        /// DefaultRebootDelay before reconnecting at the current BaudRate. The optional callback
        /// runs once per step, and the no-op substitute is handed to Connect so that Connect never
        /// gets null.
        /// </summary>
        public void GenerateDeviceAssertAndWaitForReconnect(bool assert, IDynamicEnumeration faultCode, string optionalMessage, TimeSpan maxWait, Action whileWaitingForReceiverToReboot)
        {
            VerifyCorrectEnumerationName(faultCode, EnumNames.FaultCode);

            var waitForReboot = whileWaitingForReceiverToReboot ?? (() => { });

            GenerateDeviceAssertAndDisconnect(assert, faultCode, optionalMessage);

            // Marks when the wait starts. The loop ends once DefaultRebootDelay has passed since
            // this moment, not since the device rebooted.
            var until = DateTime.Now;
            var sleepStep = new TimeSpan(0, 0, 1);

            while (DateTime.Now < until + PridanorConstants.DefaultRebootDelay)
            {
                if (whileWaitingForReceiverToReboot != null) waitForReboot();
                Thread.Sleep(sleepStep);
            }

            Connect(maxWait, BaudRate, waitForReboot);
        }
       
        /// <summary>
        /// Sends the assert flag, fault code byte and a fixed message buffer, then disconnects. The
        /// receiver is expected to reboot, so the connection cannot be used afterwards.
        /// </summary>
        public void GenerateDeviceAssertAndDisconnect(bool assert, IDynamicEnumeration faultCode, string optionalMessage)
        {
            VerifyCorrectEnumerationName(faultCode, EnumNames.FaultCode);

            var messageBuffer = ReceiverApiHelpers.CreateByteArray(16, 32);

            if (!string.IsNullOrEmpty(optionalMessage))
            {
                var messageBytes = Encoding.ASCII.GetBytes(optionalMessage);
                // Encodes the message as ASCII, where non-ASCII characters become '?'. Bytes
                // beyond the buffer's length are dropped, and a shorter message leaves the rest of
                // the buffer at its initial fill.
                Array.Copy(messageBytes, messageBuffer, Math.Min(messageBuffer.Length, messageBytes.Length));
            }

            SendCommand(
                ReceiverCommand.GenerateDeviceAssert,
                Timeout,
                ReceiverApiHelpers.BoolToByte(assert),
                faultCode.ToByte(),
                messageBuffer
                );

            Disconnect();
        }

        public void StopSoundTone()
        {
            SendCommand(ReceiverCommand.StopSoundTone, Timeout);
        }

        public void TestSoundPattern<T, V>(T alarmSoundId, V volumeLevel) where T : Enum where V : Enum
        {
            var as1 = CreateEnumeration(EnumNames.AlarmSoundId, Convert.ToInt32(alarmSoundId));
            var vl1 = CreateEnumeration(EnumNames.VolumeLevel, Convert.ToInt32(volumeLevel));

            TestSoundPattern(as1, vl1);
        }

        /// <summary>
        /// Sends each enumeration's byte value directly. Unlike the other dynamic overloads, it
        /// does not check enumeration names.
        /// </summary>
        public void TestSoundPattern(DynamicEnumeration soundPatternId, DynamicEnumeration level)
        {
            SendCommand(ReceiverCommand.TestSoundPattern, Timeout, soundPatternId.ToByte(), level.ToByte());
        }

        public void DisplayLcdTestPattern<T>(T color) where T : Enum
        {
            var colorEnum = CreateEnumeration(EnumNames.LcdDisplayColor, Convert.ToInt32(color));

            DisplayLcdTestPattern(colorEnum);
        }

        public void DisplayLcdTestPattern<T>(T color, short coordinateX, short coordinateY, short blockedOutAreaWidth, short blockedOutAreaHeight) where T : Enum
        {
            var colorEnum = CreateEnumeration(EnumNames.LcdDisplayColor, Convert.ToInt32(color));

            DisplayLcdTestPattern(colorEnum, coordinateX, coordinateY, blockedOutAreaWidth, blockedOutAreaHeight);
        }

        /// <summary>
        /// Tests the whole screen: isSolidBlock is false and the block coordinates and size are all
        /// zero.
        /// </summary>
        public void DisplayLcdTestPattern(IDynamicEnumeration color)
        {
            VerifyCorrectEnumerationName(color, EnumNames.LcdDisplayColor);

            DoDisplayLcdTestPattern(color, isSolidBlock: false, coordinateX: 0, coordinateY: 0, blockedOutAreaWidth: 0, blockedOutAreaHeight: 0);
        }

        /// <summary>
        /// Compares names without regard to case and throws ArgumentException when the enumeration
        /// belongs to another list.
        /// </summary>
        public static void VerifyCorrectEnumerationName(IDynamicEnumeration enumeration, string expectedName)
        {
            if (!ReceiverApiHelpers.EqualStringsIgnoreCase(enumeration.Name, expectedName))
                throw new ArgumentException("Must pass '" + expectedName + "' as the " + nameof(enumeration));
        }

        /// <summary>
        /// Tests with a solid block at the given position and size. Each short is reinterpreted bit
        /// for bit as ushort, so -1 is sent as 65535 rather than rejected.
        /// </summary>
        public void DisplayLcdTestPattern(IDynamicEnumeration color, short coordinateX, short coordinateY, short blockedOutAreaWidth, short blockedOutAreaHeight)
        {
            VerifyCorrectEnumerationName(color, EnumNames.LcdDisplayColor);

            DoDisplayLcdTestPattern(color, isSolidBlock: true, coordinateX: unchecked((ushort)coordinateX), coordinateY: unchecked((ushort)coordinateY), blockedOutAreaWidth: unchecked((ushort)blockedOutAreaWidth), blockedOutAreaHeight: unchecked((ushort)blockedOutAreaHeight));
        }

        public void SetLcdTestBrightness<T>(T levelEnum) where T : Enum
        {
            var level = CreateEnumeration(EnumNames.BrightnessLevel, Convert.ToInt32(levelEnum));

            SetLcdTestBrightness(level);
        }

        /// <summary>
        /// Sends the brightness enumeration as a single byte after checking it belongs to
        /// BrightnessLevel.
        /// </summary>
        public void SetLcdTestBrightness(IDynamicEnumeration level)
        {
            VerifyCorrectEnumerationName(level, EnumNames.BrightnessLevel);

            SendCommand(ReceiverCommand.SetLcdTestBrightness, Timeout, level.ToByte());
        }
    }
}
