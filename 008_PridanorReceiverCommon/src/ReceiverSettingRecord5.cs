/*
 * Describes one receiver settings record as a packed, fixed-layout struct, so it can be marshaled
 * to and from a raw byte buffer field by field. It holds clock counters and offsets, a transmitter
 * id, alarm levels, snooze times and a 32-bit flag word. Boolean properties each read, set or
 * clear one bit of that word. The record type, stored CRC, marshaled size and converted timestamps
 * are exposed as read-only properties.
 */
using System;
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
	/// <summary>
	/// Pack = 1 removes padding, so each field's declared order and size fix its byte offset;
	/// reordering or resizing a field shifts every later field and changes RecordSize.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct ReceiverSettingRecord5 : IGenericReceiverRecord
	{
		private enum DataFlags
		{
			Blinded = 0x1,
			TwentyFourHourTime = 0x2,
			ManufacturingMode = 0x4,
			AdvancedMode = 0x8,
			LowAlarmEnabled = 0x10,
			HighAlarmEnabled = 0x20,
			RiseRateEnabled = 0x40,
			FallRateEnabled = 0x80,
			OutOfRangeEnabled = 0x100,
			TimeLossOccurred = 0x200,
			IsPredictiveLowEnabled = 0x400,
			ShareEnabled = 0x800,
			OobExperienceEnabled = 0x1000,
			NoReadingsEnabled = 0x2000,
			ScreenLockEnabled = 0x4000
		}

		public uint SystemSeconds;

		public uint DisplaySeconds;

		public int SystemTimeOffset;

		public int DisplayTimeOffset;

		/// <summary>
		/// Marshaled as exactly 6 inline bytes rather than a reference; a default-constructed
		/// record leaves this array null.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[] TransmitterId;

		/// <summary>
		/// Backing word for all the Is... flag properties below; each property owns one bit, for
		/// example 0x100 for the out-of-range alarm.
		/// </summary>
		private uint m_dataFlags;

		public short HighAlarmLevelValue;

		public ushort HighAlarmSnoozeTime;

		public short LowAlarmLevelValue;

		public ushort LowAlarmSnoozeTime;

		public short RiseRateValue;

		public short FallRateValue;

		public ushort OutOfRangeAlarmSnoozeTime;

		public LanguageType Language;

		public UserProfile CurrentUserProfile;

		public SetUpWizardState CurrentSetUpWizardState;

		public ushort PredictiveLowAlarmSnoozeTime;

		public byte BrightnessValue;

		public byte Reserved_3;

		/// <summary>
		/// Reported unchanged by RecordedCrc; nothing in this struct computes or checks it.
		/// </summary>
		public ushort m_crc;

		public bool IsBlinded
		{
			get
			{
				return (m_dataFlags & 1) != 0;
			}
			set
			{
				// Setting ORs the bit in and clearing ANDs with its complement, so no other flag
				// in the word changes.
				if (value)
				{
					m_dataFlags |= 1u;
				}
				else
				{
					// 4294967294u is 0xFFFFFFFE, i.e. ~1u, which drops bit 0 and keeps the other
					// 31 bits.
					m_dataFlags &= 4294967294u;
				}
			}
		}

		public bool IsOutOfRangeAlarmEnabled
		{
			get
			{
				return (m_dataFlags & 0x100) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 256u;
				}
				else
				{
					// 4294967039u is 0xFFFFFEFF, i.e. ~0x100u, clearing only the out-of-range bit.
					m_dataFlags &= 4294967039u;
				}
			}
		}

		public bool IsFallRateAlarmEnabled
		{
			get
			{
				return (m_dataFlags & 0x80) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 128u;
				}
				else
				{
					m_dataFlags &= 4294967167u;
				}
			}
		}

		public bool IsNoReadingsAlarmEnabled
		{
			get
			{
				return (m_dataFlags & 0x2000) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 8192u;
				}
				else
				{
					// 4294959103u is 0xFFFFDFFF, i.e. ~0x2000u, clearing only the no-readings bit.
					m_dataFlags &= 4294959103u;
				}
			}
		}

		public bool IsRiseRateAlarmEnabled
		{
			get
			{
				return (m_dataFlags & 0x40) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 64u;
				}
				else
				{
					m_dataFlags &= 4294967231u;
				}
			}
		}

		public bool IsHighAlarmEnabled
		{
			get
			{
				return (m_dataFlags & 0x20) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 32u;
				}
				else
				{
					m_dataFlags &= 4294967263u;
				}
			}
		}

		public bool IsLowAlarmEnabled
		{
			get
			{
				return (m_dataFlags & 0x10) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 16u;
				}
				else
				{
					m_dataFlags &= 4294967279u;
				}
			}
		}

		public bool IsManufacturingMode
		{
			get
			{
				return (m_dataFlags & 4) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 4u;
				}
				else
				{
					m_dataFlags &= 4294967291u;
				}
			}
		}

		public bool IsTwentyFourHourTime
		{
			get
			{
				return (m_dataFlags & 2) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 2u;
				}
				else
				{
					m_dataFlags &= 4294967293u;
				}
			}
		}

		public bool TimeLossOccurred
		{
			get
			{
				return (m_dataFlags & 0x200) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 512u;
				}
				else
				{
					m_dataFlags &= 4294966783u;
				}
			}
		}

		public bool IsPredictiveLowEnabled
		{
			get
			{
				return (m_dataFlags & 0x400) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 1024u;
				}
				else
				{
					m_dataFlags &= 4294966271u;
				}
			}
		}

		public bool IsAdvancedMode
		{
			get
			{
				return (m_dataFlags & 8) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 8u;
				}
				else
				{
					m_dataFlags &= 4294967287u;
				}
			}
		}

		public bool IsShareEnabled
		{
			get
			{
				return (m_dataFlags & 0x800) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 2048u;
				}
				else
				{
					m_dataFlags &= 4294965247u;
				}
			}
		}

		public bool IsOobExperienceEnabled
		{
			get
			{
				return (m_dataFlags & 0x1000) != 0;
			}
			set
			{
				if (value)
				{
					m_dataFlags |= 4096u;
				}
				else
				{
					m_dataFlags &= 4294963199u;
				}
			}
		}

		/// <summary>
		/// Fixed value, the same for every instance whatever its fields hold.
		/// </summary>
		public ReceiverRecordType RecordType => ReceiverRecordType.UserSettingData;

		public ushort RecordedCrc => m_crc;

		/// <summary>
		/// The marshaler derives this from the packed layout using a boxed copy of this value,
		/// counting the six TransmitterId bytes inline rather than an array reference.
		/// </summary>
		public int RecordSize => Marshal.SizeOf(this);

		/// <summary>
		/// Both timestamps are computed on each read from the raw second counters, so setting
		/// SystemSeconds or DisplaySeconds changes them directly.
		/// </summary>
		public DateTime SystemTimeStamp => ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds);

		public DateTime DisplayTimeStamp => ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds);
	}
}
