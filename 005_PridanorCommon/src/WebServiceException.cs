using System.Xml;
using System.Runtime.Serialization;

namespace Pridanor.Common
{
    /// <summary>
    /// This class represents the exception object for any WCF web service invocation. It contains most of the information that was logged inside the service.
    /// It can be caught at the client side and serialized to a string for UI display.
    /// </summary>
    [DataContract(Namespace = "")]
    public class WebServiceException
    {
        private string m_TypeName;
        private string m_Code;
        private string m_Message;
        private string m_SubCode;

        /// <summary>
        /// The complete type name of the exception class
        /// </summary>
        [DataMember]
        public string TypeName
        {
            get { return m_TypeName; }
            set { m_TypeName = value; }
        }

        /// <summary>
        /// The xml code of the exception
        /// </summary>
        [DataMember]
        public string Code
        {
            get { return m_Code; }
            set { m_Code = value; }
        }

        /// <summary>
        /// The summary message of the exception
        /// </summary>
        [DataMember]
        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        /// <summary>
        /// The subcode of the exception, normally the exception object's message.
        /// </summary>
        [DataMember]
        public string SubCode
        {
            get { return m_SubCode; }
            set { m_SubCode = value; }
        }

        ///  <summary>
        /// Serializes the WebServiceException object to a  string
        ///  </summary>
        
        public override string ToString()
        {

            return this.ToXml().OuterXml;

        }

        public XmlElement ToXml()
        {
            return this.ToXml(new XmlDocument());
        }

        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("RSObjectError", ownerDocument);
            root.SetAttribute("TypeName", this.TypeName);
            root.SetAttribute("Code", this.Code);
            root.SetAttribute("Message", this.Message);
            root.SetAttribute("SubCode", this.SubCode);
            return root.Element;
        }

    }
}
