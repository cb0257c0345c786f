/*
 * Six typed wrappers, each over one XML element named by its Tag constant, expose a record's
 * fields as attributes through the XObject base's GetAttribute, GetAttributeAsEnum and
 * SetAttribute. The element holds all the state, and each property maps to an attribute of the
 * same name. Every class has the same three constructors: a new element in its own document, a new
 * element in a given owner document, or an existing element wrapped as it is. The meter, event,
 * sensor-session, time-offset and blind-transition records each carry a DeviceId, and so does
 * XDeviceInformation, while XA1cData has none. Only XDeviceInformation and XA1cData give a newly
 * created element a fresh Id.
 */
using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// The XML form of a MeterData record: a "MeterData" element.
    /// </summary>
    public class XMeterData : XObject
    {
        /// <summary>
        /// The element name that the two creating constructors pass to the base.
        /// </summary>
        public const string Tag = "MeterData";

        public XMeterData() : base(Tag)
        {
        }

        public XMeterData(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        /// <summary>
        /// Wraps an element obtained elsewhere as it stands; no attribute is added or checked.
        /// </summary>
        public XMeterData(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// Stored under the same attribute name and type as DeviceId in the other record classes
        /// here and in XDeviceInformation.
        /// </summary>
        public Guid DeviceId
        {
            get { return GetAttribute<Guid>("DeviceId"); }
            set { SetAttribute("DeviceId", value); }
        }

        /// <summary>
        /// Unsigned. XSensorSessionData and XBlindTransitionData have no RecordNumber attribute.
        /// </summary>
        public uint RecordNumber
        {
            get { return GetAttribute<uint>("RecordNumber"); }
            set { SetAttribute("RecordNumber", value); }
        }

        public DateTime InternalTime
        {
            get { return GetAttribute<DateTime>("InternalTime"); }
            set { SetAttribute("InternalTime", value); }
        }

        /// <summary>
        /// InternalTime, DisplayTime and MeterTime are three independent attributes. None is
        /// derived from another here, so setting one leaves the others unchanged.
        /// </summary>
        public DateTime DisplayTime
        {
            get { return GetAttribute<DateTime>("DisplayTime"); }
            set { SetAttribute("DisplayTime", value); }
        }

        public DateTime MeterTime
        {
            get { return GetAttribute<DateTime>("MeterTime"); }
            set { SetAttribute("MeterTime", value); }
        }

        /// <summary>
        /// An int, unlike the double Value of XA1cData.
        /// </summary>
        public int Value
        {
            get { return GetAttribute<int>("Value"); }
            set { SetAttribute("Value", value); }
        }
    }

    /// <summary>
    /// The XML form of a EventData record: a "EventData" element.
    /// </summary>
    public class XEventData : XObject
    {
        public const string Tag = "EventData";

        public XEventData() : base(Tag)
        {
        }

        public XEventData(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XEventData(XmlElement element) : base(element)
        {
        }

        public Guid DeviceId
        {
            get { return GetAttribute<Guid>("DeviceId"); }
            set { SetAttribute("DeviceId", value); }
        }

        public uint RecordNumber
        {
            get { return GetAttribute<uint>("RecordNumber"); }
            set { SetAttribute("RecordNumber", value); }
        }

        public DateTime InternalTime
        {
            get { return GetAttribute<DateTime>("InternalTime"); }
            set { SetAttribute("InternalTime", value); }
        }

        public DateTime DisplayTime
        {
            get { return GetAttribute<DateTime>("DisplayTime"); }
            set { SetAttribute("DisplayTime", value); }
        }

        public DateTime EventTime
        {
            get { return GetAttribute<DateTime>("EventTime"); }
            set { SetAttribute("EventTime", value); }
        }

        public EventData.EventType TypeOfEvent
        {
            // Uses the EventType enum nested in EventData and is read through GetAttributeAsEnum,
            // in the same way as Gender in XPatientInformation.
            get { return GetAttributeAsEnum<EventData.EventType>("TypeOfEvent"); }
            set { SetAttribute("TypeOfEvent", value); }
        }

        public int Value
        {
            get { return GetAttribute<int>("Value"); }
            set { SetAttribute("Value", value); }
        }
    }

    /// <summary>
    /// The XML form of a SensorSessionData record: a "SensorSessionData" element.
    /// </summary>
    public class XSensorSessionData : XObject
    {
        public const string Tag = "SensorSessionData";

        public XSensorSessionData() : base(Tag)
        {
        }

        public XSensorSessionData(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XSensorSessionData(XmlElement element) : base(element)
        {
        }

        public Guid DeviceId
        {
            get { return GetAttribute<Guid>("DeviceId"); }
            set { SetAttribute("DeviceId", value); }
        }

        /// <summary>
        /// A session is stored as two points, each with an internal and a display time, written as
        /// four independent attributes. Nothing here checks that the finish comes after the start.
        /// </summary>
        public DateTime StartInternalTime
        {
            get { return GetAttribute<DateTime>("StartInternalTime"); }
            set { SetAttribute("StartInternalTime", value); }
        }

        public DateTime StartDisplayTime
        {
            get { return GetAttribute<DateTime>("StartDisplayTime"); }
            set { SetAttribute("StartDisplayTime", value); }
        }

        public DateTime FinishInternalTime
        {
            get { return GetAttribute<DateTime>("FinishInternalTime"); }
            set { SetAttribute("FinishInternalTime", value); }
        }

        public DateTime FinishDisplayTime
        {
            get { return GetAttribute<DateTime>("FinishDisplayTime"); }
            set { SetAttribute("FinishDisplayTime", value); }
        }
    }

    /// <summary>
    /// The XML form of a TimeOffsetData record: a "TimeOffsetData" element.
    /// </summary>
    public class XTimeOffsetData : XObject
    {
        public const string Tag = "TimeOffsetData";

        public XTimeOffsetData() : base(Tag)
        {
        }

        public XTimeOffsetData(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XTimeOffsetData(XmlElement element) : base(element)
        {
        }

        public Guid DeviceId
        {
            get { return GetAttribute<Guid>("DeviceId"); }
            set { SetAttribute("DeviceId", value); }
        }

        public uint RecordNumber
        {
            get { return GetAttribute<uint>("RecordNumber"); }
            set { SetAttribute("RecordNumber", value); }
        }

        public DateTime InternalTime
        {
            get { return GetAttribute<DateTime>("InternalTime"); }
            set { SetAttribute("InternalTime", value); }
        }

        /// <summary>
        /// Held as a TimeSpan, which can be negative as well as positive. The record stores no
        /// display time of its own beside it.
        /// </summary>
        public TimeSpan DisplayOffset
        {
            get { return GetAttribute<TimeSpan>("DisplayOffset"); }
            set { SetAttribute("DisplayOffset", value); }
        }
    }

    /// <summary>
    /// The XML form of a BlindTransitionData record: a "BlindTransitionData" element.
    /// </summary>
    public class XBlindTransitionData : XObject
    {
        public const string Tag = "BlindTransitionData";

        public XBlindTransitionData() : base(Tag)
        {
        }

        public XBlindTransitionData(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XBlindTransitionData(XmlElement element) : base(element)
        {
        }

        public Guid DeviceId
        {
            get { return GetAttribute<Guid>("DeviceId"); }
            set { SetAttribute("DeviceId", value); }
        }

        public DateTime InternalTime
        {
            get { return GetAttribute<DateTime>("InternalTime"); }
            set { SetAttribute("InternalTime", value); }
        }

        public DateTime DisplayTime
        {
            get { return GetAttribute<DateTime>("DisplayTime"); }
            set { SetAttribute("DisplayTime", value); }
        }

        public bool IsBlinded
        {
            get { return GetAttribute<bool>("IsBlinded"); }
            set { SetAttribute("IsBlinded", value); }
        }
    }

    /// <summary>
    /// The XML form of a DeviceInformation record: a "DeviceInformation" element.
    /// </summary>
    public class XDeviceInformation : XObject
    {
        public const string Tag = "DeviceInformation";

        public XDeviceInformation() : base(Tag)
        {
            // Only the two creating constructors assign a fresh Id, a property inherited from
            // XObject. The element-wrapping constructor leaves the element's existing Id
            // untouched, so reloading a device record keeps its identity.
            this.Id = Guid.NewGuid();
        }

        public XDeviceInformation(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
            this.Id = Guid.NewGuid();
        }

        public XDeviceInformation(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// A separate property from Id, the Guid the constructors assign; the two are set
        /// independently.
        /// </summary>
        public Guid DeviceId
        {
            get { return GetAttribute<Guid>("DeviceId"); }
            set { SetAttribute("DeviceId", value); }
        }

        public string SerialNumber
        {
            get { return GetAttribute<string>("SerialNumber"); }
            set { SetAttribute("SerialNumber", value); }
        }

        public string KindOfDevice
        {
            get { return GetAttribute<string>("KindOfDevice"); }
            set { SetAttribute("KindOfDevice", value); }
        }

        public string ProductName
        {
            get { return GetAttribute<string>("ProductName"); }
            set { SetAttribute("ProductName", value); }
        }

        public string ProductVersion
        {
            get { return GetAttribute<string>("ProductVersion"); }
            set { SetAttribute("ProductVersion", value); }
        }

        public string DatabaseVersion
        {
            get { return GetAttribute<string>("DatabaseVersion"); }
            set { SetAttribute("DatabaseVersion", value); }
        }

        public bool IsActive
        {
            get { return GetAttribute<bool>("IsActive"); }
            set { SetAttribute("IsActive", value); }
        }

        public DateTimeOffset DateCreated
        {
            get { return GetAttribute<DateTimeOffset>("DateCreated"); }
            set { SetAttribute("DateCreated", value); }
        }

        public DateTimeOffset DateModified
        {
            get { return GetAttribute<DateTimeOffset>("DateModified"); }
            set { SetAttribute("DateModified", value); }
        }
    }

    /// <summary>
    /// The XML form of a A1cData record: a "A1cData" element.
    /// </summary>
    public class XA1cData : XObject
    {
        public const string Tag = "A1cData";

        public XA1cData() : base(Tag)
        {
            // As in XDeviceInformation, a newly created A1c element gets a fresh Id, while a
            // wrapped element keeps the Id it already has.
            this.Id = Guid.NewGuid();
        }

        public XA1cData(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
            this.Id = Guid.NewGuid();
        }

        public XA1cData(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// A double, so fractional results can be held, unlike the int Value of the meter and event
        /// records.
        /// </summary>
        public double Value
        {
            get { return GetAttribute<double>("Value"); }
            set { SetAttribute("Value", value); }
        }

        public DateTimeOffset TimeStamp
        {
            get { return GetAttribute<DateTimeOffset>("TimeStamp"); }
            set { SetAttribute("TimeStamp", value); }
        }

        /// <summary>
        /// TimeStamp as a date, as the A1c edit window's date picker binds it.
        /// </summary>
        public DateTime Date
        {
            // DateTimeOffset.DateTime drops the offset and returns the clock time with
            // DateTimeKind.Unspecified. The getter therefore shows the wall-clock date and time
            // that was stored, whatever the offset.
            get { return this.TimeStamp.DateTime; }
            // The DateTime converts implicitly to DateTimeOffset. A Utc kind gets offset zero, and
            // a Local or Unspecified kind gets this machine's local offset. The stored offset
            // therefore depends on where the value is set, while the clock time read back through
            // Date stays the same.
            set { this.TimeStamp = value; }
        }
    }
}
