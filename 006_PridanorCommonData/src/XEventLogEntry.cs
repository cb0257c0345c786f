/*
 * Holds one audit event log entry whose properties are all stored as named XML attributes through
 * the XObject base's SetAttribute and GetAttribute helpers. Each property getter reads its value
 * back from the attribute of the same name, converting it to the property's type. Serialization
 * adds no state of its own and passes both directions to the base class.
 */
using System;
using System.Xml.Serialization;
using System.Security;
using System.Xml;
using System.Runtime.Serialization;


namespace Pridanor.Common.Data
{
    /// <summary>
    /// Audit event log entry stored as XML attributes.
    /// </summary>
    [Serializable]
    public class XEventLogEntry : XObject, ISerializable
    {
        public const string Tag = "EventLogEntry";
        public const int CurrentVersion = 1;

        #region Construction

        /// <summary>
        /// Constructor from an XML element containing all properties
        /// </summary>
        public XEventLogEntry ( XmlElement element ) : base ( element )
        {
        }

        /// <summary>
        /// Constructor for serialization
        /// </summary>
        protected XEventLogEntry ( SerializationInfo info,
            StreamingContext context )
                : base ( info, context )
        {
        }

        /// <summary>
        /// Support Serialization, no custom data
        /// </summary>
        /// <param name="info">Serialization object for storing to XML.</param>
        /// <param name="context">Reference to the stream context object.</param>
        [SecurityCritical ( )]
        public void GetObjectData ( SerializationInfo info,
            StreamingContext context )
        {
            // The entry has no fields of its own, since every property lives in an attribute, so
            // the base call alone writes its whole state.
            base.GetObjectData ( info, context );
        }

        #endregion Construction

        #region Public Properties

        [XmlAttribute]
        public int Version
        {
            set
            {
                // The getter converts the stored attribute back with GetAttribute<int>, so Version
                // round-trips as an integer.
                this.SetAttribute ( "Version", value );
            }

            get
            {
                return this.GetAttribute<int> ( "Version" );
            }
        }

        [XmlAttribute]
        public DateTimeOffset DateTimeRecorded
        {
            set
            {
                // DateTimeOffset carries its UTC offset, so the recorded time keeps the offset of
                // the place where it was taken.
                this.SetAttribute ( "DateTimeRecorded", value );
            }

            get
            {
                return this.GetAttribute<DateTimeOffset> ( "DateTimeRecorded" );
            }
        }

        [XmlAttribute]
        public Guid SystemId
        {
            set
            {
                // The Guid properties are read back with GetAttribute<Guid>, so each must hold
                // text that converts to a Guid.
                this.SetAttribute ( "SystemId", value );
            }

            get
            {
                return this.GetAttribute<Guid> ( "SystemId" );
            }
        }

        [XmlAttribute]
        public Guid SessionId
        {
            set
            {
                this.SetAttribute ( "SessionId", value );
            }

            get
            {
                return this.GetAttribute<Guid> ( "SessionId" );
            }
        }

        [XmlAttribute]
        public Guid CreatedById
        {
            set
            {
                this.SetAttribute ( "CreatedById", value );
            }

            get
            {
                return this.GetAttribute<Guid> ( "CreatedById" );
            }
        }

        [XmlAttribute]
        public string CallerIpAddress
        {
            set
            {
                this.SetAttribute ( "CallerIpAddress", value.Trim ( ) );
            }

            get
            {
                return this.GetAttribute<string> ( "CallerIpAddress" );
            }
        }

        /// <summary>
        /// The numbers are explicit, but EventType stores the member name, so renaming a member
        /// changes what is written and what older entries can be parsed back to.
        /// </summary>
        public enum EventEntryType
        {
            Unknown = 0,                 // does not apply to specific event
            PatientAccessAudit = 1,      // patient data was accessed
            SecurityPasswordInvalidAudit = 2, // account login attempted with invalid password
            SecurityChangedAudit = 3,    // security settings changed, account added/deleted
            SystemAccessAudit = 4,       // console or service started/stopped
            ConfigurationChangedAudit = 5, // system configuration changed
            PatientAuthorizationAudit= 6 // patient was granted/revoked access
        }

        [XmlAttribute]
        public EventEntryType EventType
        {
            set
            {
                // ToString writes the name, for example "SecurityChangedAudit", not 3.
                this.SetAttribute( "EventType", value.ToString() );
            }

            get
            {
                // The name stored by the setter is parsed back into the enum here, so setter and
                // getter must keep using names.
                return this.GetAttributeAsEnum<EventEntryType>( "EventType" );
            }
        }

        [XmlAttribute]
        public string Action
        {
            set
            {
                // Trimmed like CallerIpAddress, and it throws the same way on null.
                this.SetAttribute ( "Action", value.Trim ( ) );
            }

            get
            {
                return this.GetAttribute<string> ( "Action" );
            }
        }

        [XmlAttribute]
        public string SourceName
        {
            set
            {
                // Trimmed before storing, and a null value throws at Trim.
                this.SetAttribute ( "SourceName", value.Trim ( ) );
            }

            get
            {
                return this.GetAttribute<string> ( "SourceName" );
            }
        }

        [XmlAttribute]
        public string TargetName
        {
            set
            {
                // Same trimming and null behaviour as SourceName, so both names are compared
                // without edge whitespace.
                this.SetAttribute ( "TargetName", value.Trim ( ) );
            }

            get
            {
                return this.GetAttribute<string> ( "TargetName" );
            }
        }

        [XmlAttribute]
        public Guid SourceId
        {
            set
            {
                // SourceId sits beside SourceName and TargetId beside TargetName. Both are stored
                // as Guids with no trimming or null check, because Guid is a value type.
                this.SetAttribute ( "SourceId", value );
            }

            get
            {
                return this.GetAttribute<Guid> ( "SourceId" );
            }
        }

        [XmlAttribute]
        public Guid TargetId
        {
            set
            {
                this.SetAttribute ( "TargetId", value );
            }

            get
            {
                return this.GetAttribute<Guid> ( "TargetId" );
            }
        }

        #endregion Public Properties
    }
}
