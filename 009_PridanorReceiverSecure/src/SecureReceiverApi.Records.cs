using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using Pridanor.Receiver.Secure.Enumerations;
using Pridanor.Receiver.Secure.Schema;

namespace Pridanor.Receiver.Secure
{
    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        private static void DoReportProgress(BackgroundWorker worker, int progress, string message)
        {
            if (worker != null)
            {
                worker.ReportProgress(progress, message);
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Writes the receiver's system time.
        /// </summary>
        /// <param name="systemTime">The system time.</param>
        public void WriteSystemTime(DateTime systemTime)
        {
            uint time = ReceiverApiHelpers.ConvertDateTimeToReceiverTime(systemTime);
            byte[] payload = SendCommand(ReceiverCommand.WriteSystemTime, Timeout, time);
            ReceiverApiHelpers.VerifyPayloadLength(0, payload.Length);
        }

        

        /// <summary>
        /// Reads the receiver times.  Returns a record of information about the 
        /// receivers idea of what the date time is as well as the uptime and clock time
        /// </summary>
        /// <returns>IDynaamicRecord.  The specifics of what the record contains depends upon
        /// the receiver generation and can be determined using the DescribeRecord method.</returns>
        public IDynamicRecord ReadReceiverTimes()
        {
            byte[] payload = SendCommand(ReceiverCommand.ReadReceiverTimes, Timeout);
            VerifyRecordPayloadLength(WellKnownRecordNames.ReceiverTimes, payload);
            return ReceiverSchema.CreateRecordFromPayload(WellKnownRecordNames.ReceiverTimes, payload);
        }

        /// <summary>
        /// Verifies the length of the record payload matches the expected record in the
        /// current schema.
        /// </summary>
        /// <param name="wellKnownRecordName">Name of the well known record.</param>
        /// <param name="payload">The payload.</param>
        /// <exception cref="System.ArgumentNullException">payload - Payload cannot be null (Nothing in Visual Basic)</exception>
        /// <exception cref="Pridanor.Receiver.Secure.PridanorException"></exception>
        private void VerifyRecordPayloadLength(string wellKnownRecordName, byte[] payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload", Local.Payload_cannot_be_null__Nothing_in_Visual_Basic_);
            }

            int expectedSize = GetWellKnownRecordSize(wellKnownRecordName);

            if (expectedSize != payload.Length)
            {
                throw new PridanorException(string.Format(CultureInfo.CurrentCulture, Local.The_receiver_returned_0_bytes__whereas_1, payload.Length, expectedSize));
            }
        }

        /// <summary>
        /// Writes the system display time.
        /// </summary>
        /// <param name="time">The time.</param>
        public void WriteDisplayTime(DateTime time)
        {
            uint receiverTime = ReceiverApiHelpers.ConvertDateTimeToReceiverTime(time);
            byte[] payload = SendCommand(ReceiverCommand.WriteDisplayTime, Timeout, receiverTime);
            ReceiverApiHelpers.VerifyPayloadLength(0, payload.Length);
        }

        /// <summary>
        /// Reads the Bluetooth address of the receivers BTLE device.
        /// </summary>
        /// <returns>System.String.</returns>
        public string ReadBleAddress()
        {
            byte[] payload = SendCommand(ReceiverCommand.ReadBleAddress, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(30, payload.Length);

            return ReceiverApiHelpers.BytesToAsciiString(payload);
        }

        /// <summary>
        /// Describes the record.
        /// </summary>
        /// <param name="recordId">The record identifier.</param>
        /// <returns>System.String.</returns>
        public string DescribeRecord(ReceiverRecordType recordId)
        {
            string recordName = MetadataTools.ReceiverRecordTypeToWellKnownRecordName(recordId);
            IStructureElement metaData = ReceiverSchema[recordName];
            return DoDescribeRecord(metaData, 0);
        }

        /// <summary>
        /// Describes the record.
        /// </summary>
        /// <param name="recordName">Name of the record.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public string DescribeRecord(string recordName)
        {
            return DoDescribeRecord(recordName);
        }

        /// <summary>
        /// Describes the enumeration.
        /// </summary>
        /// <param name="enumName">Name of the enum.</param>
        /// <returns>System.String.</returns>
        public string DescribeEnumeration(string enumName)
        {
            return DoDescribeEnumeration(enumName);
        }

        /// <summary>
        /// Does the describe enumeration.
        /// </summary>
        /// <param name="enumName">Name of the enum.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="System.ArgumentException">Must provide a record name</exception>
        private string DoDescribeEnumeration(string enumName)
        {
            if (!string.IsNullOrEmpty(enumName))
            {
                return ReceiverSchema.GetEnumerationDefinition(enumName).Describe(0);
            }

            throw new ArgumentException(Local.Must_provide_a_record_name, Local.enumName);
        }

        /// <summary>
        /// Does the describe record.
        /// </summary>
        /// <param name="recordName">Name of the record.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private string DoDescribeRecord(string recordName)
        {
            if (!string.IsNullOrEmpty(recordName))
            {
                return DoDescribeRecord(ReceiverSchema[recordName], 0);
            }

            throw new ArgumentException(Local.Must_provide_a_record_name, Local.recordName);
        }

        /// <summary>
        /// Does the describe record.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="indentationLevel">The indentation level.</param>
        /// <returns>System.String.</returns>
        internal static string DoDescribeRecord(IStructureElement metadata, int indentationLevel)
        {
            string start = Tab + Environment.NewLine + metadata.Name + Local.Has_the_following_subfields_;
            string subFields = Environment.NewLine + ReceiverApiHelpers.IndentText(((IDescribable)metadata).Describe(0), indentationLevel + 1);
            string end = Environment.NewLine + Tab;

            return start + subFields + end;
        }

        /// <summary>
        /// Creates an empty record of the specified record name.
        /// </summary>
        /// <param name="recordName">Name of the record.</param>
        /// <returns>IDynamicRecord.</returns>
        public IDynamicRecord CreateEmptyRecord(string recordName)
        {
            VerifyAuthenticatedMode();
            return ReceiverSchema.CreateEmptyRecord(recordName);
        }


        /// <summary>
        /// Creates an empty record.
        /// </summary>
        /// <param name="recordType">Type of the record.</param>
        /// <returns>IDynamicRecord.</returns>
        public IDynamicRecord CreateEmptyRecord(ReceiverRecordType recordType)
        {
            VerifyAuthenticatedMode();
            string recordName = MetadataTools.ReceiverRecordTypeToWellKnownRecordName(recordType);
            return ReceiverSchema.CreateEmptyRecord(recordName);
        }

        /// <summary>
        /// Creates the enumeration value indicating a null, or unknown, value.
        /// </summary>
        /// <param name="enumerationName">Name of the enumeration.</param>
        /// <returns>DynamicEnumeration.</returns>
        public DynamicEnumeration CreateEnumeration(string enumerationName)
        {
            VerifyAuthenticatedMode();
            return ReceiverSchema.CreateEnumeration(enumerationName);
        }

        /// <summary>
        /// Creates an enumeration object with the specified value.
        /// </summary>
        /// <param name="enumerationName">Name of the enumeration.</param>
        /// <param name="value">The value.</param>
        /// <returns>DynamicEnumeration.</returns>
        public DynamicEnumeration CreateEnumeration(string enumerationName, int value)
        {
            VerifyAuthenticatedMode();
            return ReceiverSchema.CreateEnumeration(enumerationName, value);
        }

        /// <summary>
        /// Creates an enumeration object with the specified value.
        /// </summary>
        /// <param name="enumerationName">Name of the enumeration.</param>
        /// <param name="value">The value.</param>
        /// <returns>DynamicEnumeration.</returns>
        public DynamicEnumeration CreateEnumeration(string enumerationName, string value)
        {
            VerifyAuthenticatedMode();
            return ReceiverSchema.CreateEnumeration(enumerationName, value);
        }

        /// <summary>
        /// Reads a record with the specified identifier.
        /// </summary>
        /// <param name="receiverRecordType">Type of the receiver record.</param>
        /// <param name="index">The index of the record to read.</param>
        /// <returns>IDynamicRecord.</returns>
        public IDynamicRecord ReadRecord(ReceiverRecordType receiverRecordType, int index)
        {
            VerifyAuthenticatedMode();
            VerifyHaveSchema();

            string wellKnownRecordName = MetadataTools.ReceiverRecordTypeToWellKnownRecordName(receiverRecordType);
            RecordDefinition metaData = ReceiverSchema[wellKnownRecordName.ToLower()];

            byte[] rawData = SendCommand(ReceiverCommand.ReadDatabaseRecord, Timeout, (byte)receiverRecordType, (uint)index);

            return DynamicRecord.Create(metaData, rawData, 0);
        }

        /// <summary>
        /// Reads the last record of the specified record type.
        /// </summary>
        /// <param name="recordType">Type of the record.</param>
        /// <returns>IDynamicRecord.</returns>
        public IDynamicRecord ReadLastRecord(ReceiverRecordType recordType)
        {
            VerifyAuthenticatedMode();
            VerifyHaveSchema();

            // Get the range of records that the receiver has stored in memory
            IDynamicRecord rangeInformation = GetRecordRange(recordType);

            // If we have no records in memory we need to return null.
            if (RecordRangeToRecordCount(rangeInformation) == 0)
            {
                return null;
            }

            // Now we know the which index to read, so just read the last record and return it.
            return ReadRecord(recordType, (int)Convert.ToUInt32(rangeInformation[WellKnownRecordFieldNames.RecordRangeLastRecord]));
        }

        /// <summary>
        /// Reads the header information from the receiver.
        /// </summary>
        /// <returns>IDynamicRecord.</returns>
        public IDynamicRecord ReadDatabaseHeader()
        {
            VerifyAuthenticatedMode();
            byte[] rawData = SendCommand(ReceiverCommand.ReadDatabaseHeader, Timeout);
            return ReceiverSchema.CreateRecordFromPayload(WellKnownRecordNames.DatabaseHeader, rawData);
        }

        /// <summary>
        /// Gets the names of the sub fields for a particular record type.
        /// </summary>
        /// <param name="recordName">Name of the record.</param>
        /// <returns>System.String[].</returns>
        /// <exception cref="System.ArgumentException">Must provide a record name</exception>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "This method could take a while to return (hit the receiver) so we make it a method rather than a property")]
        public string[] GetWellKnownRecordFieldNames(string recordName)
        {
            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException(Local.Must_provide_a_record_name);
            }

            return ReceiverSchema[recordName].GetSubNames();
        }

        /// <summary>
        /// Writes the specified database record.
        /// </summary>
        /// <param name="record">The record.</param>
        public void WriteDatabaseRecord(IDynamicRecord record)
        {
            SendCommand(ReceiverCommand.WriteDatabaseRecord, Timeout, (byte)record.RecordId, record.GetData());
        }

        /// <summary>
        /// Gets the name of the first receiver port if one of the ports has not been initialized.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <exception cref="Pridanor.Receiver.Secure.PridanorException"></exception>
        private static string GetFirstReceiverPort()
        {
            string[] receiverPorts = UsbSerialPort.FindReceiverPorts();

            if (receiverPorts.Length == 0)
            {
                throw new PridanorException(Local.No_receivers_found);
            }

            return receiverPorts[0];
        }

        /// <summary>
        /// Sets the time the receiver should wait before re-alerting the user.
        /// </summary>
        /// <param name="alertTime">The time.</param>
        public void SetReAlertTime(TimeSpan alertTime)
        {
            byte[] data = SendCommand(ReceiverCommand.SetReAlertTime, Timeout, checked((byte)alertTime.TotalSeconds));
            ReceiverApiHelpers.VerifyPayloadLength(0, data.Length);
        }

        /// <summary>
        /// Gets the alert status.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public byte[] GetAlertStatus()
        {
            return SendCommand(ReceiverCommand.GetAlertStatus, Timeout);
        }

        /// <summary>
        /// Reads the firmware status.
        /// </summary>
        /// <returns>FirmwareStatus</returns>
        public FirmwareStatus ReadFirmwareStatus()
        {
            byte[] rawData = SendCommand(ReceiverCommand.ReadFirmwareStatus, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(1, rawData.Length);
            return (FirmwareStatus)rawData[0];
        }

        /// <summary>
        /// Sets whether sleep mode is on or not
        /// </summary>
        /// <param name="state">the new sleep mode state</param>
        public void SetSleepModeState(bool state)
        {
            byte[] data = SendCommand(ReceiverCommand.SetSleepModeState, Timeout, (byte)(state ? 1 : 0));
            ReceiverApiHelpers.VerifyPayloadLength(0, data.Length);
        }

        /// <summary>
        /// Writes the specified record directly to flash.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <exception cref="System.ArgumentException">offset - Offset must be a multiple of 4</exception>
        /// <exception cref="System.ArgumentNullException">data</exception>
        public void WriteToFlashDirectly(IDynamicEnumeration area, byte[] data, int offset)
        {
            if (data != null)
            {
                if (offset % 4 != 0)
                {
                    throw new ArgumentException(Local.Offset_must_be_a_multiple_of_, Local.offset);
                }

                VerifyCorrectEnumerationName(area, EnumNames.FlashAreaId);

                byte[] responsePayload = SendCommand(ReceiverCommand.WriteToFlashDirectly,
                                                    Timeout,
                                                    area.ToByte(),
                                                    (uint)offset,
                                                    (ushort)data.Length,
                                                    data
                                                    );

                ReceiverApiHelpers.VerifyPayloadLength(0, responsePayload.Length);
            }
            else
            {
                throw new ArgumentNullException(Local.data);
            }
        }

        /// <summary>
        /// Returns the number of records for the specified record type that are on the receiver
        /// </summary>
        /// <param name="recordType">Type of the record.</param>
        /// <returns>System.Int32.</returns>
        public int GetRecordCount(ReceiverRecordType recordType)
        {
            IDynamicRecord rangeInformation = GetRecordRange(recordType);
            return RecordRangeToRecordCount(rangeInformation);
        }

        /// <summary>
        /// Determines whether there are any records of the specified record type in the receiver
        /// </summary>
        /// <param name="recordType">Type of the record.</param>
        /// <returns><c>true</c> if the receiver has record. of the specified type <c>false</c>.</returns>
        public bool HasRecords(ReceiverRecordType recordType)
        {
            return RecordRangeToRecordCount(GetRecordRange(recordType)) != 0;
        }

        /// <summary>
        /// Gets the record range for the specified record type.  This indicates the first, and last, record available
        /// in the receivers database.
        /// </summary>
        /// <param name="recordType">Type of the record.</param>
        /// <returns>IDynamicRecord.</returns>
        public IDynamicRecord GetRecordRange(ReceiverRecordType recordType)
        {
            byte[] rawData = SendCommand(ReceiverCommand.ReadDatabaseRecordRange, Timeout, (byte)recordType);
            VerifyRecordPayloadLength(WellKnownRecordNames.RecordRange, rawData);

            return ReceiverSchema.CreateRecordFromPayload(WellKnownRecordNames.RecordRange, rawData);
        }
    }
}
