using System;
using System.Text;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Conversions between the receiver's binary forms and .NET values.
    /// </summary>
    public static class ReceiverTools
    {
        /// <summary>
        /// The 32 characters of a transmitter code, each worth 5 bits of the transmitter number.
        /// </summary>
        private const string TransmitterCodeCharacters = "0123456789ABCDEFGHJKLMNPQRSTUVWX";

        public static DateTime ConvertReceiverTimeToDateTime(uint receiverTime)
        {
            return ReceiverValues.ReceiverBaseDateTime.AddSeconds(receiverTime);
        }

        public static uint ConvertDateTimeToReceiverTime(DateTime time)
        {
            if (time < ReceiverValues.ReceiverBaseDateTime)
            {
                throw new PridaNorException(string.Format("Unable to convert a time before {0} to receiver time.", ReceiverValues.ReceiverBaseDateTime));
            }
            return Convert.ToUInt32((time - ReceiverValues.ReceiverBaseDateTime).TotalSeconds);
        }

        /// <summary>
        /// The transmitter number of a transmitter code: 5 bits for each character, the first character highest.
        /// </summary>
        /// <param name="transmitterCode">The code; trailing zero characters are ignored.</param>
        /// <param name="throwIfInvalid">Throw on a character that is not part of a code, else return 0.</param>
        public static uint ConvertTransmitterCodeToNumber(string transmitterCode, bool throwIfInvalid)
        {
            uint number = 0;
            foreach (char character in (transmitterCode ?? string.Empty).TrimEnd('\0').ToUpperInvariant())
            {
                int value = TransmitterCodeCharacters.IndexOf(character);
                if (value < 0)
                {
                    if (throwIfInvalid)
                    {
                        throw new PridaNorException(string.Format("'{0}' is not a valid transmitter code.", transmitterCode));
                    }
                    return 0;
                }
                number = (number << 5) | (uint)value;
            }
            return number;
        }

        /// <summary>
        /// The XML text a parameter record holds: ASCII, up to the first zero byte.
        /// </summary>
        public static string ConvertBytesToXmlText(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            int length = Array.IndexOf(bytes, (byte)0);
            return Encoding.ASCII.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }

        /// <summary>
        /// Reads the record structure of a record type and revision from the data at offset.
        /// </summary>
        public static object DatabaseRecordFactory(ReceiverRecordType recordType, int recordRevision, byte[] data, int offset)
        {
            Type structure = null;
            switch (recordType)
            {
                case ReceiverRecordType.EGVData:
                    switch (recordRevision)
                    {
                        case ReceiverEGVRecord.Revision1_Gen2:
                        case ReceiverEGVRecord.Revision2_G4_1:
                            structure = typeof(ReceiverEGVRecord);
                            break;
                        case ReceiverEGVRecord3.Revision3_G4_2:
                            structure = typeof(ReceiverEGVRecord3);
                            break;
                        case ReceiverEGVRecord4.Revision4_G5:
                            structure = typeof(ReceiverEGVRecord4);
                            break;
                        case ReceiverEGVRecord5.Revision5_G6:
                            structure = typeof(ReceiverEGVRecord5);
                            break;
                    }
                    break;
                case ReceiverRecordType.InsertionTime:
                    structure = recordRevision == 1 ? typeof(ReceiverInsertionTimeRecord) : recordRevision == 2 ? typeof(ReceiverInsertionTimeRecord2) : null;
                    break;
                case ReceiverRecordType.ManufacturingData:
                    structure = typeof(ReceiverManufacturingParameterRecord);
                    break;
                case ReceiverRecordType.PcSoftwareParameter:
                    structure = typeof(ReceiverPCParameterRecord);
                    break;
                case ReceiverRecordType.TransmitterInfoData:
                    structure = typeof(TransmitterInfoData);
                    break;
                case ReceiverRecordType.TransmitterPrivateData:
                    structure = typeof(ReceiverTransmitterPrivateDataRecord);
                    break;
            }
            if (structure == null)
            {
                throw new PridaNorException(string.Format("The record revision {0} is not supported for a record type of {1}", recordRevision, recordType));
            }
            return DataTools.ConvertBytesToObject(data, offset, structure);
        }
    }

    public static class ReceiverValues
    {
        /// <summary>
        /// Receiver times are seconds since this time.
        /// </summary>
        public static readonly DateTime ReceiverBaseDateTime = new DateTime(2009, 1, 1);

        /// <summary>
        /// Minutes between two transmitter readings.
        /// </summary>
        public const int TransmitterIntervalMinutes = 5;
    }

    /// <summary>
    /// Names of record properties (also the attribute names of their XML) and XML node names.
    /// </summary>
    internal static class HResources
    {
        internal const string NodeName_EgvReceiverRecord = "EgvRecord";
        internal const string Property_AlgorithmStatus = "AlgorithmStatus";
        internal const string Property_DeltaTime = "DeltaTime";
        internal const string Property_DisplayTime = "DisplayTime";
        internal const string Property_EGVDisplayTime = "EGVDisplayTime";
        internal const string Property_EgvSystemTimeSeconds = "EgvSystemTimeSeconds";
        internal const string Property_EgvTransmitterTimeSeconds = "EgvTransmitterTimeSeconds";
        internal const string Property_FilteredRate = "FilteredRate";
        internal const string Property_GapCount = "GapCount";
        internal const string Property_GlucoseValue = "GlucoseValue";
        internal const string Property_IsBackfilled = "IsBackfilled";
        internal const string Property_IsDisplayOnly = "IsDisplayOnly";
        internal const string Property_IsFromBGProcessingOnTx = "IsFromBGProcessingOnTx";
        internal const string Property_IsImmediateMatch = "IsImmediateMatch";
        internal const string Property_NoiseMode = "NoiseMode";
        internal const string Property_ProjectedGlucoseValue = "ProjectedGlucoseValue";
        internal const string Property_RecordNumber = "RecordNumber";
        internal const string Property_RecordRevision = "RecordRevision";
        internal const string Property_RecordType = "RecordType";
        internal const string Property_SystemTime = "SystemTime";
        internal const string Property_TransmitterId = "TransmitterId";
        internal const string Property_TrendArrow = "TrendArrow";
    }

    /// <summary>
    /// Message texts: the text as given (the messages are in English only).
    /// </summary>
    internal static class R
    {
        internal static string _(string text)
        {
            return text;
        }
    }

    /// <summary>
    /// Plain stand-in for the code's hidden-string helper pztjes.bd7qy2r: it decodes nothing and
    /// returns its first argument unchanged.
    /// </summary>
    internal static class pztjes
    {
        internal static string bd7qy2r(string text, string key, int a, int b)
        {
            return text;
        }
    }
}
