/*
 * Builds the XML report rooted at element "lordator". ReceiverUpload serializes its public fields
 * plus read/write properties whose getters read the host environment and the injected computerInfo
 * and deviceType objects at the moment of serialization. The injected objects carry [XmlIgnore],
 * so only the strings they yield reach the XML. XmlString and StructuredData write their own
 * output through IXmlSerializable, wrapping text in CDATA so that log and error text needs no
 * escaping.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Pridanor.Agent.Core.Fetch.Interfaces;

namespace Pridanor.Agent.Core.Fetch.Models
{
    [XmlRoot("lordator", IsNullable = false)]
    public class ReceiverUpload
    {
        /// <summary>
        /// Private, so XmlSerializer ignores it; it reaches the XML only through the Custom_command
        /// property.
        /// </summary>
        private string custom_command;
        public bool kiosk_mode;

        //Unity Injection Fields Start
        public string system_key;

        public string device_revision;
        public string status;
        public int error_code;

        [XmlIgnore]
        public OperatingSystem osInfo;

        /// <summary>
        /// Must be set before serializing, because platform, architecture, cpu, ram and
        /// client_version dereference it without a null check.
        /// </summary>
        [XmlIgnore]
        public IComputerInformation computerInfo;

        [XmlIgnore]
        public DeviceType deviceType;
        //Unity Injection Fields End

        //Structured XML Fields Start
        public StructuredData data;
        public XmlString error_message;
        public XmlString log;
        public XmlString trace_log;
        //Structured XML Fields End

        //Getters and Setters Start
        public string platform
        {
            get
            {
                return this.computerInfo.OperatingSystem;
            }
            // The empty setters let XmlSerializer treat these properties as read/write, so it
            // writes them; any value read back from XML is discarded.
            set
            {
            }
        }

        public string platform_version
        {
            get
            {
                // Joins the platform enum, service pack and version string with spaces, so an
                // empty service pack leaves two spaces in a row.
                return string.Format("{0} {1} {2}", Environment.OSVersion.Platform, Environment.OSVersion.ServicePack, Environment.OSVersion.VersionString);
            }
            set
            {
            }
        }

        public string user_name
        {
            get
            {
                // Name of the Windows identity the process runs under, read afresh on each
                // serialization.
                return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            }
            set
            {
            }
        }

        public string locale
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.Name;
            }
            set
            {
            }
        }

        public string timezone
        {
            get
            {
                return TimeZoneInfo.Local.Id;
            }
            set
            {
            }
        }

        public string machine_name
        {
            get
            {
                return Environment.MachineName;
            }
            set
            {
            }
        }

        public string architecture
        {
            get
            {
                // IsWow64 true yields "64bit" and false yields "32bit".
                return string.Format("{0}bit", this.computerInfo.IsWow64 ? 64 : 32);
            }
            set
            {
            }
        }

        public string cpu
        {
            get
            {
                return this.computerInfo.SystemCPU;
            }
            set
            {
            }
        }

        public string ram
        {
            get
            {
                return this.computerInfo.SystemRAM;
            }
            set
            {
            }
        }

        public string client_version
        {
            get
            {
                return this.computerInfo.AppVersionInfo;
            }
            set
            {
            }
        }

        public string device_family
        {
            get
            {
                // Without a device type, the three device properties return "" so they serialize
                // as empty elements rather than being omitted as null strings would be.
                if (deviceType != null)
                {
                    return deviceType.DeviceFamily;
                }
                return "";
            }
            set
            {
            }
        }

        public string device_driver_id
        {
            get
            {
                if (deviceType != null)
                {
                    return deviceType.DeviceDriverId;
                }
                return "";
            }
            set
            {
            }
        }

        public string device_type
        {
            get
            {
                if (deviceType != null)
                {
                    return deviceType.DeviceTypeId;
                }
                return "";
            }
            set
            {
            }
        }

        public string local_time
        {
            get
            {
                // Local wall-clock time with no offset or fractional seconds, so the zone must be
                // taken from the timezone element.
                return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            }
            set
            {
            }
        }

        /// <summary>
        /// Written under the lowercase element name so it matches the naming of the other elements.
        /// </summary>
        [XmlElement("custom_command")]
        public string Custom_command
        {
            get
            {
                return custom_command;
            }
            set
            {
                // An assigned null is stored as "", which keeps the element in the output; a field
                // that is never assigned stays null, and XmlSerializer then omits the element.
                custom_command = ((value == null) ? "" : value);
            }
        }
        //Getters and Setters End
    }

    public class XmlString : IXmlSerializable
    {   //this class will treat string members as CDATA 
        private string xmlString;

        public XmlString()
        {
            xmlString = String.Empty;
        }

        public XmlString(string value)
        {
            xmlString = String.Empty;
            xmlString = value;
        }

        //Unused Methods
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader) { } 

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Writes the raw value inside a CDATA section; the enclosing element name comes from
            // the member in ReceiverUpload, for example <log>.
            writer.WriteCData(xmlString);
        }
    }

    public class StructuredData : IXmlSerializable
    {   //this class will be used to serialize a dictionary to CDATA tags key=tag and value=CDATA (ie <example>a string!<example>)
        [XmlIgnore]
        public Dictionary<string, object> structuredData;

        public StructuredData() { }

        public StructuredData(Dictionary<string, object> data)
        {
            // Keeps the caller's dictionary by reference, so later changes to it appear in the
            // next serialization.
            structuredData = data;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        //Unused Methods
        public void ReadXml(System.Xml.XmlReader reader) { }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Each entry becomes a child of the owning element, so {"count": 3} writes
            // <count><![CDATA[3]]></count>. Keys must be valid XML names, and structuredData must
            // be non-null, which the parameterless constructor does not ensure.
            foreach (var element in structuredData)
            {
                writer.WriteStartElement(element.Key);
                // A null value gives an empty CDATA section instead of failing on ToString.
                writer.WriteCData(element.Value?.ToString() ?? "");
                writer.WriteEndElement();
            }
        }
    }
    
}
