/*
 * Holds one receiver user-settings record as a byte-packed value type whose fields mirror the
 * record's binary layout. The layout includes timestamps, the transmitter id, separate day-mode
 * and night-mode alarm thresholds and snooze times, and the automatic night-mode schedule. Twenty
 * on/off settings share one private 32-bit word, and each boolean property reads or writes a
 * single bit of it. The unprefixed alarm properties return the day-mode fields, so a caller using
 * them sees day settings only. The record also reports its type, the CRC it carries, its marshaled
 * size and its two timestamps converted through ReceiverTools.
 */
using System;
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
	/// <summary>
	/// With sequential layout and Pack = 1, fields sit in declaration order with no padding, so the
	/// field list defines every byte offset. Reordering, inserting or retyping a field shifts all
	/// later offsets and changes RecordSize. The enum-typed fields take the size of their declared
	/// underlying types.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct ReceiverSettingRecord4 : IGenericReceiverRecord
	{
		/// <summary>
		/// These raw second counts are only turned into DateTime values by SystemTimeStamp and
		/// DisplayTimeStamp.
		/// </summary>
		public uint SystemSeconds;
		public uint DisplaySeconds;
		/// <summary>
		/// The offsets are stored as signed values, and no member here applies them to the
		/// timestamps.
		/// </summary>
		public int SystemTimeOffset;
		public int DisplayTimeOffset;

		public uint TransmitterId;

		/// <summary>
		/// Each settings bit lives here, at the position DataFlags assigns it. Because the field is
		/// private, the word is only reachable through the boolean properties.
		/// </summary>
		private uint _dataFlags;

		/// <summary>
		/// Alarm levels are signed 16-bit values, while the matching snooze times are unsigned
		/// 16-bit.
		/// </summary>
		public short DayModeHighAlarmLevelValue;
		public ushort DayModeHighAlarmSnoozeTime;
		public short DayModeLowAlarmLevelValue;
		public ushort DayModeLowAlarmSnoozeTime;
		/// <summary>
		/// Rates are single unsigned bytes, limited to 0 to 255.
		/// </summary>
		public byte DayModeRiseRateValue;
		public byte DayModeFallRateValue;
		public ushort DayModeOutOfRangeAlarmSnoozeTime;

		public LanguageType Language;
		public UserProfile DayModeUserProfile;

        public SetUpWizardState CurrentSetUpWizardState;

		/// <summary>
		/// The night-mode schedule is stored as separate hour and minute bytes, and nothing in this
		/// struct checks their ranges.
		/// </summary>
		public byte AutoNightModeStartHour;
		public byte AutoNightModeStartMinute;
		public byte AutoNightModeEndHour;
		public byte AutoNightModeEndMinute;

		public short NightModeHighAlarmLevelValue;
		public ushort NightModeHighAlarmSnoozeTime;
		public short NightModeLowAlarmLevelValue;
		public ushort NightModeLowAlarmSnoozeTime;

		public byte NightModeRiseRateValue;
		public byte NightModeFallRateValue;
		public ushort NightModeOutofRangeAlarmSnoozeTime;

		public UserProfile NightModeUserProfile;

		/// <summary>
		/// As the last field, the CRC occupies the final two bytes of the record. RecordedCrc
		/// returns it as stored, and no member computes or checks it.
		/// </summary>
		public ushort m_crc;

		#region Bitmask flags

		/// <summary>
		/// Each member is a distinct single bit, and together they fill bits 0 through 19. Setters
		/// touch only their own bit, so bit 3 and bits 20 to 31, which have no property, keep
		/// whatever value was read.
		/// </summary>
		private enum DataFlags : uint
		{
			Blinded = 0x00000001,
			TwentyFourHourTime = 0x00000002,
			ManufacturingMode = 0x00000004,
			UnusedFlag = 0x00000008,
			DayModeLowAlarmEnabled = 0x00000010,
			DayModeHighAlarmEnabled = 0x00000020,
			DayModeRiseRateEnabled = 0x00000040,
			DayModeFallRateEnabled = 0x00000080,
			DayModeOutOfRangeEnabled = 0x00000100,
			TimeLossOccurred = 0x00000200,
            DayModeLowAlarmReminderEnabled = 0x00000400,
		    DayModeHighAlarmReminderEnabled = 0x00000800,
            AutoNightModeEnabled = 0x00001000,
            NightModeLowAlarmEnabled = 0x00002000,
            NightModeHighAlarmEnabled = 0x00004000,
            NightModeOutOfRangeEnabled = 0x00008000,
            NightModeLowAlarmReminderEnabled = 0x00010000,
            NightModeHighAlarmReminderEnabled = 0x00020000,
            NightModeRiseRateEnabled = 0x00040000,
            NightModeFallRateEnabled = 0x00080000
        }

		#endregion

		/// <summary>
		/// The getter masks out one bit and compares with zero. The setter ORs the bit in or ANDs
		/// with its complement, leaving every other bit unchanged. For example, with flags 0x31,
		/// setting false gives 0x31 &amp; ~0x1 = 0x30.
		/// </summary>
		public bool IsBlinded
		{
			get { return (_dataFlags & (uint)DataFlags.Blinded) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.Blinded;
				else
					_dataFlags &= ~(uint)DataFlags.Blinded;
			}
		}

		/// <summary>
		/// The day-mode out-of-range setting is bit 0x100, which is distinct from the night-mode
		/// bit 0x8000 below.
		/// </summary>
		public bool IsDayModeOutOfRangeAlarmEnabled
		{
			get
			{
				return (_dataFlags & (uint)DataFlags.DayModeOutOfRangeEnabled) > 0;
			}
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeOutOfRangeEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeOutOfRangeEnabled;

			}
		}

		/// <summary>
		/// This bit is independent of the day-mode out-of-range bit, so both modes can be enabled
		/// or disabled separately.
		/// </summary>
		public bool IsNightModeOutOfRangeAlarmEnabled
		{
			get
			{
				return (_dataFlags & (uint)DataFlags.NightModeOutOfRangeEnabled) > 0;
			}
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.NightModeOutOfRangeEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.NightModeOutOfRangeEnabled;
			}
		}

		public bool IsDayModeHighAlarmEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.DayModeHighAlarmEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeHighAlarmEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeHighAlarmEnabled;
			}
		}

		public bool IsNightModeHighAlarmEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.NightModeHighAlarmEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.NightModeHighAlarmEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.NightModeHighAlarmEnabled;
			}
		}

        /// <summary>
        /// Day and night rise-rate settings use separate bits, 0x40 and 0x40000.
        /// </summary>
        public bool IsDayModeRiseRateAlarmEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.DayModeRiseRateEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.DayModeRiseRateEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.DayModeRiseRateEnabled;
            }
        }

	    public bool IsNightModeRiseRateAlarmEnabled
	    {
            get { return (_dataFlags & (uint)DataFlags.NightModeRiseRateEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.NightModeRiseRateEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.NightModeRiseRateEnabled;
            }
        }

        public bool IsDayModeFallRateAlarmEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.DayModeFallRateEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.DayModeFallRateEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.DayModeFallRateEnabled;
            }
        }

        public bool IsNightModeFallRateAlarmEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.NightModeFallRateEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.NightModeFallRateEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.NightModeFallRateEnabled;
            }
        }

        public bool IsDayModeLowAlarmEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.DayModeLowAlarmEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.DayModeLowAlarmEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.DayModeLowAlarmEnabled;
            }
        }

        public bool IsNightModeLowAlarmEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.NightModeLowAlarmEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.NightModeLowAlarmEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.NightModeLowAlarmEnabled;
            }
        }

        /// <summary>
        /// Reminder bits are separate from the alarm-enable bits, so a reminder can be set while
        /// its alarm bit is clear.
        /// </summary>
        public bool IsDayModeLowAlarmReminderEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.DayModeLowAlarmReminderEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.DayModeLowAlarmReminderEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.DayModeLowAlarmReminderEnabled;
            }
        }

        public bool IsNightModeLowAlarmReminderEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.NightModeLowAlarmReminderEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.NightModeLowAlarmReminderEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.NightModeLowAlarmReminderEnabled;
            }
        }

        public bool IsDayModeHighAlarmReminderEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.DayModeHighAlarmReminderEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.DayModeHighAlarmReminderEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.DayModeHighAlarmReminderEnabled;
            }
        }

        public bool IsNightModeHighAlarmReminderEnabled
        {
            get { return (_dataFlags & (uint)DataFlags.NightModeHighAlarmReminderEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.NightModeHighAlarmReminderEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.NightModeHighAlarmReminderEnabled;
            }
        }

	    /// <summary>
	    /// This bit only records whether automatic night mode is on. The schedule itself is in the
	    /// AutoNightMode hour and minute fields.
	    /// </summary>
	    public bool IsAutoNightModeEnabled
	    {
            get { return (_dataFlags & (uint)DataFlags.AutoNightModeEnabled) > 0; }
            set
            {
                if (value)
                    _dataFlags |= (uint)DataFlags.AutoNightModeEnabled;
                else
                    _dataFlags &= ~(uint)DataFlags.AutoNightModeEnabled;
            }
        }
        
        public bool IsManufacturingMode
		{
			get { return (_dataFlags & (uint)DataFlags.ManufacturingMode) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.ManufacturingMode;
				else
					_dataFlags &= ~(uint)DataFlags.ManufacturingMode;
			}
		}

		public bool IsTwentyFourHourTime
		{
			get { return (_dataFlags & (uint)DataFlags.TwentyFourHourTime) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.TwentyFourHourTime;
				else
					_dataFlags &= ~(uint)DataFlags.TwentyFourHourTime;
			}
		}

		/// <summary>
		/// This flag can be both read and cleared, like the others, so writing false removes a
		/// previously recorded time loss.
		/// </summary>
		public bool TimeLossOccurred
		{
			get { return (_dataFlags & (uint)DataFlags.TimeLossOccurred) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.TimeLossOccurred;
				else
					_dataFlags &= ~(uint)DataFlags.TimeLossOccurred;
			}
		}

		/// <summary>
		/// The unprefixed getters always return day-mode fields, whatever IsAutoNightModeEnabled
		/// holds. Night-mode values are reachable only through the NightMode fields.
		/// </summary>
		public short HighAlarmLevelValue
		{
			get { return DayModeHighAlarmLevelValue; }
		}

		public ushort HighAlarmSnoozeTime
		{
			get { return DayModeHighAlarmSnoozeTime; }
		}

		public short LowAlarmLevelValue
		{
			get { return DayModeLowAlarmLevelValue; }
		}

		public ushort LowAlarmSnoozeTime
		{
			get { return DayModeLowAlarmSnoozeTime; }
		}

		/// <summary>
		/// The byte rate is widened to short, so a stored 200 reads as 200 and the result is never
		/// negative.
		/// </summary>
		public short RiseRateValue
		{
			get { return DayModeRiseRateValue; }
		}

		public short FallRateValue
		{
			get { return DayModeFallRateValue; }
		}

		public ushort OutOfRangeAlarmSnoozeTime
		{
			get { return DayModeOutOfRangeAlarmSnoozeTime; }
		}

		public UserProfile CurrentUserProfile
		{
			get { return DayModeUserProfile; }
		}

		/// <summary>
		/// This property aliases the same bit as IsDayModeOutOfRangeAlarmEnabled, so setting either
		/// one changes what the other reads. The properties below alias their day-mode counterparts
		/// in the same way.
		/// </summary>
		public bool IsOutOfRangeAlarmEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.DayModeOutOfRangeEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeOutOfRangeEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeOutOfRangeEnabled;
			}
		}

		public bool IsHighAlarmEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.DayModeHighAlarmEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeHighAlarmEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeHighAlarmEnabled;
			}
		}

		public bool IsRiseRateAlarmEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.DayModeRiseRateEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeRiseRateEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeRiseRateEnabled;
			}
		}

		public bool IsFallRateAlarmEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.DayModeFallRateEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeFallRateEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeFallRateEnabled;
			}
		}

		public bool IsLowAlarmEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.DayModeLowAlarmEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeLowAlarmEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeLowAlarmEnabled;
			}
		}

		public bool IsLowAlarmReminderEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.DayModeLowAlarmReminderEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeLowAlarmReminderEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeLowAlarmReminderEnabled;
			}
		}

		public bool IsHighAlarmReminderEnabled
		{
			get { return (_dataFlags & (uint)DataFlags.DayModeHighAlarmReminderEnabled) > 0; }
			set
			{
				if (value)
					_dataFlags |= (uint)DataFlags.DayModeHighAlarmReminderEnabled;
				else
					_dataFlags &= ~(uint)DataFlags.DayModeHighAlarmReminderEnabled;
			}
		}

		/// <summary>
		/// The record type is a constant and does not depend on the field contents.
		/// </summary>
		public ReceiverRecordType RecordType
		{
			get { return ReceiverRecordType.UserSettingData; }
		}

		public ushort RecordedCrc
		{
			get { return m_crc; }
		}

		/// <summary>
		/// Marshal.SizeOf returns the unmanaged size given by the packed layout, which is the plain
		/// sum of the field sizes because Pack = 1 leaves no padding.
		/// </summary>
		public int RecordSize
		{
			get { return Marshal.SizeOf(this); }
		}

		/// <summary>
		/// Conversion is delegated to ReceiverTools and uses only the raw seconds. SystemTimeOffset
		/// is not passed in.
		/// </summary>
		public DateTime SystemTimeStamp
		{
			get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); }
		}

		/// <summary>
		/// DisplayTimeOffset is likewise not applied here, so the result depends only on
		/// DisplaySeconds.
		/// </summary>
		public DateTime DisplayTimeStamp
		{
			get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); }
		}
	}
}
