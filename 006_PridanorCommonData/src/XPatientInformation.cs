/*
 * Wraps a "PatientInformation" XML element and reads and writes each patient field as an attribute
 * of it through the XObject base's GetAttribute, GetAttributeAsEnum and SetAttribute, so the
 * element holds all the state and the class only names and types the attributes. Two constructors
 * create a new element with the tag, one of them in a given owner document, and the third wraps an
 * element that already exists. DateOfBirth and GenderString add logic on top of plain attribute
 * access. Deidentify strips a fixed set of attributes from the wrapped element in place.
 */
using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// The patient's personal information. The properties marked ColumnInfo are the fields a patient's
    /// display name can be built from.
    /// </summary>
    public class XPatientInformation : XObject
    {
        /// <summary>
        /// The element name that both creating constructors pass to the base; this class does not
        /// check an element wrapped by the third constructor against it.
        /// </summary>
        public const string Tag = "PatientInformation";

        public XPatientInformation() : base(Tag)
        {
        }

        public XPatientInformation(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        /// <summary>
        /// Wraps an existing element as it stands, for example one read from a file; nothing is
        /// created or changed, so every property reads what that element already holds.
        /// </summary>
        public XPatientInformation(XmlElement element) : base(element)
        {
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

        public string Name
        {
            get { return GetAttribute<string>("Name"); }
            set { SetAttribute("Name", value); }
        }

        [ColumnInfo]
        public int PatientNumber
        {
            get { return GetAttribute<int>("PatientNumber"); }
            set { SetAttribute("PatientNumber", value); }
        }

        [ColumnInfo]
        public string FirstName
        {
            get { return GetAttribute<string>("FirstName"); }
            set { SetAttribute("FirstName", value); }
        }

        [ColumnInfo]
        public string LastName
        {
            get { return GetAttribute<string>("LastName"); }
            set { SetAttribute("LastName", value); }
        }

        [ColumnInfo]
        public string MiddleName
        {
            get { return GetAttribute<string>("MiddleName"); }
            set { SetAttribute("MiddleName", value); }
        }

        [ColumnInfo]
        public string Initials
        {
            get { return GetAttribute<string>("Initials"); }
            set { SetAttribute("Initials", value); }
        }

        [ColumnInfo]
        public string DisplayName
        {
            get { return GetAttribute<string>("DisplayName"); }
            set { SetAttribute("DisplayName", value); }
        }

        [ColumnInfo]
        public string DoctorsName
        {
            get { return GetAttribute<string>("DoctorsName"); }
            set { SetAttribute("DoctorsName", value); }
        }

        [ColumnInfo]
        public string PatientIdentifier
        {
            get { return GetAttribute<string>("PatientIdentifier"); }
            set { SetAttribute("PatientIdentifier", value); }
        }

        [ColumnInfo]
        public string OtherIdentifier
        {
            get { return GetAttribute<string>("OtherIdentifier"); }
            set { SetAttribute("OtherIdentifier", value); }
        }

        /// <summary>
        /// CommonValues.EmptyDateTime when not given.
        /// </summary>
        [ColumnInfo]
        public DateTime DateOfBirth
        {
            // HasAttribute is checked first, so a patient with no birth date reads
            // CommonValues.EmptyDateTime instead of being parsed from an absent attribute. This
            // includes a patient after Deidentify removes "DateOfBirth". To detect "not given",
            // callers should compare against that value.
            get { return HasAttribute("DateOfBirth") ? GetAttribute<DateTime>("DateOfBirth") : CommonValues.EmptyDateTime; }
            set { SetAttribute("DateOfBirth", value); }
        }

        [ColumnInfo]
        public GenderType Gender
        {
            // Read through GetAttributeAsEnum and written by handing the enum value to the same
            // SetAttribute the other fields use.
            get { return GetAttributeAsEnum<GenderType>("Gender"); }
            set { SetAttribute("Gender", value); }
        }

        /// <summary>
        /// The gender in the current language.
        /// </summary>
        public string GenderString
        {
            get
            {
                GenderType gender = this.Gender;
                // When the enum member carries no localization key (null or empty), the member's
                // ToString name is returned as it is. Otherwise the key is looked up, with that
                // same name passed as the second argument.
                string resourceKey = LocalizationKeyAttribute.GetResourceKey(gender);
                return string.IsNullOrEmpty(resourceKey) ? gender.ToString() : ProgramContext.TryResourceLookup(resourceKey, gender.ToString());
            }
        }

        [ColumnInfo]
        public string EMail
        {
            get { return GetAttribute<string>("EMail"); }
            set { SetAttribute("EMail", value); }
        }

        [ColumnInfo]
        public string PhoneNumber
        {
            get { return GetAttribute<string>("PhoneNumber"); }
            set { SetAttribute("PhoneNumber", value); }
        }

        [ColumnInfo]
        public string PhoneExtension
        {
            get { return GetAttribute<string>("PhoneExtension"); }
            set { SetAttribute("PhoneExtension", value); }
        }

        [ColumnInfo]
        public string SerialNumber
        {
            get { return GetAttribute<string>("SerialNumber"); }
            set { SetAttribute("SerialNumber", value); }
        }

        [ColumnInfo]
        public string Comments
        {
            get { return GetAttribute<string>("Comments"); }
            set { SetAttribute("Comments", value); }
        }

        [ColumnInfo]
        public string SiteIdentifier
        {
            get { return GetAttribute<string>("SiteIdentifier"); }
            set { SetAttribute("SiteIdentifier", value); }
        }

        [ColumnInfo]
        public string StudyIdentifier
        {
            get { return GetAttribute<string>("StudyIdentifier"); }
            set { SetAttribute("StudyIdentifier", value); }
        }

        /// <summary>
        /// Removes what identifies the person (names, birth date, contact, identifiers, doctor, comments);
        /// the id, initials, patient number, gender and receiver serial number stay.
        /// </summary>
        public void Deidentify()
        {
            foreach (string name in new string[] { "Name", "FirstName", "LastName", "MiddleName", "DisplayName", "DateOfBirth", "EMail", "PhoneNumber", "PhoneExtension", "PatientIdentifier", "OtherIdentifier", "DoctorsName", "Comments" })
            {
                // XmlElement.RemoveAttribute has no effect on an absent attribute, so a second
                // call or a sparse record changes nothing further. Attributes not in the 13-name
                // list stay too, such as SiteIdentifier, StudyIdentifier, DateCreated and
                // DateModified.
                this.Element.RemoveAttribute(name);
            }
        }
    }
}
