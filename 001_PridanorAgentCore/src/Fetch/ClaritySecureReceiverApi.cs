/*
 * Adapts the secure receiver API for Clarity receivers over a named serial port, with a 10-second
 * connection timeout. It also exposes the authenticator's peer information and adds helpers that
 * read the serial number, firmware header, system time and raw partitions. Partition exports
 * arrive as chunks, each with a 3-byte header, which RemoveChunkHeaders strips to leave only the
 * record bytes.
 */
using System;
using System.Text;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Receiver.Secure;
using Pridanor.Receiver.Secure.Enumerations;

namespace Pridanor.Agent.Core.Fetch
{
    // ReSharper disable LocalizableElement

    public partial class ClaritySecureReceiverApi : SecureReceiverApi, IClaritySecureReceiverApi
    {
        /// <summary>
        /// The header is one record-id byte followed by a two-byte chunk size.
        /// </summary>
        private const int ChunkHeaderLength = 3;

        // SecureReceiverApi.DefaultTimeout is never set (zero): a connection gets this one
        private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(10);

        private IAuthenticator authenticator;

        /// <summary>
        /// The authenticator is kept so that DeviceAuthenticationInfo can read its peer
        /// information.
        /// </summary>
        public ClaritySecureReceiverApi(string serialPortName, IAuthenticator authenticator)
            : base(serialPortName, authenticator, ConnectionTimeout, 0, DefaultDataDecrypter)
        {
            this.authenticator = authenticator;
        }

        public IDynamicEnumeration MGDL { get; private set; }
        public IDynamicEnumeration MMOL { get; private set; }

        public TimeSpan DefaultTimeout
        {
            get { return SecureReceiverApi.DefaultTimeout; }
            // Assignments are discarded; the value always comes from the base class's static.
            private set { }
        }

        public IAuthenticationInformation DeviceAuthenticationInfo => authenticator.PeerAuthenticationInformation;

        /// <summary>
        /// Returns null when the receiver cannot be attached, and also when the header entry is not
        /// a string.
        /// </summary>
        public string ReadReceiverSerialNumber()
        {
            if (!AttachReceiver())
            {
                return null;
            }

            // ReSharper disable once PossibleNullReferenceException
            return ReadFirmwareHeader()[ReceiverLiterals.Names.ReceiverSerial] as string;
        }

        /// <summary>
        /// Only a PridanorException from Connect becomes false; other exceptions reach the caller.
        /// </summary>
        public bool AttachReceiver()
        {
            if (IsConnected())
            {
                return true;
            }
            try
            {
                Connect();
            }
            catch (PridanorException)
            {
                return false;
            }

            return true;
        }

        public byte[] ReadDatabaseHeaderBytes()
        {
            return SendCommand(ReceiverCommand.ReadDatabaseHeader, DefaultTimeout);
        }

        public string ReadFirmwareHeaderCompat()
        {
            byte[] firmwareHeaderBytes = SendCommand(ReceiverCommand.ReadFirmwareHeader, DefaultTimeout);
            return Encoding.UTF8.GetString(firmwareHeaderBytes);
        }

        public DateTime ReadSystemTime()
        {
            return (DateTime) ReadReceiverTimes()[ReceiverLiterals.Names.SystemTime];
        }

        /// <summary>
        /// rawPartition is sized to the whole export, so callers must use only its first
        /// dataOffsetRead bytes.
        /// </summary>
        public (byte[] rawPartition, int dataOffsetRead) ExportRawPartitionWithoutHeader(
            DateTime since,
            ReceiverRecordType recordId)
        {
            return RemoveChunkHeaders(ExportRawPartition(since, recordId), (byte) recordId);
        }

        /// <summary>
        /// For example, with recordId 5 and payload 5,2,0,A,B,5,1,0,C: the first chunk has size 2,
        /// so A and B are copied and the cursor moves to 5. Since 5 &lt; 6, the next chunk (size 1)
        /// copies C. The result is the 9-byte buffer with length 3.
        /// </summary>
        private static (byte[] Data, int Length) RemoveChunkHeaders(byte[] payload, byte recordId)
        {
            if (payload.Length == 0)
            {
                return (payload, 0);
            }

            byte[] data = new byte[payload.Length];
            ushort chunkSize;
            var totalLength = 0;

            // A chunk is parsed only while more than three bytes remain, so a shorter trailing
            // tail is ignored.
            for (var cursor = 0; cursor < payload.Length - ChunkHeaderLength;)
            {
                if (recordId != payload[cursor])
                {
                    throw new PridanorException(ReceiverLiterals.Text.ChunkErrorMessage);
                }

                // BitConverter reads the size in the machine's byte order, which is little-endian
                // on common platforms.
                chunkSize = BitConverter.ToUInt16(payload, cursor + 1);
                if (cursor + ChunkHeaderLength + chunkSize > payload.Length)
                {
                    throw new PridanorException(
                        string.Format(
                            ReceiverLiterals.Text.ChunkOverRunMessage,
                            cursor,
                            chunkSize));
                }

                Buffer.BlockCopy(
                    payload,
                    cursor + ChunkHeaderLength,
                    data,
                    totalLength,
                    chunkSize);
                totalLength += chunkSize;
                cursor += chunkSize + ChunkHeaderLength;
            }
            return (data, totalLength);
        }
    }
}
