/*
 * Holds one receiver settings record as a packed, fixed-order struct that matches a binary layout.
 * Alarm levels, snooze times, rates and profile values are plain fields. Twelve on/off options
 * share the 32-bit m_flags word, and each is read or written through its own bool property that
 * tests, sets or clears a single bit. The stored CRC, the record type, the marshalled size and
 * converted time stamps are exposed for the IGenericReceiverRecord interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
  /// <summary>
  /// Pack = 1 keeps fields in declaration order with no padding bytes between them, so the struct's
  /// byte image and the RecordSize value follow this field list exactly; reordering or retyping any
  /// field changes both.
  /// </summary>
  [StructLayout (LayoutKind.Sequential, Pack = 1)]
  public struct ReceiverSettingRecord3 : IGenericReceiverRecord
  {
    public uint SystemSeconds;
    public uint DisplaySeconds;
    public int SystemTimeOffset;
    public int DisplayTimeOffset;
    public uint TransmitterId;
    /// <summary>
    /// Bit field behind all the Is... properties and TimeLossOccurred; the bit values used there
    /// match the DataFlags members below.
    /// </summary>
    private uint m_flags;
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
    public Byte Reserved_0;
    public Byte Reserved_1;
    public Byte Reserved_2;
    public Byte Reserved_3;
    /// <summary>
    /// CRC as carried in the record; RecordedCrc returns it unchanged, and nothing in this struct
    /// computes or checks it.
    /// </summary>
    public UInt16 m_crc;

    private enum DataFlags : uint
    {
      Blinded = 1,
      TwentyFourHourTime = 2,
      ManufacturingMode = 4,
      AdvancedMode = 8,
      LowAlarmEnabled = 16, // 0x00000010
      HighAlarmEnabled = 32, // 0x00000020
      RiseRateEnabled = 64, // 0x00000040
      FallRateEnabled = 128, // 0x00000080
      OutOfRangeEnabled = 256, // 0x00000100
      TimeLossOccurred = 512, // 0x00000200
      IsPredictiveLowEnabled = 1024, // 0x00000400
      ShareEnabled = 2048, // 0x00000800
    }

    public bool IsBlinded
    {
      get
      {
        // Example: with m_flags = 0x101, the mask leaves 1, so IsBlinded is true while
        // IsFallRateAlarmEnabled (bit 128) is false.
        return ((uint) this.m_flags & 1U) > 0U;
      }
      set
      {
        if (value)
          this.m_flags |= 1U;
        else
          this.m_flags &= 4294967294U;
      }
    }

    public bool IsOutOfRangeAlarmEnabled
    {
      get
      {
        // The cast to int does not change the result, because 256 is below the sign bit and the
        // masked value is either 0 or 256.
        return ((int) this.m_flags & 256) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 256U;
        else
          this.m_flags &= 4294967039U;
      }
    }

    public bool IsFallRateAlarmEnabled
    {
      get
      {
        return ((int) this.m_flags & 128) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 128U;
        else
          this.m_flags &= 4294967167U;
      }
    }

    public bool IsRiseRateAlarmEnabled
    {
      get
      {
        return ((int) this.m_flags & 64) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 64U;
        else
          this.m_flags &= 4294967231U;
      }
    }

    public bool IsHighAlarmEnabled
    {
      get
      {
        return ((int) this.m_flags & 32) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 32U;
        else
          this.m_flags &= 4294967263U;
      }
    }

    public bool IsLowAlarmEnabled
    {
      get
      {
        return ((int) this.m_flags & 16) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 16U;
        else
          this.m_flags &= 4294967279U;
      }
    }

    public bool IsAdvancedMode
    {
      get
      {
        return ((int) this.m_flags & 8) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 8U;
        else
          this.m_flags &= 4294967287U;
      }
    }

    public bool IsManufacturingMode
    {
      get
      {
        return ((int) this.m_flags & 4) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 4U;
        else
          this.m_flags &= 4294967291U;
      }
    }

    public bool IsTwentyFourHourTime
    {
      get
      {
        return ((int) this.m_flags & 2) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 2U;
        else
          this.m_flags &= 4294967293U;
      }
    }

    public bool IsPredictiveLowEnabled
    {
      get
      {
        return ((int) this.m_flags & 1024) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 1024U;
        else
          this.m_flags &= 4294966271U;
      }
    }

    public bool IsShareEnabled
    {
      get
      {
        return ((int) this.m_flags & 2048) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 2048U;
        else
          this.m_flags &= 4294965247U;
      }
    }

    public bool TimeLossOccurred
    {
      get
      {
        return ((int) this.m_flags & 512) != 0;
      }
      set
      {
        if (value)
          this.m_flags |= 512U;
        else
          this.m_flags &= 4294966783U;
      }
    }

    public ReceiverRecordType RecordType
    {
      get
      {
        // Fixed for this struct, whatever its field contents.
        return ReceiverRecordType.UserSettingData;
      }
    }

    public ushort RecordedCrc
    {
      get
      {
        return this.m_crc;
      }
    }

    public int RecordSize
    {
      get
      {
        // Boxes the struct and returns its unmanaged size under the packed sequential layout, not
        // the managed size.
        return Marshal.SizeOf ((object) this);
      }
    }

    public DateTime SystemTimeStamp
    {
      get
      {
        // SystemSeconds and DisplaySeconds go through the same ReceiverTools conversion, so any
        // difference between the two stamps comes only from the stored seconds.
        return ReceiverTools.ConvertReceiverTimeToDateTime (this.SystemSeconds);
      }
    }

    public DateTime DisplayTimeStamp
    {
      get
      {
        return ReceiverTools.ConvertReceiverTimeToDateTime (this.DisplaySeconds);
      }
    }
  }
}
