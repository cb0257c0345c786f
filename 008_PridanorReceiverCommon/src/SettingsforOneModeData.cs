using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Pridanor.Common.Data;

namespace Pridanor.Receiver.Common
{
	#region User Alarm Settings - Per Profile, Default, Hypo, Hyper
	/// <summary>
	/// Fields are laid out in declaration order with no padding, so the field order and sizes here
	/// are the byte image of one mode's settings. Reordering, resizing or adding a field changes
	/// every offset after it.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, Pack = 1 )]
	public struct SettingsforOneModeData
	{
		#region Types
		/// <summary>
		/// Bits 0x10 to 0x80 are not assigned; the predictive-low bit has no property here and is
		/// cleared only by the constructor.
		/// </summary>
		[FlagsAttribute]
		internal enum AlertFlags
		{
			LowAlarmEnabled = 0x1,
			HighAlarmEnabled = 0x2,
			RiseRateEnabled = 0x4,
			FallRateEnabled = 0x8,
			NoDataEnabled = 0x100,
			IsPredictiveLowEnabled = 0x200,
			LowAlarmReminderEnabled = 0x400,
			HighAlarmReminderEnabled = 0x800
		}
		#endregion Types

		#region Private Variables
		/// <summary>
		/// Only accessed through the Is...Enabled properties, so unrelated bits set in a raw value
		/// survive each property write.
		/// </summary>
		private UInt32 alertFlags;
		#endregion

		#region Public Variables
		/// <summary>
		/// The levels, snooze times and rates are stored as given, and nothing in this struct
		/// checks their range or whether the high level is above the low level.
		/// </summary>
		public UInt16 HighAlarmLevelValue;
		public UInt16 HighAlarmSnoozeTime;
		public UInt16 LowAlarmLevelValue;
		public UInt16 LowAlarmSnoozeTime;
		public byte RiseRateValue;
		public byte FallRateValue;
		public UInt16 NoDataAlarmSnoozeTime;
		/// <summary>
		/// Marshals the profile as a single unsigned byte, so its underlying values must fit in 0
		/// to 255 for the packed image to round-trip.
		/// </summary>
		[MarshalAs(UnmanagedType.U1)]
		public UserProfile CurrentUserProfile;
		#endregion

		#region Properties

		/// <summary>
		/// True if the high alarm is enabled.
		/// </summary>
		public bool IsHighAlarmEnabled
		{
			get
			{
				// The test is against zero rather than equality with the flag, so other bits set
				// in the word do not affect the result.
				return (this.alertFlags & (uint)AlertFlags.HighAlarmEnabled) != 0;
			}

			set
			{
				if (value)
				{
					this.alertFlags |= (uint)AlertFlags.HighAlarmEnabled;
				}
				else
				{
					this.alertFlags &= ~(uint)AlertFlags.HighAlarmEnabled;
				}
			}
		}

		/// <summary>
		/// True if the high alarm reminder is enabled.
		/// </summary>
		public bool IsHighAlarmReminderEnabled
		{
			get
			{
				return (this.alertFlags & (UInt32)AlertFlags.HighAlarmReminderEnabled) != 0;
			}

			set
			{
				if (value == false)
				{
					this.alertFlags &= ~(UInt32)AlertFlags.HighAlarmReminderEnabled;
				}
				else
				{
					this.alertFlags |= (UInt32)AlertFlags.HighAlarmReminderEnabled;
				}
			}
		}

		/// <summary>
		/// True if the low alarm is enabled.
		/// </summary>
		public bool IsLowAlarmEnabled
		{
			get
			{
				return (this.alertFlags & (UInt32)AlertFlags.LowAlarmEnabled) != 0;
			}

			set
			{
				if (value == false)
				{
					this.alertFlags &= ~(UInt32)AlertFlags.LowAlarmEnabled;
				}
				else
				{
					this.alertFlags |= (UInt32)AlertFlags.LowAlarmEnabled;
				}
			}
		}

		/// <summary>
		/// True if the low alarm reminder is enabled.
		/// </summary>
		public bool IsLowAlarmReminderEnabled
		{
			get
			{
				return (this.alertFlags & (UInt32)AlertFlags.LowAlarmReminderEnabled) != 0;
			}

			set
			{
				if (value == false)
				{
					this.alertFlags &= ~(UInt32)AlertFlags.LowAlarmReminderEnabled;
				}
				else
				{
					this.alertFlags |= (UInt32)AlertFlags.LowAlarmReminderEnabled;
				}
			}
		}

