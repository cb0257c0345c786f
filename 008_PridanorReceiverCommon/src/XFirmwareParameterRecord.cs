/*
 * Wraps an XML element for a firmware parameter record and exposes its FirmwareSettings and
 * AlgorithmSettings children as typed wrappers. Getters look each child up by name on every call,
 * so results track the live tree, and setters swap the existing child node in place. Serialization
 * is passed straight to the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Xml;
using System.Xml.Serialization;

using Pridanor.Common;

using JetBrains.Annotations;

namespace Pridanor.Receiver.Common
{
    [UsedImplicitly]
    [Serializable]
    public class XFirmwareParameterRecord : XObject, ISerializable
    {
        public const string Tag = "FPR";
        public const string TagVersion1 = "FirmwareParameterRecord";
        public XFirmwareSettings FirmwareSettings
        {
            get
            {
                return new XFirmwareSettings(Element.SelectSingleNode("FirmwareSettings") as XmlElement);
            }
            set
            {
                // The comparison is by reference, so assigning back the wrapper obtained from the
                // getter does nothing. The setter needs an existing FirmwareSettings child, since
                // that node is the one replaced.
                if (FirmwareSettings.Element != value.Element)
                {
                    // A node from another document must be deep-imported before it can be
                    // inserted; a node from the same document is moved, which detaches it from its
                    // previous parent.
                    if (Element.OwnerDocument != value.Element.OwnerDocument)
                        Element.ReplaceChild(Element.OwnerDocument.ImportNode(value.Element, true), FirmwareSettings.Element);
                    else
                        Element.ReplaceChild(value.Element, FirmwareSettings.Element);
                }
            }
        }
        [XmlAttribute]
        public XAlgorithmSettings AlgorithmSettings
        {
            get
            {
                return new XAlgorithmSettings(Element.SelectSingleNode("AlgorithmSettings") as XmlElement);
            }
            set
            {
                if (AlgorithmSettings.Element != value.Element)
                {
                    if (Element.OwnerDocument != value.Element.OwnerDocument)
                        Element.ReplaceChild(Element.OwnerDocument.ImportNode(value.Element, true), AlgorithmSettings.Element);
                    else
                        Element.ReplaceChild(value.Element, AlgorithmSettings.Element);
                }
            }
        }
        public XFirmwareParameterRecord(XmlElement element) : base(element)
        {
        }
        protected XFirmwareParameterRecord(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        [SecurityCritical]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
