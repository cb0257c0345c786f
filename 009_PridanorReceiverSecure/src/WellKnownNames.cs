/*
 * Holds the string names used to look up records, header fields, enumerations and schema XML
 * attributes, plus small internal helpers that mostly forward to ReceiverApiHelpers.
 * WellKnownRecordNames.IsWellKnownRecordName finds its names by reflecting over its own public
 * static fields, so adding a public static field there adds it to the checked set. MetadataTools
 * turns a ReceiverRecordType into a record name through the enum member's name. XmlNodeExtensions
 * exposes the attribute readers as extension methods on XmlNode.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using Pridanor.Receiver.Secure.Enumerations;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Names of the records (and the fields of the display test record) the library reads and writes 
    /// through the receiver schema. The database record names are those of <see cref="ReceiverRecordType"/>.
    /// </summary>
    public static class WellKnownRecordNames
    {
        /// <summary>
        /// These names must match the ReceiverRecordType member spellings, because MetadataTools
        /// builds record names from the enum with ToString.
        /// </summary>
        public const string ManufacturingInformation = "ManufacturingInformation";
        public const string EgvData = "EgvData";
        public const string SessionInformation = "SessionInformation";
        public const string CalibrationInformation = "CalibrationInformation";
        public const string UserEventData = "UserEventData";
        public const string ReceiverSettingData = "ReceiverSettingData";
        public const string TransmitterInformation = "TransmitterInformation";
        public const string TransmitterPrivateData = "TransmitterPrivateData";
        public const string TransmitterManifestAndEncryptionData = "TransmitterManifestAndEncryptionData";
        public const string ScreenDisplayData = "ScreenDisplayData";
        public const string BleConnectionPersistentData = "BleConnectionPersistentData";
        public const string ReceiverUpgrade = "ReceiverUpgrade";
        public const string AlarmStateInformation = "AlarmStateInformation";
        public const string ReceiverTime = "ReceiverTime";
        public const string ReceiverResetEvent = "ReceiverResetEvent";
        public const string ReceiverLogInformation = "ReceiverLogInformation";
        public const string ErrorCodeLog = "ErrorCodeLog";
        public const string BatteryChargeLevel = "BatteryChargeLevel";
        public const string UsbConnectionEvent = "UsbConnectionEvent";
        public const string HardwareFault = "HardwareFault";

        /// <summary>
        /// These names are not produced from ReceiverRecordType, so they can only be reached
        /// through these constants or a literal string.
        /// </summary>
        public const string DatabaseHeader = "DatabaseHeader";
        public const string PartitionInfo = "PartitionInfo";
        public const string RecordRange = "RecordRange";
        public const string ReceiverTimes = "ReceiverTimes";
        public const string HeaderDownloadDatabasePartitionSince = "HeaderDownloadDatabasePartitionSince";
        public const string TransmitterId = "TransmitterId";
        public const string ButtonState = "ButtonState";
        public const string ScreenState = "ScreenState";
        public const string ScreenBufferPixel = "ScreenBufferPixel";
        public const string ScreenBufferRowHeader = "ScreenBufferRowHeader";
        public const string SoundBuffer = "SoundBuffer";
        public const string BleTraceHeader = "BleTraceHeader";
        public const string BleTraceRecord = "BleTraceRecord";
        public const string CgmTraceHeader = "CgmTraceHeader";
        public const string CgmTraceRecord = "CgmTraceRecord";
        /// <summary>
        /// IsWellKnownRecordName scans every public static field, so these field names also pass as
        /// record names; for example "Color" returns true.
        /// </summary>
        public const string DisplayTest = "DisplayTest";
        public const string Color = "Color";
        public const string AreaBlockedOut = "AreaBlockedOut";
        public const string X = "X";
        public const string Y = "Y";
        public const string BlockedOutAreaWidth = "BlockedOutAreaWidth";
        public const string BlockedOutAreaHeight = "BlockedOutAreaHeight";

        /// <summary>
        /// Whether the name (any letter case) is one of the names above.
        /// </summary>
        public static bool IsWellKnownRecordName(string recordName)
        {
            // A null or empty name returns false without reflecting. GetFields with Public and
            // Static also returns const fields, and GetValue(null) reads their values. The
            // reflection runs again on every call. The (string) cast means any public static field
            // added to this class must be a string, or this cast throws InvalidCastException.
            return !string.IsNullOrEmpty(recordName) && typeof(WellKnownRecordNames)
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .Any(field => ReceiverApiHelpers.EqualStringsIgnoreCase((string)field.GetValue(null), recordName));
        }
    }

    /// <summary>
    /// Field names of the header that precedes each partition of a downloaded database.
    /// </summary>
    public static class WellKnownFieldNames
    {
        /// <summary>
        /// These two names are matched against fields of the partition header, not against record
        /// names.
        /// </summary>
        public const string Size = "Size";
        public const string Partition = "Partition";
    }

    /// <summary>
    /// Names of the schema enumerations the library uses, and of the firmware header attributes holding the versions.
    /// </summary>
    public static class EnumNames
    {
        public const string AlarmSoundId = "AlarmSoundId";
        public const string AlertType = "AlertType";
        public const string BrightnessLevel = "BrightnessLevel";
        public const string ButtonId = "ButtonId";
        public const string ButtonPressState = "ButtonPressState";
        public const string ButtonStatusSource = "ButtonStatusSource";
        public const string CommandState = "CommandState";
        public const string FaultCode = "FaultCode";
        public const string FlashAreaId = "FlashAreaId";
        public const string GlucoseUnit = "GlucoseUnit";
        public const string ImageID = "ImageID";
        public const string LcdDisplayColor = "LcdDisplayColor";
        public const string LogLevel = "LogLevel";
        public const string PowerMode = "PowerMode";
        public const string ScreenId = "ScreenId";
        public const string ThreadId = "ThreadId";
        public const string ToneId = "ToneId";
        public const string UsbChargingState = "UsbChargingState";
        public const string VibratorTestType = "VibratorTestType";
        public const string VolumeLevel = "VolumeLevel";
        /// <summary>
        /// These constant names differ from their values: SwVersion holds "SoftwareVersion" and
        /// ElementSwVersion holds "FirmwareVersion". Matching must use the value.
        /// </summary>
        public const string SwVersion = "SoftwareVersion";
        public const string ElementSwVersion = "FirmwareVersion";
    }

    /// <summary>
    /// Value names of schema enumerations the library uses.
    /// </summary>
    public static class EnumValueNames
    {
        /// <summary>
        /// Each nested class carries the same name as its EnumNames entry and groups that
        /// enumeration's value names.
        /// </summary>
        public static class PowerMode
        {
            public const string Storage = "Storage";
        }
    }

    /// <summary>
    /// Attribute names and type prefixes of the schema XML elements.
    /// </summary>
    internal static class ElementAttribute
    {
        /// <summary>
        /// The constant names do not match the attributes they hold. Name reads "Type", StructName
        /// reads "Name" and Active reads "DependentValue".
        /// </summary>
        internal const string Name = "Type";
        internal const string StructName = "Name";
        internal const string StructTypename = "TypeName";
        internal const string StructLength = "Size";
        internal const string DependentField = "DependentField";
        internal const string Active = "DependentValue";
        internal const string Dim = "Dim";
        /// <summary>
        /// Both prefixes end in a colon and are part of the type string itself.
        /// </summary>
        internal const string BasicStructPrefix = "Struct:";
        internal const string BasicUnionPrefix = "Union:";
    }

    internal static class MetadataTools
    {
        internal static string ReceiverRecordTypeToWellKnownRecordName(ReceiverRecordType recordType)
        {
            // IsDefined rejects integers cast to the enum that match no member. MaxValue is a
            // defined member, so it needs its own test to be rejected too.
            if (!Enum.IsDefined(typeof(ReceiverRecordType), recordType) || recordType == ReceiverRecordType.MaxValue)
            {
                throw new PridanorException(PridanorExceptionStrings.UnknownPartition);
            }
            // For a defined value, ToString returns the member's name, which is the record name.
            return recordType.ToString();
        }

        internal static bool IsWellKnownRecordName(string recordName)
        {
            // Forwards unchanged, so the rules are the same as WellKnownRecordNames, including the
            // empty and any-case handling.
            return WellKnownRecordNames.IsWellKnownRecordName(recordName);
        }

        internal static bool IsNumericType(Type type)
        {
            return ReceiverApiHelpers.IsNumericType(type);
        }

        internal static string FormatArrayDimensions(int[] dimensions)
        {
            // Each dimension becomes a bracketed number and the results are joined in order. For
            // example, {3, 4} gives "[3][4]" and an empty array gives an empty string. A null
            // array throws ArgumentNullException from Select.
            return string.Concat(dimensions.Select(dimension => "[" + dimension + "]"));
        }
    }

    internal static class XmlNodeExtensions
    {
        /// <summary>
        /// Lets callers write node.GetXmlAttributeAsString(...). The mustExist flag and its
        /// handling are passed straight to ReceiverApiHelpers.
        /// </summary>
        internal static string GetXmlAttributeAsString(this XmlNode node, string attributeName, bool mustExist)
        {
            return ReceiverApiHelpers.GetXmlAttributeAsString(node, attributeName, mustExist);
        }

        /// <summary>
        /// defaultValue is 0 unless the caller gives one, and it is passed on unchanged together
        /// with mustExist.
        /// </summary>
        internal static int GetXmlAttributeAsInteger(this XmlNode node, string attributeName, bool mustExist, int defaultValue = 0)
        {
            return ReceiverApiHelpers.GetXmlAttributeAsInteger(node, attributeName, mustExist, defaultValue);
        }
    }
}
