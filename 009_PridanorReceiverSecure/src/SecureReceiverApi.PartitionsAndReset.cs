/*
 * Covers reading and decrypting the receiver's database partitions, exporting raw partitions,
 * fetching the schema, resetting the receiver and waiting for it to come back. ReadAllRecords
 * first loads per-partition offset, record size and segment count into three dictionaries keyed by
 * record type, unless _numberOfSegments is already filled. It then reads the record range, locates
 * the starting 4096-byte segment and decrypts one record at a time, wrapping through the
 * partition's segments like a ring. The reset helpers send a reset with no reply, disconnect, wait
 * a fixed reboot delay, poll the port with native pings, and reconnect using the name and default
 * baud rate still held by _port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;
using Pridanor.Receiver.Secure;
using Pridanor.Receiver.Secure.Enumerations;
using Pridanor.Receiver.Secure.PInvoke;
using Pridanor.Receiver.Secure.Schema;

namespace Pridanor.Receiver.Secure
{
    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        /// <summary>
        /// Downloads one partition since the given receiver time. A non-null worker gets progress 0
        /// before and 100 after, with the worker also passed into SendCommand.
        /// </summary>
        private byte[] DoExportRawPartition(uint receiverTimeSince, ReceiverRecordType recordType,
            BackgroundWorker worker)
        {
            if (worker != null)
            {
                worker.ReportProgress(0);
            }

            var result = SendCommand(ReceiverCommand.DownloadDatabasePartitionSinceDateTime, worker, Timeout, receiverTimeSince, (byte) recordType);
            
            worker?.ReportProgress(100);
            return result;
        }

        public byte[] ExportRawPartition(DateTime since, ReceiverRecordType recordID)
        {
            var receiverTime = ReceiverApiHelpers.ConvertDateTimeToReceiverTime(since);
            return DoExportRawPartition(receiverTime, recordID, null);
        }

        /// <summary>
        /// Overloads without a date pass 0 as the since value.
        /// </summary>
        public byte[] ExportRawPartition(ReceiverRecordType recordID)
        {
            return DoExportRawPartition(0, recordID, null);
        }

        public byte[] ExportRawPartition(DateTime since, ReceiverRecordType recordID, BackgroundWorker worker)
        {
            var receiverTime = ReceiverApiHelpers.ConvertDateTimeToReceiverTime(since);
            return DoExportRawPartition(receiverTime, recordID, worker);
        }

        public byte[] ExportRawPartition(ReceiverRecordType recordID, BackgroundWorker worker)
        {
            return DoExportRawPartition(0, recordID, worker);
        }


        /// <summary>
        /// Returns the schema XML cached in ReceiverSchema only while connected and after a schema
        /// has been loaded. Otherwise it returns null, and it never sends a command.
        /// </summary>
        public XmlDocument DatabaseSchemaXml
        {
            get
            {
                if (IsConnected() && ReceiverSchema != null)
                {
                    return ReceiverSchema.CachedReceiverSchemaXml;
                }
                else
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Fetches the schema fresh from the receiver each time and parses the ASCII payload with
        /// DTD processing turned off.
        /// </summary>
        public XmlDocument ReadDatabaseSchemaXml()
        {
            return ReceiverApiHelpers.LoadXmlFromStringNoDtdProcessing(
                ReceiverApiHelpers.BytesToAsciiString(SendCommand(ReceiverCommand.ReadDatabaseSchema, Timeout)));
        }

        public bool ResetReceiverAndWait(TimeSpan maxWait)
        {
            return DoResetReceiverAndWait(maxWait, null, true);
        }

        public bool ResetReceiverAndWait(TimeSpan maxWait, Action whileWaitingForReceiverToReboot)
        {
            return DoResetReceiverAndWait(maxWait, whileWaitingForReceiverToReboot, true);
        }

        public bool ResetReceiverAndWait(TimeSpan maxWait, Action whileWaitingForReceiverToReboot,
            bool waitForFirmwareApplication)
        {
            return DoResetReceiverAndWait(maxWait, whileWaitingForReceiverToReboot, waitForFirmwareApplication);
        }

        /// <summary>
        /// Returns false if no ping succeeds on the port within maxWait after the fixed reboot
        /// delay. In that case it stays disconnected. Otherwise it reconnects at the port's default
        /// baud rate, not the previous rate, and returns true.
        /// </summary>
        public bool DoResetReceiverAndWait(TimeSpan maxWait, Action whileWaitingForReceiverToReboot,
            bool waitForFirmwareApplication)
        {
            // The reset gets no reply, so Disconnect follows at once. The receiver drops off the
            // port while it reboots.
            SendCommandNoResponse(ReceiverCommand.ResetReceiver);
            Disconnect();

            var now = DateTime.Now;

            var oneSecond = new TimeSpan(0, 0, 1);

            // Sleeps in one-second steps for DefaultRebootDelay, calling the callback once per
            // step so a UI can stay responsive.
            while (DateTime.Now < now + PridanorConstants.DefaultRebootDelay)
            {
                if (whileWaitingForReceiverToReboot != null)
                {
                    whileWaitingForReceiverToReboot();
                }

                Thread.Sleep(oneSecond);
            }

            if (!WaitForReceiverOnPort(_port.Name, maxWait, whileWaitingForReceiverToReboot))
            {
                return false;
            }

            DoConnect(_port.Name, maxWait, _port.DefaultBaudRate, whileWaitingForReceiverToReboot, waitForFirmwareApplication);

            return true;
        }

        public void ResetReceiver()
        {
            SendCommandNoResponse(ReceiverCommand.ResetReceiver);
            Disconnect();
        }

        public bool WaitForReceiverOnPort(string portName, TimeSpan maxWait, Action whileWaiting)
        {
            return DoWaitForReceiverOnPort(portName, maxWait, whileWaiting);
        }

        /// <summary>
        /// Repeatedly opens the named port and pings it until one ping succeeds or the deadline
        /// passes. A failed ping sleeps 1000 ms and rethrows. The outer catch swallows the failure,
        /// which disposes the port, so the next attempt reopens it. Any other exception ends the
        /// wait with the current result.
        /// </summary>
        private static bool DoWaitForReceiverOnPort(string portName, TimeSpan maxWait, Action whileWaiting)
        {
            var funny = false;
            
            try
            {
                var deadline = DateTime.Now + maxWait;

                while (!funny && DateTime.Now <= deadline)
                {
                    try
                    {
                        using (var port = new UsbSerialPort(portName))
                        {
                            // Brief timeouts keep each open-and-ping attempt short, so the
                            // deadline check runs often.
                            port.SetTimeoutLevel(TimeoutLevel.Brief);
                            var tries = 0;

                            while (!funny && DateTime.Now <= deadline)
                            {
                                tries++;
                                if (tries % 10 == 0 && whileWaiting != null)
                                {
                                    whileWaiting();
                                }

                                const uint timeout = 1000;

                                try
                                {
                                    if (whileWaiting != null)
                                    {
                                        whileWaiting();
                                    }
                                    NativeMethods.Ping(port.Handle, timeout);
                                    funny = true;
                                }
                                catch (ReceiverCommunicationException)
                                {
                                    if (whileWaiting != null)
                                    {
                                        whileWaiting();
                                    }
                                    Thread.Sleep((int) timeout);
                                    throw;
                                }
                            }
                        }
                    }
                    catch (ReceiverCommunicationException) { }
                }
            }
            catch (Exception) { }

            // True only after a ping has succeeded.
            return funny;
        }

        /// <summary>
        /// Partition data counts as loaded once _numberOfSegments has any entry.
        /// </summary>
        private bool HavePartitionInformation()
        {
            return _numberOfSegments.Count > 0;
        }

        /// <summary>
        /// Rebuilds the three partition dictionaries from the database header's PartitionInfo
        /// records. Entries whose record id is MaxValue are skipped. A repeated record id makes
        /// Dictionary.Add throw, leaving the dictionaries partly filled.
        /// </summary>
        private void ReadPartitionInformation()
        {
            _partitionOffsets.Clear();
            _recordSpace.Clear();
            _numberOfSegments.Clear();

            var partitionInfoRecords = (IDynamicRecord[]) ReadDatabaseHeader()[WellKnownRecordNames.PartitionInfo];

            for (var i = 0; i < partitionInfoRecords.Length; i++)
            {
                var record = partitionInfoRecords[i];

                var recordID = (ReceiverRecordType) (byte) Convert.ToInt32(record[WellKnownRecordFieldNames.PartitionInfoRecordID]);

                if (recordID != ReceiverRecordType.MaxValue)
                {
                    _partitionOffsets.Add(recordID, Convert.ToInt32(record[WellKnownRecordFieldNames.PartitionInfoPartitionOffset]));
                    _recordSpace.Add(recordID, Convert.ToInt32(record[WellKnownRecordFieldNames.PartitionInfoRecordSpace]));
                    _numberOfSegments.Add(recordID, Convert.ToInt32(record[WellKnownRecordFieldNames.PartitionInfoNumberOfSegments]));
                }
            }
        }

        /// <summary>
        /// With a null decrypter, the input array comes back unchanged, whatever the offset and
        /// length.
        /// </summary>
        public static byte[] DoDecryptDatabaseData(IDataDecrypter decrypter, byte[] encrypted, byte[] iv, int offset, int length)
        {
            return decrypter != null ? decrypter.Decrypt(encrypted, iv, offset, length) : encrypted;
        }

        /// <summary>
        /// Reads one 4096-byte segment of a partition. Segment n starts at the partition offset
        /// plus 4096 * n, so segment 2 of a partition at 8192 is read from 16384. An unknown record
        /// type throws PridanorException, and a reply of any other length fails
        /// VerifyPayloadLength.
        /// </summary>
        internal byte[] GetDatabaseSegment(ReceiverRecordType receiverRecordType, int segment)
        {
            int partitionOffset;

            try
            {
                partitionOffset = _partitionOffsets[receiverRecordType];
            }
            catch (KeyNotFoundException)
            {
                throw new PridanorException(PridanorExceptionStrings.UnknownPartition);
            }

            var retval = SendCommand(ReceiverCommand.ReadDatabaseSegment, Timeout, (uint)(partitionOffset + 4096*segment) /* Must be uint or command will break */);
            ReceiverApiHelpers.VerifyPayloadLength(retval.Length, 4096);
            return retval;
        }

        /// <summary>
        /// Maps a record index to its segment inside a ring of segments. With recordSpace 64 and 4
        /// segments there are 64 records per segment and 256 per partition. Index 300 wraps to 44
        /// and lands in segment 0, while index 130 lands in segment 2.
        /// </summary>
        private static int GetSegmentNumberFromFirstRecordIndex(int firstRecordIndex, int recordSpace, int segmentCount)
        {
            var recordsInPartition = segmentCount * (4096 / recordSpace);
            firstRecordIndex = firstRecordIndex % recordsInPartition;
            var recordsPerSegment = 4096 / recordSpace;
            return firstRecordIndex / recordsPerSegment;
        }

        /// <summary>
        /// Copies one record out of the segment, takes its IV from that copy, and decrypts
        /// everything after the first 12 bytes. A null decrypter is rejected here even though
        /// DoDecryptDatabaseData would pass the data through.
        /// </summary>
        public static byte[] GetDecryptedRecordRawData(IDataDecrypter decrypter, byte[] encrypted, int offset, int recordLength)
        {
            if (decrypter == null)
            {
                throw new ArgumentNullException(nameof(decrypter));
            }

            var tmp = new byte[recordLength];
            Array.Copy(encrypted, offset, tmp, 0, recordLength);
            var iv = ReceiverApiHelpers.GetDatabaseRecordIV(tmp);

            const int ignoredCryptHeaderLen = 12;

            var cryptDataLength = tmp.Length - ignoredCryptHeaderLen;

            return DoDecryptDatabaseData(decrypter, tmp, iv, ignoredCryptHeaderLen, cryptDataLength);
        }


        /// <summary>
        /// Returns every record in the receiver's current range for the type, oldest first, or an
        /// empty list when the range is empty. It starts in the segment and offset that hold the
        /// first record, and moves to the next segment, modulo the segment count, when the rest of
        /// a segment cannot hold another record.
        /// </summary>
        public ICollection<IDynamicRecord> ReadAllRecords(ReceiverRecordType receiverRecordType)
        {
            if (!HavePartitionInformation())
            {
                ReadPartitionInformation();
            }

            var recordRange = GetRecordRange(receiverRecordType);
            var recordCount = RecordRangeToRecordCount(recordRange);

            int recordLength;
            int numberOfSegments;

            try
            {
                recordLength = _recordSpace[receiverRecordType];
                numberOfSegments = _numberOfSegments[receiverRecordType];
            }
            catch (KeyNotFoundException)
            {
                throw new PridanorException(PridanorExceptionStrings.UnknownPartition);
            }

            var recordTypeName = MetadataTools.ReceiverRecordTypeToWellKnownRecordName(receiverRecordType);
            var returned = new List<IDynamicRecord>();

            var schemaName = recordTypeName.ToLower();
            var recordDef = ReceiverSchema[schemaName];

            if (recordCount == 0)
            {
                return returned;
            }

            var firstRecordIndex = (int) Convert.ToUInt32(recordRange[WellKnownRecordFieldNames.RecordRangeFirstRecord]);
            var segment = GetSegmentNumberFromFirstRecordIndex(firstRecordIndex, recordLength, numberOfSegments);

            // Byte offset of the first record inside its segment. With 64-byte records, index 130
            // sits at slot 2, which is byte 128.
            var offset = firstRecordIndex % (4096 / recordLength) * recordLength;
            var data = GetDatabaseSegment(receiverRecordType, segment);

            for (var index = 0; index < recordCount; index++)
            {
                var decryptedRecordData = GetDecryptedRecordRawData(DatabaseDecrypter, data, offset, recordLength);
                IDynamicRecord read;

                // A PridanorException while parsing triggers one more decrypt and parse of the
                // same bytes. A second failure propagates to the caller.
                try
                {
                    read = DynamicRecord.Create(recordDef, decryptedRecordData, 0);
                }
                catch (PridanorException)
                {
                    decryptedRecordData = GetDecryptedRecordRawData(DatabaseDecrypter, data, offset, recordLength);
                    read = DynamicRecord.Create(recordDef, decryptedRecordData, 0);
                }
                returned.Add(read);
                offset += recordLength;

                // Bytes left at the end of a segment that cannot fit a whole record are skipped.
                // With 100-byte records, 40 fit in a segment, and the 96 bytes after offset 4000
                // are never read.
                if (4096 - offset < recordLength)
                {
                    offset = 0;
                    segment = (segment + 1) % numberOfSegments;
                    data = GetDatabaseSegment(receiverRecordType, segment);
                }
            }

            return returned;
        }

        /// <summary>
        /// Serializes the record and checks the byte length before sending, so a record whose size
        /// differs from the schema size is never sent.
        /// </summary>
        internal byte[] WriteCommandRecord(ReceiverCommand command, IDynamicRecord record)
        {
            var data = record.GetData();
            ReceiverApiHelpers.DebugWriteByteArray(data);
            VerifyRecordByteLength(data, record.Name);
            ReceiverApiHelpers.DebugWriteByteArray(data);
            return SendCommand(command, Timeout, data);
        }

        /// <summary>
        /// Disconnects without throwing, then disposes the port and clears _port, so later calls
        /// that read _port.Name or _port.Handle need a new connection first.
        /// </summary>
        private void ReleasePortAndCleanup()
        {
            DisconnectNoThrow();

            if (_port != null)
            {
                _port.Dispose();
                _port = null;
            }
        }
    }
}
