/*
 * Collects the outcome of one device read and turns it into the XML upload document. A FetchResult
 * gathers a status, an error code and message, a text log, a trace log and keyed structured data.
 * ToXml copies these into a ReceiverUpload, whose computed properties add machine, user, locale
 * and device details at serialization time, and XmlSerializer writes it with no declaration and no
 * namespace attributes. XmlString and StructuredData emit their text as CDATA. ErrorCode, Status
 * and ErrorMessage adjust one another, so the order in which they are set matters.
 */
using Pridanor.Fetch.Core.Interfaces;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Pridanor.Fetch.Core.Models
{
    public class FetchResult
    {
        /// <summary>
        /// Taken by the accessors for the log and data buffers, the trace log and the custom
        /// command, and by ToXml while it reads the logs.
        /// </summary>
        private readonly object _lock;
        private StringBuilder _data;
        private StringBuilder _log;
        private Dictionary<string, object> _structuredData;
        private List<object> _messages;
        private string _errorMessage;
        private FetchStatus _status;
        private FetchErrorCode _errorCode;

        private DeviceType _deviceType;
        private string _deviceRevision;
        private string _traceLog;
        private string _customCommand;

        /// <summary>
        /// Handed to ReceiverUpload, whose platform, architecture, cpu, ram and client_version
        /// properties read from it.
        /// </summary>
        private IComputerInformation _computerInfo;

        /// <summary>
        /// The container is used only to resolve the computer information that goes into the XML.
        /// </summary>
        public FetchResult(UnityContainer container)
        {
            _lock = new object();

            _data = new StringBuilder();
            _log = new StringBuilder();
            _structuredData = new Dictionary<string, object>();
            _messages = new List<object>();

            _computerInfo = container.Resolve<IComputerInformation>();
        }

        /// <summary>
        /// Each getter returns a string snapshot of its buffer, taken under the lock.
        /// </summary>
        public string Data { get { lock (_lock) { return _data.ToString(); } } }
        public string Log { get { lock (_lock) { return _log.ToString(); } } }

        public string TraceLog {
            get { lock (_lock) { return _traceLog; } }
            set { lock (_lock) { _traceLog = value; } }
        }

        public string CustomCommand
        {
            get { lock (_lock) { return _customCommand; } }
            set { lock (_lock) { _customCommand = value; } }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so entries added by callers appear in
        /// the XML.
        /// </summary>
        public IDictionary<string, object> StructuredData { get { return _structuredData; } }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            // Setting any message, even null, marks the result as failed. A NoError code becomes
            // NonspecificError, but an existing specific code is kept; for example, CableNotFound
            // followed by a message stays CableNotFound.
            set { _errorMessage = value; _status = FetchStatus.Failure; if (_errorCode == FetchErrorCode.NoError) _errorCode = FetchErrorCode.NonspecificError; }
        }
        public FetchStatus Status
        {
            get { return _status; }
            // Setting Failure while the code is NoError turns the code into NonspecificError;
            // setting Success leaves whatever code is already there.
            set { _status = value; if (_status == FetchStatus.Failure && _errorCode == FetchErrorCode.NoError) _errorCode = FetchErrorCode.NonspecificError; }
        }
        public FetchErrorCode ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                // Setting the code also decides the status: NoError means Success and anything else
                // means Failure. ErrorMessage does not reset this afterwards.
                _errorCode = value;
                if (_errorCode == FetchErrorCode.NoError)
                {
                    _status = FetchStatus.Success;
                }
                else
                {
                    _status = FetchStatus.Failure;
                }
            }
        }

        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public void FailWithMessage(string message, FetchErrorCode errorCode)
        {
            // The code is set first, because setting ErrorMessage afterwards would turn a NoError
            // code into NonspecificError.
            ErrorCode = errorCode;
            ErrorMessage = message;

            // The message is passed as a format argument, not as the format string, so braces in
            // it are written literally. The code is logged as its integer value.
            WriteLog("Failed with error: {0} (code {1})",
                message, (int)errorCode);
        }

        /// <summary>
        /// Besides the code and message, this stores the stack trace under "exception" and, one
        /// level deep only, the inner exception under "inner_exception". AddStructuredData appends,
        /// so calling this twice concatenates both traces under the same keys.
        /// </summary>
        public void FailWithException(Exception ex, FetchErrorCode errorCode)
        {
            ErrorCode = errorCode;
            ErrorMessage = ex.Message;

            AddStructuredData("exception", ex.StackTrace);
            if (ex.InnerException != null)
            {
                Exception iex = ex.InnerException;
                AddStructuredData("inner_exception", iex.Message + " - " + iex.StackTrace);
            }

            WriteLog("Failed with error: {0} (code {1}) - {2}",
                ex.Message, (int)errorCode, ex.StackTrace);
        }

        /// <summary>
        /// Uses string.Format, so literal braces in format must be doubled; each entry ends with
        /// "\n".
        /// </summary>
        public void WriteLog(string format, params object[] parms)
        {
            var logEntry = string.Format(format, parms);
            AppendLog(logEntry);
            AppendLog("\n");
        }

        public void AppendLog(string message)
        {
            lock (_lock) { _log.Append(message); }
        }

        /// <summary>
        /// For an existing key, the new text is appended to the current value's string form, with
        /// null counting as empty. For example, "exception" holding "A" plus "B" becomes "AB".
        /// </summary>
        public void AddStructuredData(string key, string data)
        {
            if (_structuredData.ContainsKey(key))
            {
                _structuredData[key] = _structuredData[key]?.ToString() + data;
            }
            else
            {
                _structuredData[key] = data;
            }
        }

        /// <summary>
        /// Escaping happens before the cap, so the limit counts escaped characters: ten "é"
        /// characters become 40 characters before being compared with maxCharacters. Null passes
        /// through as null.
        /// </summary>
        public static string FormatLogData(string logData, int maxCharacters)
        {
            var safeData = EscapeNonAsciiCharacters(logData);
            if (safeData != null && safeData.Length > maxCharacters)
            {
                return safeData.Substring(0, maxCharacters);
            }

            return safeData;
        }

        public static string EscapeNonAsciiCharacters(string data)
        {
            if (data == null || data == "")
            {
                return data;
            }

            // The initial capacity allows for about 10% growth; the builder expands beyond that as
            // needed.
            StringBuilder safeBuilder = new StringBuilder((int)(data.Length * 1.1)); 
            for (int i = 0; i < data.Length; i++)
            {
                char c = data[i];
                if (c == '\\')
                {
                    safeBuilder.Append("\\\\");
                }
                else if ((c >= ' ' && c <= '~') || c == '\n')
                {
                    safeBuilder.Append(c);
                }
                else if (c < 0x100)
                {
                    // Only two hex digits are written, c/16 and c%16. This holds for c < 256, for
                    // example tab gives "\x09". Larger code points are written as "\u" and four
                    // hex digits.
                    safeBuilder.Append(new char[] { '\\', 'x', (char)((c / 0x10) < 10 ? ('0' + c / 0x10) : ('A' + c / 0x10 - 0x0a)), (char)((c % 0x10) < 10 ? ('0' + c % 0x10) : ('A' + c % 0x10 - 0x0a)) });
                }
                else
                {
                    safeBuilder.Append("\\u").Append(((int)c).ToString("X4"));
                }
            }

            return safeBuilder.ToString();
        }

        public string ToXml()
        {
            // A null or empty SystemKey is written as the empty string, and Custom_command passes
            // through a setter that maps null to "".
            var result = new ReceiverUpload()
            {
                computerInfo = _computerInfo,
                system_key = string.IsNullOrEmpty(Settings.Default.SystemKey) ? string.Empty : Settings.Default.SystemKey,
                deviceType = _deviceType,
                device_revision = _deviceRevision,
                status = _status.ToString(),
                
                Custom_command = _customCommand,
                error_code = (int)_errorCode,
                error_message = new XmlString(_errorMessage),
                data = new StructuredData(_structuredData),
                log = new XmlString()
            };
            
            // No XML declaration is written and attributes go on separate lines. Elements start on
            // new lines without indent characters, and newlines inside text are written as they
            // are.
            var xmlWriterSettings = new XmlWriterSettings()
            {
                NewLineChars = Environment.NewLine,
                NewLineOnAttributes = true,
                NewLineHandling = NewLineHandling.None,
                CloseOutput = true,
                Indent = true,
                IndentChars = "",
                OmitXmlDeclaration = true
            };

            // Both logs are read under the lock. trace_log is filled only when non-empty, and the
            // log is escaped and capped at 2,000,000 characters.
            lock (_lock)
            {
                if (!string.IsNullOrEmpty(TraceLog))
                {
                    result.trace_log = new XmlString(TraceLog);
                }
                result.log = new XmlString(FormatLogData(_log.ToString(), 2000000));
            }

            var serializer = new XmlSerializer(typeof(ReceiverUpload));
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd declarations to the root.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            var sb = new StringBuilder();
            // Disposing the writer flushes it into sb before the string is read.
            using (var xw = XmlWriter.Create(sb, xmlWriterSettings))
            {
                serializer.Serialize(xw, result, ns);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A lighter summary without log or data: the code as an int and the status as its enum
        /// name.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>() {
                { "errorCode", (int)_errorCode},
                { "errorMessage", _errorMessage},
                { "statusString", _status.ToString()}
            };
        }
    }

    /// <summary>
    /// Serialized with root element lordator. XmlSerializer writes only public read-write
    /// properties, so the computed properties below carry empty setters. Their getters run during
    /// serialization, so values such as machine_name and local_time reflect that moment.
    /// </summary>
    [XmlRoot("lordator", IsNullable = false)]
    public class ReceiverUpload
    {
        private Dictionary<string, object> structuredData;

        public bool kiosk_mode;

        public string system_key;
                
        public string device_revision;
        public string status;
        public int error_code;

        // Custom command special case because we need to define a default if not null below

        private string custom_command = "";

        // End custom command special case

        public string platform
        {
            // platform, architecture, cpu, ram and client_version all dereference computerInfo, so
            // it must be set before serializing.
            get => computerInfo.OperatingSystem;
            set { }
        }

        public string platform_version
        {
            get => string.Format("{0}, {1}, {2}", Environment.OSVersion.Platform, Environment.OSVersion.ServicePack, Environment.OSVersion.VersionString);
            set { }
        }

        public string user_name
        {
            get => System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            set { }
        }

        public string locale
        {
            get => System.Globalization.CultureInfo.CurrentCulture.Name;
            set { }
        }

        public string timezone
        {
            get => TimeZoneInfo.Local.Id;
            set { }
        }

        public string machine_name
        {
            get => Environment.MachineName;
            set { }
        }

        public string architecture
        {
            // IsWow64 true gives "64-bit"; otherwise the value is "32-bit".
            get => $"{(computerInfo.IsWow64 ? "64" : "32")}-bit";
            set { }
        }

        public string cpu
        {
            get => computerInfo.SystemCPU;
            set { }
        }

        public string ram
        {
            get => computerInfo.SystemRAM;
            set { } 
        }

        [XmlIgnore]
        public System.OperatingSystem osInfo;

        public string client_version
        {
            get => computerInfo.AppVersionInfo;
            set { }
        }

        [XmlIgnore]
        public Pridanor.Fetch.Core.Interfaces.IComputerInformation computerInfo;

        public string device_family
        {
            // Without a device type, the family comes from Settings.Default, while
            // device_driver_id and device_type are written as empty strings.
            get => deviceType == null ? Settings.Default.DeviceFamily : deviceType.DeviceFamily;
            set { }
        }
        public string device_driver_id
        {
            get => deviceType == null ? "" : deviceType.DeviceDriverId;
            set { }
        }
        public string device_type
        {
            get => deviceType == null ? "" : deviceType.DeviceTypeId;
            set { }
        }
        
        [XmlIgnore]
        public DeviceType deviceType;

        public string local_time
        {
            // Local time in 24-hour form followed by the UTC offset, for example ending in
            // "+02:00".
            get => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz");
            set { }
        }

        [XmlElement("custom_command")]
        public string Custom_command
        {
            get => this.custom_command;
            // Null becomes the empty string, so a custom_command element is written even when no
            // command was run.
            set => this.custom_command = value ?? "";
        }

        public StructuredData data;
        public XmlString error_message;
        public XmlString log;
        public XmlString trace_log;
    }

    /// <summary>
    /// Wraps text so it is written as a single CDATA section instead of escaped element text. The
    /// parameterless constructor leaves it empty, and ReadXml does nothing, so the type is only
    /// used for writing.
    /// </summary>
    public class XmlString : IXmlSerializable
    {
        private string xmlString = string.Empty;

        public XmlString()
        {
        }

        public XmlString(string value)
        {
            xmlString = value;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // not implemented
        }

        public void WriteXml(XmlWriter writer)
        {
            // This needs to inject CDATA tags so that chars will write correctly
            writer.WriteCData(xmlString);
        }
    }

    /// <summary>
    /// Writes each dictionary entry as a child element named by its key, with the value's ToString
    /// text in CDATA, so every key must be a valid XML element name.
    /// </summary>
    public class StructuredData : IXmlSerializable
    {
        [XmlIgnore]
        public Dictionary<string, object> structuredData;

        public StructuredData()
        {
        }

        public StructuredData(Dictionary<string, object> data)
        {
            structuredData = data;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // not implemented
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, object> pair in structuredData)
            {
                writer.WriteStartElement(pair.Key);
                writer.WriteCData(pair.Value?.ToString());
                writer.WriteEndElement();
            }
        }
    }
}
