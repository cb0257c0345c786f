/*
 * Stores a display-name template as string attributes of a "PatientDisplayOptions" element, made
 * of fields 1 to 5 and separators 1 to 4, with each separator placed after its numbered field. The
 * parameterless constructor fills fields 1 to 3 and separators 1 to 3 and leaves field 4,
 * separator 4 and field 5 unset. The element constructor wraps an existing element and sets
 * nothing, so the stored attributes stay as they are.
 */
using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// How a patient's display name is built: up to five XPatientInformation field names (ColumnInfo
    /// names) with a separator between each pair. A new object holds the defaults
    /// "LastName, FirstName [SerialNumber]".
    /// </summary>
    public class XPatientDisplayOptions : XObject
    {
        public const string Tag = "PatientDisplayOptions";

        public XPatientDisplayOptions() : base(Tag)
        {
            // Traced with L, F and S for the three field values, these defaults give "L, F [S]":
            // separator 2 opens the bracket and separator 3 closes it.
            this.PatientDisplayField1 = "LastName";
            this.PatientDisplaySeparator1 = ", ";
            this.PatientDisplayField2 = "FirstName";
            this.PatientDisplaySeparator2 = " [";
            this.PatientDisplayField3 = "SerialNumber";
            // Separator 3 follows the last default field, so a template ends with a separator
            // whenever a later field is left unset; dropping field 3 means changing separators 2
            // and 3 together.
            this.PatientDisplaySeparator3 = "]";
        }

        public XPatientDisplayOptions(XmlElement element) : base(element)
        {
        }

        public string PatientDisplayField1
        {
            get { return GetAttribute<string>("PatientDisplayField1"); }
            set { SetAttribute("PatientDisplayField1", value); }
        }

        public string PatientDisplaySeparator1
        {
            get { return GetAttribute<string>("PatientDisplaySeparator1"); }
            set { SetAttribute("PatientDisplaySeparator1", value); }
        }

        public string PatientDisplayField2
        {
            get { return GetAttribute<string>("PatientDisplayField2"); }
            set { SetAttribute("PatientDisplayField2", value); }
        }

        public string PatientDisplaySeparator2
        {
            get { return GetAttribute<string>("PatientDisplaySeparator2"); }
            set { SetAttribute("PatientDisplaySeparator2", value); }
        }

        public string PatientDisplayField3
        {
            get { return GetAttribute<string>("PatientDisplayField3"); }
            set { SetAttribute("PatientDisplayField3", value); }
        }

        public string PatientDisplaySeparator3
        {
            get { return GetAttribute<string>("PatientDisplaySeparator3"); }
            set { SetAttribute("PatientDisplaySeparator3", value); }
        }

        /// <summary>
        /// Field 4 and separator 4 have no default, so on a new object they read as
        /// GetAttribute&lt;string&gt; returns for an absent attribute.
        /// </summary>
        public string PatientDisplayField4
        {
            get { return GetAttribute<string>("PatientDisplayField4"); }
            set { SetAttribute("PatientDisplayField4", value); }
        }

        public string PatientDisplaySeparator4
        {
            get { return GetAttribute<string>("PatientDisplaySeparator4"); }
            set { SetAttribute("PatientDisplaySeparator4", value); }
        }

        public string PatientDisplayField5
        {
            get { return GetAttribute<string>("PatientDisplayField5"); }
            set { SetAttribute("PatientDisplayField5", value); }
        }
    }
}
