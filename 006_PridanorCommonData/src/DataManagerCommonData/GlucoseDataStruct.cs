/*
 * One device reading, keyed by device id and record number, with display and internal timestamps,
 * a 16-bit value and gap fields; sequential layout with Pack = 1 removes padding when the struct
 * is marshaled.
 */
using System;
using System.Xml.Serialization;

namespace Pridanor.Common.Data
{
  ////////////////////////////////////////////////////////////////////////////////

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
  public struct GlucoseDataStruct
  {
    public Guid DeviceId;
    public UInt32 RecordNumber;
    public DateTime DisplayTime;
    public DateTime InternalTime;
    public Int16 Value;
    public Int32 GapCount;
    public TimeSpan GapTimeSpan;
  }
}
