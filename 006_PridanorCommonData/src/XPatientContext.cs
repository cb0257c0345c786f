using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A patient of the Data Manager: the "PatientContext" element of the patient's
    /// "{id}.Patient.Context.xml" file, holding the patient's information and settings, A1c records and
    /// devices, and the last download from the patient's receiver.
    /// </summary>
    public class XPatientContext : XObject
    {
        public const string Tag = "PatientContext";

        public XPatientContext() : this(new XmlDocument())
        {
        }

        public XPatientContext(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
            this.Id = Guid.NewGuid();
            this.DateCreated = DateTimeOffset.Now;
            this.DateModified = this.DateCreated;
            this.IsActive = true;
            this.PatientInformation.Id = this.Id;
        }

        public XPatientContext(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// Gives the patient (context and information) a new id.
        /// </summary>
        public void ApplyNewPatientId(Guid patientId)
        {
            this.Id = patientId;
            this.PatientInformation.Id = patientId;
        }

        /// <summary>
        /// A new value on every save, so a reader can tell that the file changed.
        /// </summary>
        public Guid CacheId
        {
            get { return GetAttribute<Guid>("CacheId"); }
            set { SetAttribute("CacheId", value); }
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

        public bool IsActive
        {
            get { return GetAttribute<bool>("IsActive"); }
            set { SetAttribute("IsActive", value); }
        }

        /// <summary>
        /// True when the patient's identity is left out of exported and support files.
        /// </summary>
        public bool KeepPrivate
        {
            get { return GetAttribute<bool>("KeepPrivate"); }
            set { SetAttribute("KeepPrivate", value); }
        }

        public string LastSerialNumber
        {
            get { return GetAttribute<string>("LastSerialNumber"); }
            set { SetAttribute("LastSerialNumber", value); }
        }

        public Guid LastDeviceId
        {
            get { return GetAttribute<Guid>("LastDeviceId"); }
            set { SetAttribute("LastDeviceId", value); }
        }

        public Guid LastDownloadId
        {
            get { return GetAttribute<Guid>("LastDownloadId"); }
            set { SetAttribute("LastDownloadId", value); }
        }

        public DateTimeOffset LastDownloadTimeStamp
        {
            get { return GetAttribute<DateTimeOffset>("LastDownloadTimeStamp"); }
            set { SetAttribute("LastDownloadTimeStamp", value); }
        }

        public XPatientInformation PatientInformation
        {
            get { return GetChild<XPatientInformation>(XPatientInformation.Tag); }
        }

        public XPatientSettings PatientSettings
        {
            get { return GetChild<XPatientSettings>(XPatientSettings.Tag); }
        }

        public XCollection<XA1cData> A1cDataCollection
        {
            get { return GetChild<XCollection<XA1cData>>("A1cDataCollection"); }
            set { SetChild(value); }
        }

        public XCollection<XDeviceInformation> DeviceHistory
        {
            get { return GetChild<XCollection<XDeviceInformation>>("DeviceHistory"); }
            set { SetChild(value); }
        }
    }

    /// <summary>
    /// The patient's own target glucose range and times of the day.
    /// </summary>
    public class XPatientSettings : XObject
    {
        public const string Tag = "PatientSettings";

        public XPatientSettings(XmlElement element) : base(element)
        {
        }

        public DateTimeOffset DateModified
        {
            get { return GetAttribute<DateTimeOffset>("DateModified"); }
            set { SetAttribute("DateModified", value); }
        }

        /// <summary>
        /// IsNull when the patient has no target range of its own; setting an IsNull range removes it.
        /// </summary>
        public XGlucoseRange TargetGlucoseRange
        {
            get { return GetXPathChild<XGlucoseRange>("TargetGlucoseRange/" + XGlucoseRange.Tag); }
            set
            {
                if (value.IsNotNull())
                {
                    SetContainedChild("TargetGlucoseRange", value);
                }
                else
                {
                    GetChildElement("TargetGlucoseRange", true).RemoveAll();
                }
            }
        }

        public XCollection<XTimeOfDayRange> TimeOfTheDayRanges
        {
            get { return GetChild<XCollection<XTimeOfDayRange>>("TimeOfTheDayRanges"); }
            set { SetChild(value); }
        }
    }
}
