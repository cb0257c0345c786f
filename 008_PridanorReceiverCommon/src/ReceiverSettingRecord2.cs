/*
 * Defines a byte-packed receiver user-settings record that holds raw second counters, time
 * offsets, a transmitter id, alarm levels and snooze times, notification types, a 32-bit flag word
 * and a stored CRC. With sequential layout and no padding, the order of the fields is the binary
 * format, and RecordSize reports its length. Each boolean setting is one bit of the private Data
 * word: its property reads or changes only that bit and leaves the others alone. RecordType is
 * fixed, and the two timestamp properties pass the raw counters to ReceiverTools for conversion.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Pridanor.Common;

namespace Pridanor.Receiver.Common
{
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Object is a dictionary key.  Arithmetic comparisons are undesirable and can produce misleading results.")]
    [SuppressMessage("Microsoft.Usage", "CA2218:OverrideGetHashCodeOnOverridingEquals", Justification = "Object is a dictionary key")]
    [SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverridingValueTypeEquals", Justification = "Object is a dictionary key.  Arithmetic comparisons are undesirable and can produce misleading results.")]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverSettingRecord2 : IGenericReceiverRecord
    {
        /// <summary>
        /// Each member is one distinct bit, from bit 0 to bit 9 of Data, so flags combine without
        /// overlap; for example, Blinded plus HighAlarmEnabled gives 1 | 32 = 33. The setters never
        /// touch bits 10 to 31.
        /// </summary>
        enum DataFlags : uint
        {
            Blinded                 = (1 << 0),
            TwentyFourHourTime      = (1 << 1),
            ManufacturingMode       = (1 << 2),
            AdvancedMode            = (1 << 3),
            LowAlarmEnabled         = (1 << 4),
            HighAlarmEnabled        = (1 << 5),
            RiseRateEnabled         = (1 << 6),
            FallRateEnabled         = (1 << 7),
            OutOfRangeEnabled       = (1 << 8),
            SetUpWizardEnabled      = (1 << 9)
        }

        public uint SystemSeconds;
        public uint DisplaySeconds;
        /// <summary>
        /// The offsets are signed, so unlike the second counters above they can hold negative
        /// values.
        /// </summary>
        public int SystemTimeOffset;
        public int DisplayTimeOffset;
        public uint TransmitterId;

        /// <summary>
        /// Data is private, so only the Is... properties below read or write it; its four bytes
        /// still sit in the layout between TransmitterId and HighAlarmLevelValue.
        /// </summary>
        uint Data;

        public short HighAlarmLevelValue;
        public ushort HighAlarmSnoozeTime;
        public short LowAlarmLevelValue;
        public ushort LowAlarmSnoozeTime;
        public short RiseRateValue;
        public short FallRateValue;
        public ushort OutOfRangeAlarmSnoozeTime;
        public LanguageType Language;
        public VibrateType HighAlarmNotification;
        public VibrateType LowAlarmNotification;
        public VibrateType RiseRateAlarmNotification;
        public VibrateType FallRateAlarmNotification;
        public VibrateType OutOfRangeAlarmNotificationType;
        public VibrateType OtherAlarmNotificationType;

        public bool IsSetUpWizardEnabled
        {
            // Masks out every bit except the wizard bit, so the result is true whatever the other
            // flags hold.
            get { return (Data & (uint)DataFlags.SetUpWizardEnabled) != 0; }
            set
            {
                // OR sets the bit and AND with the complement clears it; both are idempotent, so
                // with Data = 0x21, clearing the wizard bit (0x200) leaves 0x21 unchanged.
                if (value)
                    Data |= (uint)DataFlags.SetUpWizardEnabled;
                else
                    Data &= ~((uint)DataFlags.SetUpWizardEnabled);
            }
        }

        public bool IsBlinded
        {
            get { return (Data & (uint)DataFlags.Blinded) != 0; }
            set
            {
                if (value)
                    Data |= (uint)DataFlags.Blinded;
                else
                    Data &= ~((uint)DataFlags.Blinded);
            }
        }

        public bool IsOutOfRangeAlarmEnabled
        {
            get { return (Data & (uint)DataFlags.OutOfRangeEnabled) != 0; }
            set
            {
                if (value)
                    Data |= (uint)DataFlags.OutOfRangeEnabled;
                else
                    Data &= ~((uint)DataFlags.OutOfRangeEnabled);
            }
        }

        public bool IsFallRateAlarmEnabled
        {
            get { return (Data & (uint)DataFlags.FallRateEnabled) != 0; }
            set
            {
                if (value)
                    Data |= (uint)DataFlags.FallRateEnabled;
                else
                    Data &= ~((uint)DataFlags.FallRateEnabled);
            }
        }

        public bool IsRiseRateAlarmEnabled
        {
            get { return (Data & (uint)DataFlags.RiseRateEnabled) != 0; }
            set
            {
                if (value)
                    Data |= (uint)DataFlags.RiseRateEnabled;
                else
                    Data &= ~((uint)DataFlags.RiseRateEnabled);
            }
        }

        public bool IsHighAlarmEnabled
        {
            get { return (Data & (uint)DataFlags.HighAlarmEnabled) != 0; }
            set
            {
                if (value)
                    Data |= (uint)DataFlags.HighAlarmEnabled;
                else
                    Data &= ~((uint)DataFlags.HighAlarmEnabled);
            }
        }
        public bool IsLowAlarmEnabled
        {
            get { return (Data & (uint)DataFlags.LowAlarmEnabled) != 0; }
            set
            {
                if (value)
                    Data |= (uint)DataFlags.LowAlarmEnabled;
                else
                    Data &= ~((uint)DataFlags.LowAlarmEnabled);
            }
        }

        public bool IsAdvancedMode
        {
            get { return (Data & (uint)DataFlags.AdvancedMode) != 0; }
            set
            {
                // Same pattern as the other flags: only bit 3 changes, so setting advanced mode
                // keeps alarm and display flags as they were.
                if (value) 
                    Data |= (uint)DataFlags.AdvancedMode;
                else
                    Data &= ~((uint)DataFlags.AdvancedMode);
            }
        }

        public bool IsManufacturingMode
        {
            get { return (Data & (uint)DataFlags.ManufacturingMode) != 0; }
            set
            {
                if (value)
                    Data |= (uint)DataFlags.ManufacturingMode;
                else
                    Data &= ~((uint)DataFlags.ManufacturingMode);
            }
        }

        public bool IsTwentyFourHourTime
        {
            get { return (Data & (uint)DataFlags.TwentyFourHourTime) != 0; }
            set
            {
                if (value)
                    Data |= (uint)DataFlags.TwentyFourHourTime;
                else
                    Data &= ~((uint)DataFlags.TwentyFourHourTime);
            }
        }

        public ReceiverRecordType RecordType
        {
            // Constant for every instance, regardless of the field values, so it identifies the
            // record kind rather than describing its contents.
            get { return ReceiverRecordType.UserSettingData; }
        }

        /// <summary>
        /// Although it is declared after the properties, only fields take space, so this CRC
        /// directly follows OtherAlarmNotificationType as the last field in the layout.
        /// </summary>
        public ushort m_crc;
        /// <summary>
        /// Returns the stored value as it is; nothing here computes or checks a CRC over the other
        /// fields.
        /// </summary>
        public ushort RecordedCrc { get { return m_crc; } }

        public int RecordSize
        {
            // Marshal.SizeOf gives the unmanaged size of the packed layout, which is the sum of
            // the field sizes with no padding; it depends only on the type, not on the field
            // values.
            get { return Marshal.SizeOf(this); }
        }

        public DateTime SystemTimeStamp
        {
            // The raw unsigned SystemSeconds counter goes unchanged to ReceiverTools, which
            // defines the epoch and the conversion; DisplayTimeStamp does the same with
            // DisplaySeconds.
            get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); }
        }

        public DateTime DisplayTimeStamp
        {
            get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); }
        }
    }
}
