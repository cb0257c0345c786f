using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A patient's receiver data: the "PatientAppData" element of the patient's "{id}.Patient.AppData.xml"
    /// file. The glucose readings are a packed GlucoseDataStruct array (base64 in the GlucoseDataArray
    /// element, its ItemCount attribute giving the number of readings); the other records are collections.
    /// </summary>
    public class XPatientAppData : XObject
    {
        public const string Tag = "PatientAppData";

        private const string GlucoseDataArrayTag = "GlucoseDataArray";

        public XPatientAppData() : base(Tag)
        {
            this.Id = Guid.NewGuid();
        }

        public XPatientAppData(XmlElement element) : base(element)
        {
        }

        public XObject GlucoseDataArrayElement
        {
            get { return new XObject(GetChildElement(GlucoseDataArrayTag, true)); }
        }

        /// <summary>
        /// Null when no glucose data are stored.
        /// </summary>
        public byte[] GlucoseDataStructArray
        {
            get
            {
                XmlElement element = GetChildElement(GlucoseDataArrayTag, false);
                return ((element == null) || string.IsNullOrEmpty(element.InnerText)) ? null : Convert.FromBase64String(element.InnerText);
            }
            set { GetChildElement(GlucoseDataArrayTag, true).InnerText = (value == null) ? string.Empty : Convert.ToBase64String(value); }
        }

        public XCollection<XMeterData> MeterDataCollection
        {
            get { return GetChild<XCollection<XMeterData>>("MeterDataCollection"); }
            set { SetChild(value); }
        }

        public XCollection<XEventData> EventDataCollection
        {
            get { return GetChild<XCollection<XEventData>>("EventDataCollection"); }
            set { SetChild(value); }
        }

        public XCollection<XSensorSessionData> SensorSessionDataCollection
        {
            get { return GetChild<XCollection<XSensorSessionData>>("SensorSessionDataCollection"); }
            set { SetChild(value); }
        }

        public XCollection<XTimeOffsetData> TimeOffsetDataCollection
        {
            get { return GetChild<XCollection<XTimeOffsetData>>("TimeOffsetDataCollection"); }
            set { SetChild(value); }
        }

        public XCollection<XBlindTransitionData> BlindTransitionDataCollection
        {
            get { return GetChild<XCollection<XBlindTransitionData>>("BlindTransitionDataCollection"); }
            set { SetChild(value); }
        }
    }
}