		/// <summary>
		/// True if the rise rate alarm is enabled.
		/// </summary>
		public bool IsRiseRateAlarmEnabled
		{
			get
			{
				return (this.alertFlags & (UInt32)AlertFlags.RiseRateEnabled) != 0;
			}

			set
			{
				if (value == false)
				{
					this.alertFlags &= ~(UInt32)AlertFlags.RiseRateEnabled;
				}
				else
				{
					this.alertFlags |= (UInt32)AlertFlags.RiseRateEnabled;
				}
			}
		}

		/// <summary>
		/// True if the fall rate alarm is enabled.
		/// </summary>
		public bool IsFallRateAlarmEnabled
		{
			get
			{
				return (this.alertFlags & (UInt32)AlertFlags.FallRateEnabled) != 0;
			}

			set
			{
				if (value == false)
				{
					this.alertFlags &= ~(UInt32)AlertFlags.FallRateEnabled;
				}
				else
				{
					this.alertFlags |= (UInt32)AlertFlags.FallRateEnabled;
				}
			}
		}

		/// <summary>
		/// True if the no data alarm is enabled.
		/// </summary>
		public bool IsNoDataAlarmEnabled
		{
			get
			{
				return (this.alertFlags & (UInt32)AlertFlags.NoDataEnabled) != 0;
			}

			set
			{
				if (value == false)
				{
					this.alertFlags &= ~(UInt32)AlertFlags.NoDataEnabled;
				}
				else
				{
					this.alertFlags |= (UInt32)AlertFlags.NoDataEnabled;
				}
			}
		}

		#endregion
		/// <summary>
		/// constructor for the mode data structure.  Sets all default values for this structure.
		/// </summary>
		/// <param name="isHighEnabled">bool value that enables the HighAlarmEnabled property</param>
		/// <param name="highLevel">ushort value for the high alarm level</param>
		/// <param name="highSnoozeTime">ushort value for the high alarm snooze time in minutes</param>
		/// <param name="isLowEnabled">bool value that enables the LowAlarmEnabled property</param>
		/// <param name="lowLevel">ushort value for the low alarm level</param>
		/// <param name="lowSnoozeTime">ushort value for the low alarm snooze time in minutes</param>
		/// <param name="isRiseRateEnabled">bool value that enables the RiseRateAlarmEnabled property</param>
		/// <param name="riseRate">byte value that specifies the rise rate value preset.</param>
		/// <param name="isFallRateEnabled">bool value that enables the FallRateAlarmEnabled property</param>
		/// <param name="fallRate">byte value that specifies the fall rate value preset.</param>
		/// <param name="isNoDataEnabled">bool value that enables the NoDataAlarmEnabled property</param>
		/// <param name="noDataSnoozeTime">ushort value for the no data snooze time value preset</param>
		public SettingsforOneModeData(bool isHighEnabled, UInt16 highLevel, UInt16 highSnoozeTime,
			bool isLowEnabled, UInt16 lowLevel, UInt16 lowSnoozeTime, bool isRiseRateEnabled, byte riseRate,
			bool isFallRateEnabled, byte fallRate, bool isNoDataEnabled, UInt16 noDataSnoozeTime, UserProfile profile)
			: this()
		{
			// Cleared before the setters run, because each setter changes only its own bit and
			// would otherwise keep leftover bits. The predictive-low and both reminder bits
			// therefore start off.
			this.alertFlags = 0;

			// Each setter touches one bit with OR to set or AND-NOT to clear. For example, with
			// flags at 0x5, enabling high gives 0x7 and disabling low then gives 0x6.
			this.IsHighAlarmEnabled = isHighEnabled;
			this.HighAlarmLevelValue = highLevel;
			this.HighAlarmSnoozeTime = highSnoozeTime;

			this.IsLowAlarmEnabled = isLowEnabled;
			this.LowAlarmLevelValue = lowLevel;
			this.LowAlarmSnoozeTime = lowSnoozeTime;

			this.IsRiseRateAlarmEnabled = isRiseRateEnabled;
			this.RiseRateValue = riseRate;

			this.IsFallRateAlarmEnabled = isFallRateEnabled;
			this.FallRateValue = fallRate;

			this.IsNoDataAlarmEnabled = isNoDataEnabled;
			this.NoDataAlarmSnoozeTime = noDataSnoozeTime;

			this.CurrentUserProfile = profile;
		}
	}
	#endregion
}
