using Pridanor.Receiver.Secure;
using Pridanor.Receiver.Secure.Enumerations;
using System;

namespace Pridanor.Agent.Core.Fetch.Interfaces
{
    /// <summary>
    /// Wrapper over one secure receiver connection; disposing it ends the use of that connection.
    /// </summary>
    public interface IClaritySecureReceiverApi : IDisposable
    {
        /// <summary>
        /// Timeout used by calls that take no explicit timeout, such as the IsConnected overload
        /// without a TimeSpan.
        /// </summary>
        TimeSpan DefaultTimeout { get; }

        void Disconnect();

        IDynamicRecord ReadFirmwareHeader();
        bool ReadBlindedMode();
        void WriteBlindedMode(bool mode);
        IDynamicEnumeration ReadGlucoseUnit();
        IDynamicRecord ReadReceiverTimes();
        void WriteDisplayTime(DateTime time);
        void WriteSystemTime(DateTime time);
        string ReadTransmitterId();
        /// <summary>
        /// Checks if a specified recordtype has any records.
        /// </summary>
        bool HasRecords(ReceiverRecordType recordType);
        /// <summary>
        /// Returns an array of unique record types that the receiver knows about.
        /// </summary>
        ReceiverRecordType[] GetAllReceiverRecordTypes();
        /// <summary>
        /// Reads the receivers partition table, and checks for a record to see if it exists. The record will be checked against the first record of each applicable revision; only returns 0 if all revisions return 0 (no records)
        /// </summary>
        /// <param name="recordType">The name of the type of record you are requesting. See pridanor.common.dynamicdata.readranges.csv in the package folder to see which names are acceptable</param>
        int GetRecordCount(ReceiverRecordType recordType);
        bool IsConnected();
        bool IsConnected(TimeSpan timeout);
        /// <summary>
        /// Sends a raw command and returns the reply bytes; parameters are passed positionally, so
        /// their order must match what the command expects.
        /// </summary>
        byte[] SendCommand(ReceiverCommand command, TimeSpan timeout, params object[] parameters);
        void EraseDatabase();
        void WriteTransmitterId(string transmitterId);
        DynamicEnumeration CreateEnumeration(string name, string value);
        /// <summary>
        /// Authentication details reported by the attached receiver.
        /// </summary>
        IAuthenticationInformation DeviceAuthenticationInfo { get; }
        /// <summary>
        /// MGDL and MMOL are the two glucose unit values that ReadGlucoseUnit results can be
        /// compared against.
        /// </summary>
        IDynamicEnumeration MGDL { get; }
        IDynamicEnumeration MMOL { get; }
        bool AttachReceiver();
        byte[] ReadDatabaseHeaderBytes();
        string ReadFirmwareHeaderCompat();
        string ReadReceiverSerialNumber();
        DateTime ReadSystemTime();
        /// <summary>
        /// Performs a Raw Export similar to the Clarity 2.13 UI but does not add the standard (Clarity-style) header.
        /// NOTE: This downloads all the information after a particular date and will take ~15-20s typically
        /// </summary>
        /// <returns>A tuple containing the raw bytes for the blob & the last offset known (in case we want to do this in batches later)</returns>
        (byte[] rawPartition, int dataOffsetRead) ExportRawPartitionWithoutHeader(DateTime since, ReceiverRecordType recordId);
    }
}
