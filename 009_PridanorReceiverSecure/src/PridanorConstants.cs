using System;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Defines constants used by the library.
    /// </summary>
    public static class PridanorConstants
    {
        internal static readonly Version MinimumCompatibleFirmwareVersion = new Version("2.4.3.4");
        internal const string LibraryPath = "Pridanor.Receiver.Secure.Core.dll";
        internal const ulong Success = 0;
        internal const uint ErrorSuccess = 0;
        internal const string RepeatSoundBuffer = "RepeatSoundBuffer";
        internal const string LoopCycleDuration = "LoopCycleDuration";
        internal static IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// Represents an invalid baud rate.
        /// </summary>
        public const int InvalidBaudRate = 0;
        /// <summary>
        /// Specifies using the default configured baud rate.
        /// </summary>
        public const int UseDefaultBaudRate = 0;
        /// <summary>
        /// Represents the maximum packet length, in bytes.
        /// </summary>
        internal const ushort MaxPacketLength = 1024;
        /// <summary>
        /// Represents the minimum amount of header bytes.
        /// </summary>
        internal const ushort MinHeaderLength = 4;
        /// <summary>
        /// Represents the maximum amount of payload bytes.
        /// </summary>
        internal const ushort MaxPayloadLength = 1020;
        /// <summary>
        /// Represents the session key length, in bytes.
        /// </summary>
        public const int SessionKeySize = 16;
        /// <summary>
        /// Represents the Nonce byte-length.
        /// </summary>
        public const int NonceSize = 12;
        /// <summary>
        /// Represents the Digest byte-length.
        /// </summary>
        public const int DigestSize = 28;
        /// <summary>
        /// The IV prefix for the header.
        /// </summary>
        public static readonly byte[] DatabaseHeaderIVPrefix = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
        /// <summary>
        /// The IV suffix for the header.
        /// </summary>
        public static readonly byte[] DatabaseHeaderIVSuffix = new byte[4];
        /// <summary>
        /// The IV suffix for a record.
        /// </summary>
        public static readonly byte[] DatabaseRecordIVSuffix = new byte[4];
        /// <summary>
        /// The offset of the counter in the IV for the header packet.
        /// </summary>
        public const int DatabaseHeaderCounterOffset = 0;
        /// <summary>
        /// The offset of the header in the IV for record packets.
        /// </summary>
        public const int DatabaseRecordHeaderOffset = 0;
        /// <summary>
        /// The length of the header counter.
        /// </summary>
        public const int DatabaseHeaderCounterSizeInBytes = 4;
        /// <summary>
        /// The length of the record counter.
        /// </summary>
        public const int DatabaseRecordHeaderSizeInBytes = 12;
        /// <summary>
        /// The expected length of the IV fields.
        /// </summary>
        public const int IVLength = 16;
        /// <summary>
        /// Represents the segment length (in bytes) to use when doing writes to flash.
        /// </summary>
        public const int SegmentLength = 4096;
        /// <summary>
        /// Represents the maximum amount of data to send in each UploadDatabase_Request.
        /// </summary>
        public const int MaximumWriteFlashChunkSize = 1016;
        /// <summary>
        /// Represents the maximum amount of data to request in each DownloadDatabase_Request.
        /// </summary>
        public const int MaximumReadFlashChunkSize = 1024;
        /// <summary>
        /// The length of a PairingCode.
        /// </summary>
        public const int PairingCodeLength = 4;
        /// <summary>
        /// The length of a transmitter ID.
        /// </summary>
        public const int TransmitterIdLength = 6;
        /// <summary>
        /// The length of a Bluetooth address.
        /// </summary>
        public const int BleAddressLength = 30;
        /// <summary>
        /// The maximum length of the optional message attached to a device assert.
        /// </summary>
        public const int MaxDeviceAssertOptionalMessageLength = 16;
        /// <summary>
        /// Represents the representation of the 10 seconds. This is a simple way to reuse this object.
        /// </summary>
        public static readonly TimeSpan TenSecondDelay = new TimeSpan(0, 0, 10);
        /// <summary>
        /// Freestyle only, and is the amount of time it will take for Freestyle to erase a database.
        /// Recommended to wait before reconnecting to the Freestyle. No timeout.
        /// </summary>
        public static readonly TimeSpan EraseAllDatabaseRecommendedDelay = new TimeSpan(0, 0, 45);
        /// <summary>
        /// Recommended amount of time to wait for a device to erase a database.
        /// </summary>
        public static readonly TimeSpan EraseDatabaseRecommendedDelay = new TimeSpan(0, 0, 5);
        /// <summary>
        /// Recommended amount of time to wait before reconnecting to the device - for devices that
        /// self-reboot after having the database erased.
        /// </summary>
        public static readonly TimeSpan ReconnectTimeoutAfterEraseDatabaseSelfReboot = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Represents the reasonable but arbitrary amount of time to wait for the device to reboot before timing out.
        /// </summary>
        public static readonly TimeSpan DefaultRebootTimeout = new TimeSpan(0, 1, 0);
        /// <summary>
        /// A reasonable default amount of time to delay after resetting the device, accounting for any operation the device may do after reboot.
        /// </summary>
        public static readonly TimeSpan DefaultRebootDelay = new TimeSpan(0, 0, 15);
        /// <summary>
        /// Represents the Receiver's base date and time.
        /// </summary>
        public static readonly DateTime ReceiverBaseDateTime = new DateTime(2009, 1, 1);
        /// <summary>
        /// Width of the display, in pixels.
        /// </summary>
        public const int DisplayWidth = 240;
    }
}
