using Pridanor.Receiver.Secure.Enumerations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Pridanor.Receiver.Secure.FirmwareUpdate
{
    /// <summary>
    /// Contains logic used to send/receive  fw update commands to/from the receiver.
    /// </summary>
    public static class UpdateTools
    {
        /// <summary>
        /// The largest chunk, in bytes, that is written with a single command.
        /// </summary>
        private const int MaxChunkSize = 1016;

        /// <summary>
        /// The largest chunk, in bytes, that may be read with a single command.
        /// </summary>
        private const int MaxReadSize = 1024;

        /// <summary>
        /// The word size, in bytes, to which read sizes and offsets must be aligned.
        /// </summary>
        private const int WordSize = 4;

        /// <summary>
        /// Writes the supplied firmware assembly, in chunks, to the supplied connection.  The highest-priority flash
        /// area in the assembly will be programmed; if all flash areas have the same priority, then the first flash
        /// area enumerated will be chosen.
        /// </summary>
        /// <remarks>
        /// The bootloader requires that this operation complete within the connection's Timeout; extend that timeout
        /// if the default timeout is not sufficiently long.
        /// The BackgroundWorker's WorkerReportsProgress property should be set to true, otherwise progress updates 
        /// will not be issued.
        /// </remarks>
        /// <param name="connection">The established bootloader connection with which commands will be sent.</param>
        /// <param name="assembly">The constructed fw assemlby that will be sent, in chunks, to the receiver.</param>
        /// <param name="timeout">The timeout period to wait for an AN85 receiver ACK (Ack Only.) command to identify receiver.</param>
        /// <param name="worker">Optional background worker object to report progress updates through.</param>
        /// <exception cref="ArgumentNullException"><paramref name="connection"/> is null or <paramref name="assembly"/>
        /// is null.</exception>
        public static void WriteFlashAssembly(ISecureReceiverApi connection, FirmwareAssembly assembly, TimeSpan timeout, BackgroundWorker worker)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }
            if (null == assembly)
            {
                throw new ArgumentNullException("assembly");
            }

            FlashAreaId flashArea = assembly.GetDefaultFlashArea();
            WriteFlashAssembly(connection, assembly, flashArea, timeout, worker);
        }

        /// <summary>
        /// Writes the supplied firmware assembly, in chunks, to the supplied connection and flash area.
        /// </summary>
        /// <remarks>
        /// The bootloader requires that this operation complete within the connection's Timeout; extend that timeout
        /// if the default timeout is not sufficiently long.
        /// The BackgroundWorker's WorkerReportsProgress property should be set to true, otherwise progress updates 
        /// will not be issued.
        /// </remarks>
        /// <param name="connection">The established bootloader connection with which commands will be sent.</param>
        /// <param name="assembly">The constructed fw assemlby that will be sent, in chunks, to the receiver.</param>
        /// <param name="area">The flash area into which the contents of the assembly will be written.</param>
        /// <param name="timeout">The timeout period to wait for an AN85 receiver ACK (Ack Only.) command to identify receiver.</param>
        /// <param name="worker">Optional background worker object to report progress updates through.</param>
        /// <exception cref="ArgumentNullException"><paramref name="connection"/> is null or <paramref name="assembly"/>
        /// is null.</exception>
        public static void WriteFlashAssembly(ISecureReceiverApi connection, FirmwareAssembly assembly, FlashAreaId area, TimeSpan timeout, BackgroundWorker worker)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            if (null == assembly)
            {
                throw new ArgumentNullException("assembly");
            }

            int fullChunks = assembly.Size / MaxChunkSize;
            int partialChunks = 0;
            if ((assembly.Size % MaxChunkSize) != 0)
            {
                ++partialChunks;
            }

            long totalChunkCount = fullChunks + partialChunks;
            
            List<byte> chunkSource = new List<byte>(assembly.GetAssembly());
            int chunkIndex = 0;
            while (chunkSource.Count > 0)
            {
                List<byte> chunk;
                if (chunkSource.Count > MaxChunkSize) 
                {
                    chunk = chunkSource.GetRange(0, MaxChunkSize);
                    chunkSource.RemoveRange(0, MaxChunkSize);
                }
                else 
                {
                    chunk = chunkSource.GetRange(0, chunkSource.Count);
                    chunkSource.Clear();
                }

                WriteFlashChunk(connection, area, chunkIndex++, chunk.ToArray(), timeout);

                if (null != worker)
                {
                    if (worker.WorkerReportsProgress)
                    {
                        worker.ReportProgress((int)(100 * chunkIndex / totalChunkCount));
                    }
                }
            }
        }

        /// <summary>
        /// Executes a Read Flash data API call to read a chunk of data from the supplied connection's receiver of
        /// the desired size.
        /// </summary>
        /// <param name="connection">The receiver connection.</param>
        /// <param name="area">The flash area to perform the call in.</param>
        /// <param name="offset">The offset into <paramref name="area"/> to read.</param>
        /// <param name="size">The amount of bytes to read from <paramref name="area"/>.</param>
        /// <param name="timeout">The timeout period to wait for an AN85 receiver ACK (Ack Only.) command.</param>
        /// <exception cref="ArgumentNullException"><paramref name="connection"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="size"/> is larger than 1024 bytes or <paramref name="size"/>
        /// is not a multiple of WORD_SIZE_BYTES or <paramref name="offset"/> is not a multiple of WORD_SIZE_BYTES</exception>
        /// <exception cref="PridanorException">Error sending command.</exception>
        /// <returns>The contents of the specified receiver flash area.</returns>
        public static byte[] ReadFlashChunk(ISecureReceiverApi connection, FlashAreaId area, int offset, int size, TimeSpan timeout)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            return DoReadFlashChunk(connection, area, offset, size, timeout);
        }

        /// <summary>
        /// Executes a Read Flash data API call to read a chunk of data from the supplied connection's receiver of
        /// the desired size.
        /// </summary>
        /// <param name="connection">The receiver connection.</param>
        /// <param name="area">The flash area to perform the call in.</param>
        /// <param name="offset">The offset into <paramref name="area"/> to read.</param>
        /// <param name="size">The amount of bytes to read from <paramref name="area"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="connection"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="size"/> is larger than 1024 bytes or <paramref name="size"/>
        /// is not a multiple of WORD_SIZE_BYTES or <paramref name="offset"/> is not a multiple of WORD_SIZE_BYTES</exception>
        /// <exception cref="PridanorException">Error sending command.</exception>
        /// <returns>The contents of the specified receiver flash area.</returns>		
		public static byte[] ReadFlashChunk(ISecureReceiverApi connection, FlashAreaId area, int offset, int size)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            return DoReadFlashChunk(connection, area, offset, size, connection.Timeout);
        }

        /// <summary>
        /// Executes a Read Flash data API call to read a chunk of data from the supplied connection's receiver of
        /// the desired size.
        /// </summary>
        /// <param name="connection">The receiver connection.</param>
        /// <param name="flashArea">The flash area to perform the call in.</param>
        /// <param name="offset">The offset into <paramref name="flashArea"/> to read.</param>
        /// <param name="size">The amount of bytes to read from <paramref name="flashArea"/>.</param>
        /// <param name="timeout">The timeout period to wait for an AN85 receiver ACK (Ack Only.) command.</param>
        /// <returns>The data that was read.</returns>
        private static byte[] DoReadFlashChunk(ISecureReceiverApi connection, FlashAreaId flashArea, int offset, int size, TimeSpan timeout)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            if ((size % WordSize) != 0)
            {
                throw new ArgumentException(string.Format("The size {0} must be a multiple of 4 bytes", size), "size");
            }
            if (size > MaxReadSize)
            {
                throw new ArgumentException(string.Format("The size {0} must be 1016 bytes or less", size), "size");
            }
            if ((offset % WordSize) != 0)
            {
                throw new ArgumentException(string.Format("The offset {0} must be a multiple of 4 bytes", offset), "offset");
            }

            byte[] response = connection.SendCommand(ReceiverCommand.ReadFlashChunk,
                                                     timeout,
                                                     (byte)flashArea,
                                                     (uint)offset,
                                                     (ushort)size);                        
            ReceiverApiHelpers.VerifyPayloadLength(size, response.Length);
            return response;
        }

        /// <summary>
        /// Helper method to send a command to the receiver to write the bytes in chunk to chunkIndex in area.
        /// chunk.Length must be 1016 or less.
        /// </summary>
        /// <remarks>
        /// Note that block writes which mix 512-byte and 1024-byte-length commands will be the slowest possible, due to the
        /// way in which AIR uses a cache to send 512-byte commands faster.  Avoid 512-byte commands except at the end
        /// of a block write if you want a faster overall block write operation.
        /// </remarks>
        /// <param name="connection">The active receiver connection to use.</param>
        /// <param name="area">The flash area to write to.
        /// Only bottom loader and secondary (main firmware) areas are supported.</param>
        /// <param name="chunkIndex">Which chunk to write.</param>
        /// <param name="chunk">Byte array of the chunk to write, length must be 1016 or less.</param>
        /// <param name="timeout">The timeout period to wait for an AN85 receiver ACK (Ack Only.) command.</param>
        /// <exception cref="ArgumentNullException"><paramref name="connection"/> is null or <paramref name="chunk"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="chunk"/> is longer than 1016 bytes.</exception>
        /// <exception cref="PridanorException">Error sending command.</exception>
        public static void WriteFlashChunk(ISecureReceiverApi connection, FlashAreaId area, int chunkIndex, byte[] chunk, TimeSpan timeout)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            if (null == chunk)
            {
                throw new ArgumentNullException("chunk");
            }

            if (chunk.Length > MaxChunkSize)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "chunkSize must be {0} or less", 
                                                          MaxChunkSize));
            }

            DoWriteFlashChunk(connection, (byte)area, (uint)chunkIndex, chunk, (ushort)chunk.Length, timeout);
        }

        /// <summary>
        /// Executes a Write Flash data API call to write a chunk of data
        /// </summary>
        /// <param name="connection">The receiver connection.</param>
        /// <param name="area">Target area in flash (certain areas are not writable, check AN85.)</param>
        /// <param name="chunkIndex">Chunk number to write (usually index chunks sequentially starting at zero.)</param>
        /// <param name="data">Data to write.</param>
        /// <param name="dataLength">Length of data to write.</param>
        /// <param name="timeout">The timeout period to wait for an AN85 receiver ACK (Ack Only.) command.</param>
        /// <exception cref="PridanorException">Error sending command.</exception>
        private static void DoWriteFlashChunk(ISecureReceiverApi connection, byte area, uint chunkIndex, byte[] data, ushort dataLength, TimeSpan timeout)
        {
            byte reserved = 0;
            try
            {
                byte[] response = connection.SendCommand(ReceiverCommand.WriteFlashChunk, timeout, area, chunkIndex,
                                                        dataLength, reserved, data);
                ReceiverApiHelpers.VerifyPayloadLength(0, response.Length);
            }
            catch (PridanorException)
            {
                throw;
            }
        }
    }
}
