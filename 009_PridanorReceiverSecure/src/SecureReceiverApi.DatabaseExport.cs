/*
 * Turns a receiver database download into decrypted, typed records. The raw bytes are a run of
 * partitions, each a fixed-size header record (schema HeaderDownloadDatabasePartitionSince) giving
 * the payload Size and Partition type, followed by that many encrypted bytes made of whole
 * fixed-size records. The ExportDatabase overloads send a download command, either for the whole
 * database or since a receiver time, and then decode the result. The decoder walks the headers,
 * decrypts each payload record by record and groups the records by type. The static Extract
 * methods decode bytes saved earlier with an XML schema and need no instance or connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Pridanor.Receiver.Secure.Enumerations;
using Pridanor.Receiver.Secure.Schema;

// ReSharper disable ArrangeThisQualifier - Not using "this." for instance members because 1) it's not necessary, 2) it makes the code easier to read, 3) the Resharper settings don't update it properly(I didn't try to change it).

namespace Pridanor.Receiver.Secure
{
	/// <summary>
    /// Secure Receiver API.
	/// </summary>
	public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
	{	
        /// <summary>
		/// Extracts the records from raw partition.
		/// </summary>
		/// <returns>The records from raw partition.</returns>
		/// <param name="encryptedPartitionData">The encrypted partition data returned by the receiver.</param>
		/// <param name="decrypter">The IDataDecrypter used to decrypt the records.</param>
		/// <param name="schemaXml">The schema definition XML.</param>
		/// <param name="recordType">The record type.</param>
		public static IDynamicRecord[] ExtractRecordsFromRawPartition(byte[] encryptedPartitionData, IDataDecrypter decrypter, XmlDocument schemaXml, ReceiverRecordType recordType)
		{
			if (encryptedPartitionData == null) throw new ArgumentNullException(nameof(encryptedPartitionData), Literals.ErrorMessage_EncryptedPartitionDataIsNull);
			if (decrypter == null) throw new ArgumentNullException(nameof(decrypter), Literals.ErrorMessage_DecrypterIsNull);
			if (schemaXml == null) throw new ArgumentNullException(nameof(schemaXml), Literals.ErrorMessage_SchemaDefinitionXmlIsNull);

			// The header size is the gap between a partition's header and its payload, so each
			// pass steps by header size plus payload size.
			int downloadedRecordSize = GetWellKnownRecordSize(WellKnownRecordNames.HeaderDownloadDatabasePartitionSince, schemaXml);
			List<IDynamicRecord> recordList = new List<IDynamicRecord>();

			int offset = 0;
			ReceiverSchema schema = ReceiverSchema.Create(schemaXml);

			// The loop runs only while data remains beyond a full header, so a header ending
			// exactly at the end is not read. For example, with length 100 and header 8, offset 92
			// stops the loop because 92+8 is not less than 100.
			while (offset + downloadedRecordSize < encryptedPartitionData.Length)
			{
				// Reads the Size field of the header at the current offset, which is the length of
				// the encrypted payload that follows it.
				int partSize = Convert.ToInt32(DynamicRecord.Create(schema[WellKnownRecordNames.HeaderDownloadDatabasePartitionSince], encryptedPartitionData, offset)[WellKnownFieldNames.Size]);
				// Rejects negative sizes and payloads running past the buffer, so the Array.Copy
				// below stays in range. With length 100, offset 0 and header 8, sizes 0 to 92
				// pass.
				if (partSize < 0 || partSize > encryptedPartitionData.Length - offset - downloadedRecordSize)
					throw new PridanorException($"Partition size({partSize}) at offset({offset}) does not fit in the partition data({encryptedPartitionData.Length}). The data is corrupt");
				byte[] partitionPayload = new byte[partSize];
				Array.Copy(encryptedPartitionData, offset + downloadedRecordSize, partitionPayload, 0, partitionPayload.Length);

				// Every partition here is decoded as the caller's recordType. The raw-database
				// path instead takes the type from each header.
				IDynamicRecord[] recordSubSet = DecryptDynamicRecordSetFromEncryptedPayload(partitionPayload, decrypter, schema, recordType);
				recordList.AddRange(recordSubSet);
				// Moves to the next header, just past this payload.
				offset += downloadedRecordSize + partSize;
			}
			return recordList.ToArray();
		}

		/// <summary>
		/// Splits one partition payload into records. The record type picks a schema entry whose
		/// RecordSpace is the encrypted stride. Each slice is decrypted by
		/// GetDecryptedRecordRawData and parsed from position 0 of the decrypted bytes.
		/// </summary>
		private static IDynamicRecord[] DecryptDynamicRecordSetFromEncryptedPayload(byte[] encryptedPartitionData, IDataDecrypter decrypter, ReceiverSchema schema, ReceiverRecordType recordType)
		{
			if (encryptedPartitionData == null) throw new ArgumentNullException(nameof(encryptedPartitionData), Literals.ErrorMessage_EncryptedPartitionDataIsNull);
			if (decrypter == null) throw new ArgumentNullException(nameof(decrypter), Literals.ErrorMessage_DecrypterIsNull);
			if (schema == null) throw new ArgumentNullException(nameof(schema));

			string wellKnownRecordName = MetadataTools.ReceiverRecordTypeToWellKnownRecordName(recordType);

			int encryptedRecordSize = schema[wellKnownRecordName].RecordSpace;

			// The payload must hold a whole number of records. For example, 100 bytes with
			// RecordSpace 32 leaves 4 and throws, while 96 bytes gives 3 records.
			if (encryptedPartitionData.Length % encryptedRecordSize != 0)
				throw new PridanorException($"Encrypted Payload size({encryptedPartitionData.Length}) does not match the encrypted record size.({encryptedRecordSize}) With rem.({encryptedPartitionData.Length % encryptedRecordSize}) The selected decrytpion schem was wrong or the data is corrupt");

			int numEncryptedRecords = encryptedPartitionData.Length / encryptedRecordSize;

			List<IDynamicRecord> resultSet = new List<IDynamicRecord>();

			// The loop variable counts records, not bytes; the byte position is the index times
			// the record size.
			for (int offset = 0; offset != numEncryptedRecords; ++offset)
			{
				int realOffset = offset * encryptedRecordSize;
				byte[] rawPayload = GetDecryptedRecordRawData(decrypter, encryptedPartitionData, realOffset, encryptedRecordSize);

				// ReSharper disable once StringLiteralTypo
				string rectypecode = wellKnownRecordName.ToLower();


				// The parsed record is built from the schema entry keyed by the lowercased record
				// name.
				resultSet.Add(DynamicRecord.Create(schema[rectypecode], rawPayload, 0));
			}
			return resultSet.ToArray();
		}

        /// <summary>
        /// Downloads the Entire Database (EGV, Recievers, Transmitters, etc) and checks the CRC
        /// </summary>
        /// <param name="worker">the BackGroundWorker for progress updates</param>
        /// <returns></returns>
        public Dictionary<ReceiverRecordType, IDynamicRecord[]> ExportDatabase(BackgroundWorker worker)
		{
			// A receiver time of 0 means no start time, so DoExportDatabase requests the full
			// database.
			return DoExportDatabase(0, DefaultDataDecrypter, worker);
		}

        /// <summary>
        /// Downloads the Entire Database After a certain time (EGV, Recievers, Transmitters, etc) and checks the CRC
        /// </summary>
        /// <param name="timeSince">the time to download since</param>
        /// <param name="worker">the Backgroundworker for progress updates</param>
        /// <returns></returns>
        public Dictionary<ReceiverRecordType, IDynamicRecord[]> ExportDatabase(DateTime timeSince, BackgroundWorker worker)
		{
			// Converts to the receiver's uint time. If the result is 0, DoExportRawDatabase treats
			// it as a full download rather than a since-download.
			uint receiverTimeSince = ReceiverApiHelpers.ConvertDateTimeToReceiverTime(timeSince);
			return DoExportDatabase(receiverTimeSince, DefaultDataDecrypter, worker);
		}

        /// <summary>
        /// Downloads the Entire Database with a custom decrypter (EGV, Recievers, Transmitters, etc) and checks the CRC
        /// </summary>
        /// <param name="decrypter">The custom Decrypter to use</param>
        /// <param name="worker">the BackGroundWorker for progress updates</param>
        /// <returns></returns>
        public Dictionary<ReceiverRecordType, IDynamicRecord[]> ExportDatabase(IDataDecrypter decrypter, BackgroundWorker worker)
        {
            // A null custom decrypter is reported as PridanorException, not ArgumentNullException,
            // before any command is sent.
            if (decrypter == null)
                throw new PridanorException(Literals.ErrorMessage_DecrypterIsNull);

            return DoExportDatabase(0, decrypter, worker);
        }

        /// <summary>
        /// Downloads the Entire Database After a certain time, with a custom decrypter (EGV, Recievers, Transmitters, etc) and checks the CRC
        /// </summary>
        /// <param name="decrypter">The custom Decrypter to use</param>
        /// <param name="timeSince">the time to download since</param>
        /// <param name="worker">the BackGroundWorker for progress updates</param>
        /// <returns></returns>
        public Dictionary<ReceiverRecordType, IDynamicRecord[]> ExportDatabase(IDataDecrypter decrypter, DateTime timeSince, BackgroundWorker worker)
		{
			if (decrypter == null)
				throw new PridanorException(Literals.ErrorMessage_DecrypterIsNull);

			uint receiverTimeSince = ReceiverApiHelpers.ConvertDateTimeToReceiverTime(timeSince);
			return DoExportDatabase(receiverTimeSince, decrypter, worker);
		}

        /// <summary>
        /// Returns the undecrypted download. It can be passed later to
        /// ExtractRecordsFromRawDatabase together with a schema XML.
        /// </summary>
        public byte[] ExportRawDatabase(DateTime timeSince, BackgroundWorker worker)
        {
            uint receiverTimeSince = ReceiverApiHelpers.ConvertDateTimeToReceiverTime(timeSince);

            return DoExportRawDatabase(receiverTimeSince, worker);
        }

        public byte[] ExportRawDatabase(BackgroundWorker worker)
        {
            return DoExportRawDatabase(0, worker);
        }

        /// <summary>
        /// Zero selects DownloadDatabase with no argument. Any other value is sent as the argument
        /// of DownloadDatabaseSinceDateTime. Both calls use the instance Timeout and pass worker
        /// through.
        /// </summary>
        private byte[] DoExportRawDatabase(uint receiverTimeSince, BackgroundWorker worker)
        {
            byte[] raw;

            if (receiverTimeSince == 0)
            {
                raw = SendCommand(ReceiverCommand.DownloadDatabase, worker, Timeout);
            }
            else
            {
                raw = SendCommand(ReceiverCommand.DownloadDatabaseSinceDateTime, worker, Timeout, receiverTimeSince);
            }

            return raw;
        }

        /// <summary>
        /// Decodes saved bytes with DefaultDataDecrypter and a schema built from the given XML.
        /// </summary>
        public static Dictionary<ReceiverRecordType, IDynamicRecord[]> ExtractRecordsFromRawDatabase(byte[] rawDatabase, XmlDocument schemaDefinitionXml, BackgroundWorker worker)
        {
            if (rawDatabase == null) throw new ArgumentNullException(nameof(rawDatabase), Literals.ErrorMessage_RawDatabaseIsNull);
            if (schemaDefinitionXml == null) throw new ArgumentNullException(nameof(schemaDefinitionXml), Literals.ErrorMessage_SchemaDefinitionXmlIsNull);

            ReceiverSchema schema = ReceiverSchema.Create(schemaDefinitionXml);

            return DoExtractRecordsFromRawDatabase(rawDatabase, SecureReceiverApi.DefaultDataDecrypter, schema, worker);
        }

        public static Dictionary<ReceiverRecordType, IDynamicRecord[]> ExtractRecordsFromRawDatabase(byte[] rawDatabase, IDataDecrypter decrypter, XmlDocument schemaDefinitionXml, BackgroundWorker worker)
        {
            if (rawDatabase == null) throw new ArgumentNullException(nameof(rawDatabase), Literals.ErrorMessage_RawDatabaseIsNull);
            if (decrypter == null) throw new PridanorException(Literals.ErrorMessage_DecrypterIsNull);
            if (schemaDefinitionXml == null) throw new ArgumentNullException(nameof(schemaDefinitionXml), Literals.ErrorMessage_SchemaDefinitionXmlIsNull);

            return DoExtractRecordsFromRawDatabase(rawDatabase, decrypter, ReceiverSchema.Create(schemaDefinitionXml), worker);
        }

        /// <summary>
        /// The null checks are repeated here because the instance export path calls this method
        /// directly with its own ReceiverSchema.
        /// </summary>
        private static Dictionary<ReceiverRecordType, IDynamicRecord[]> DoExtractRecordsFromRawDatabase(byte[] rawDatabase, IDataDecrypter decrypter, ReceiverSchema schema, BackgroundWorker worker)
        {
            if (rawDatabase == null)
                throw new ArgumentNullException(nameof(rawDatabase), Literals.ErrorMessage_RawDatabaseIsNull);

            if (decrypter == null)
                throw new PridanorException(Literals.ErrorMessage_DecrypterIsNull);

            if (schema == null)
                throw new ArgumentNullException(nameof(schema), Literals.ErrorMessage_ReceiverSchemaIsNull);

            Dictionary<ReceiverRecordType, IDynamicRecord[]> resultSet = new Dictionary<ReceiverRecordType, IDynamicRecord[]>();
            IDynamicRecord[] recordSubset;

            int offset = 0;
            // Unlike ExtractRecordsFromRawPartition, a header is read at any offset below the
            // length, and the size check below rejects a header with too few bytes after it.
            while (offset < rawDatabase.Length)
            {
                // Progress is the percentage of bytes consumed so far; offset 250 of 1000 reports
                // 25.
                worker?.ReportProgress(100 * offset / rawDatabase.Length);

                IDynamicRecord headerRecord = schema.CreateRecordFromPayload(WellKnownRecordNames.HeaderDownloadDatabasePartitionSince, rawDatabase, offset);
                int downloadedPartitionSize = Convert.ToInt32(headerRecord[WellKnownFieldNames.Size]);
                // The partition type comes from the header's Partition enumeration field, so one
                // download can mix record types.
                ReceiverRecordType partitionType = ((DynamicEnumeration)headerRecord[WellKnownFieldNames.Partition]).ToEnum<ReceiverRecordType>();

                int recordSize = GetWellKnownRecordSize(WellKnownRecordNames.HeaderDownloadDatabasePartitionSince, schema);
                int headerOffset = offset + recordSize;

                // The header size must be positive so that the offset always advances and the loop
                // ends. The payload must also fit in the bytes after the header; for example, with
                // length 1000, offset 0 and header 8, sizes up to 992 are accepted.
                if (recordSize <= 0 || downloadedPartitionSize < 0 || downloadedPartitionSize > rawDatabase.Length - headerOffset)
                    throw new PridanorException($"Partition size({downloadedPartitionSize}) at offset({offset}) does not fit in the raw database({rawDatabase.Length}). The data is corrupt");

                byte[] partitionPayload = new byte[downloadedPartitionSize];

                Array.Copy(rawDatabase, headerOffset, partitionPayload, 0, downloadedPartitionSize);

                recordSubset = DecryptDynamicRecordSetFromEncryptedPayload(partitionPayload, decrypter, schema, partitionType);
                // Partitions of the same type are joined in download order. Payloads of 3 and then
                // 2 records of one type give a single array of 5.
                if (resultSet.ContainsKey(partitionType))
                {
                    List<IDynamicRecord> subsetWithAppendedData = new List<IDynamicRecord>(resultSet[partitionType]);
                    subsetWithAppendedData.AddRange(recordSubset);
                    resultSet[partitionType] = subsetWithAppendedData.ToArray();
                }
                else
                {
                    resultSet.Add(partitionType, recordSubset);
                }

                // Skips the header and its payload to reach the next partition header.
                offset += recordSize + partitionPayload.Length;
            }
            // Reports 100 once, after the last partition, including for empty input, which returns
            // an empty dictionary.
            worker?.ReportProgress(100);
            return resultSet;
        }

        /// <summary>
        /// Downloads and decodes under the instance's ReceiverSchema, so it needs a connected
        /// instance, unlike the static extract methods.
        /// </summary>
        private Dictionary<ReceiverRecordType, IDynamicRecord[]> DoExportDatabase(uint receiverTimeSince, IDataDecrypter decrypter, BackgroundWorker worker)
        {
            if (decrypter == null)
                throw new PridanorException(Literals.ErrorMessage_DecrypterIsNull);

            Dictionary<ReceiverRecordType, IDynamicRecord[]> resultSet;

            // Paired with EndLargeTask in the finally block, so the task is ended even when the
            // download or decoding throws.
            this.BeginLargeTask(2);

            try
            {
                byte[] rawDatabase = DoExportRawDatabase(receiverTimeSince, worker);
                resultSet = DoExtractRecordsFromRawDatabase(rawDatabase, decrypter, this.ReceiverSchema, worker);
            }
            finally
            {
                EndLargeTask();
            }
            return resultSet;
        }

        /// <summary>
        /// Gets all possible Record types received on Com port
        /// </summary>
        /// <returns></returns>
        public ReceiverRecordType[] GetAllReceiverRecordTypes()
        {
            // Reads partition information only if it is not already held. The record types are the
            // keys of _partitionOffsets: an empty map gives an empty array, and a map still null
            // after reading throws.
            if (!HavePartitionInformation())
                ReadPartitionInformation();

            // ReSharper disable once PossibleNullReferenceException,PossibleUnintendedReferenceComparison
            if (_partitionOffsets == null)
                throw new PridanorException(Literals.ErrorMessage_PartitionInformationHasNotBeenRead);

            // ReSharper disable once PossibleNullReferenceException
            return _partitionOffsets.Count == 0 ? new ReceiverRecordType[] { } : _partitionOffsets.Keys.ToArray();
        }

    }
}
