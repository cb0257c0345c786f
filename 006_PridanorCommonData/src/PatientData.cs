/*
 * Plain data holders for what a receiver records: glucose and meter readings, sensor sessions,
 * display-time offsets, blinded-mode changes and the device itself. Every class carries a
 * DeviceId, and most pair the receiver's internal clock time with the display time shown to the
 * user. Only MeterData derives a value, shifting its meter time by that record's display offset.
 */
using System;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// One sensor glucose reading (mg/dL).
    /// </summary>
    public class GlucoseData
    {
        public GlucoseData()
        {
        }

        /// <summary>
        /// Copies the five fields from the struct one by one; the parameterless constructor instead
        /// leaves every property at its default.
        /// </summary>
        public GlucoseData(GlucoseDataStruct glucoseDataStruct)
        {
            this.DeviceId = glucoseDataStruct.DeviceId;
            this.RecordNumber = glucoseDataStruct.RecordNumber;
            this.InternalTime = glucoseDataStruct.InternalTime;
            this.DisplayTime = glucoseDataStruct.DisplayTime;
            this.Value = glucoseDataStruct.Value;
        }

        public Guid DeviceId { get; set; }

        public uint RecordNumber { get; set; }

        public DateTime InternalTime { get; set; }

        public DateTime DisplayTime { get; set; }

        public int Value { get; set; }
    }

    /// <summary>
    /// One meter (fingerstick) glucose value entered on a receiver.
    /// </summary>
    public class MeterData
    {
        public Guid DeviceId { get; set; }

        public uint RecordNumber { get; set; }

        public DateTime InternalTime { get; set; }

        public DateTime DisplayTime { get; set; }

        public DateTime MeterTime { get; set; }

        /// <summary>
        /// The meter time moved by the record's display offset (DisplayTime - InternalTime).
        /// </summary>
        public DateTime MeterDisplayTime
        {
            // Example: InternalTime 08:00 and DisplayTime 09:30 give an offset of +1:30, so a
            // MeterTime of 07:45 displays as 09:15. A DisplayTime earlier than InternalTime gives
            // a negative offset and moves the meter time back.
            get { return this.MeterTime + (this.DisplayTime - this.InternalTime); }
        }

        public int Value { get; set; }
    }

    /// <summary>
    /// The start and finish of a sensor session, each given both in the receiver's internal clock
    /// and in display time.
    /// </summary>
    public class SensorSessionData
    {
        public Guid DeviceId { get; set; }

        public DateTime StartInternalTime { get; set; }

        public DateTime StartDisplayTime { get; set; }

        public DateTime FinishInternalTime { get; set; }

        public DateTime FinishDisplayTime { get; set; }
    }

    public class TimeOffsetData
    {
        public Guid DeviceId { get; set; }

        public uint RecordNumber { get; set; }

        public DateTime InternalTime { get; set; }

        public TimeSpan DisplayOffset { get; set; }
    }

    /// <summary>
    /// A change of a receiver to or from blinded mode (blinded data are not shown to the patient).
    /// </summary>
    public class BlindTransitionData
    {
        public Guid DeviceId { get; set; }

        public DateTime InternalTime { get; set; }

        public DateTime DisplayTime { get; set; }

        public bool IsBlinded { get; set; }
    }

    public class DeviceInformation
    {
        public Guid Id { get; set; }

        public Guid DeviceId { get; set; }

        public string SerialNumber { get; set; }

        public string KindOfDevice { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string DatabaseVersion { get; set; }

        public bool IsActive { get; set; }

        public DateTimeOffset DateCreated { get; set; }

        public DateTimeOffset DateModified { get; set; }
    }
}
