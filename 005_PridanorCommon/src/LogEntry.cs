using System;
using System.Xml;
using System.Runtime.CompilerServices;

namespace Pridanor.Common
{
  public class LogEntry
  {
    #region Private Members

    private LogEntryCategory m_category;
    private uint m_code;
    private string m_message;
    private Guid m_id;
    private DateTimeOffset m_dateCreated;
    private string m_fileName;
    private int m_lineNumber;
    private string m_methodName;
    private XmlElement m_content;
    #endregion

    #region Public Properties

    public XmlElement Content
    {
      get { return m_content; }
      set { m_content = value; }
    }

    public string FileName
    {
      get { return m_fileName; }
      set { m_fileName = value; }
    }

    public int LineNumber
    {
      get { return m_lineNumber; }
      set { m_lineNumber = value; }
    }

    public string MethodName
    {
      get { return m_methodName; }
      set { m_methodName = value; }
    }

    /// <summary>
    /// This is the category of the log entry.
    /// </summary>
    public LogEntryCategory Category
    {
      get { return m_category; }
      set { m_category = value; }
    }

    /// <summary>
    /// This is an exception code that can be tied to this entry to register specific verbose exception info.
    /// </summary>
    public uint Code
    {
      get { return m_code; }
      set { m_code = value; }
    }

    /// <summary>
    /// This is a short description of what is happening.
    /// </summary>
    public string Message
    {
      get { return m_message; }
      set { m_message = value; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// This constructor takes a message.
    /// </summary>
    /// <param name="message"></param>
    public LogEntry(String message,
                    [CallerMemberName] string memberName = "",
                    [CallerFilePath] string filePath = "",
                    [CallerLineNumber] int lineNumber = 0)
    {
      m_message = string.Empty;
      m_id = Guid.NewGuid();
      m_dateCreated = TimeManager.DateTimeOffsetNow;
      m_fileName = string.Empty;
      m_methodName = string.Empty;

      m_category = LogEntryCategory.Information;

      m_message = message;
      m_methodName = memberName;
      m_fileName = filePath;
      m_lineNumber = lineNumber;
    }

    /// <summary>
    /// This constructor takes a log entry category and a simple message.
    /// </summary>
    /// <param name="category"></param>
    /// <param name="message"></param>
    public LogEntry(LogEntryCategory category, String message,
                    [CallerMemberName] string memberName = "",
                    [CallerFilePath] string filePath = "",
                    [CallerLineNumber] int lineNumber = 0)
    {
      m_message = string.Empty;
      m_id = Guid.NewGuid();
      m_dateCreated = TimeManager.DateTimeOffsetNow;
      m_fileName = string.Empty;
      m_methodName = string.Empty;

      m_category = category;

      m_message = message;

      m_methodName = memberName;
      m_fileName = filePath;
      m_lineNumber = lineNumber;
    }

    /// <summary>
    /// This constructor takes a log entry category, a simple message and an exception code.
    /// </summary>
    /// <param name="category"></param>
    /// <param name="message"></param>
    /// <param name="code"></param>
    public LogEntry(LogEntryCategory category, String message, UInt32 code,
                    [CallerMemberName] string memberName = "",
                    [CallerFilePath] string filePath = "",
                    [CallerLineNumber] int lineNumber = 0)
    {
      m_message = string.Empty;
      m_id = Guid.NewGuid();
      m_dateCreated = TimeManager.DateTimeOffsetNow;
      m_fileName = string.Empty;
      m_methodName = string.Empty;

      m_category = category;

      m_message = message;

      m_code = code;

      m_methodName = memberName;
      m_fileName = filePath;
      m_lineNumber = lineNumber;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// This method will serialize this log entry into an Xml element.
    /// </summary>
    /// <returns></returns>
    public XmlElement ToXml()
    {
      return ToXml(new XmlDocument());
    }

    /// <summary>
    /// This method will serialize this log entry into an Xml element.
    /// </summary>
    /// <returns></returns>
    public XmlElement ToXml(XmlDocument ownerDoc)
    {
      XObject entryObj = new XObject("LogEntry", ownerDoc);

      entryObj.Id = m_id;
      entryObj.SetAttribute("DateCreated", m_dateCreated.LocalDateTime);
      entryObj.SetAttribute("DateCreatedUtc", m_dateCreated.UtcDateTime);
      entryObj.SetAttribute("Category", m_category.ToString());
      entryObj.SetAttribute("Code", m_code);
      entryObj.SetAttribute("Message", m_message);
      entryObj.SetAttribute("FileName", m_fileName);
      entryObj.SetAttribute("LineNumber", m_lineNumber);
      entryObj.SetAttribute("MethodName", m_methodName);

      if (m_content != null)
      {
        XObject contentObj = new XObject("Content", ownerDoc);
        contentObj.Element.AppendChild(ownerDoc.ImportNode(m_content, true));
        entryObj.AppendChild(contentObj);
      }

      return entryObj.Element;
    }

    #endregion
  }
}
