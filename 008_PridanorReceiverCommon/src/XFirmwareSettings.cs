/*
 * Wraps a FirmwareSettings XML element and exposes its FirmwareImageId attribute as a Guid,
 * reading and writing it through the base class's typed attribute helpers on each access, with no
 * cached copy. Serialization is handed to the base class unchanged.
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
    public class XFirmwareSettings : XObject, ISerializable
    {
        public const string Tag = "FirmwareSettings";
        public Guid FirmwareImageId
        {
            get
            {
                return GetAttribute<Guid>("FirmwareImageId");
            }
            set
            {
                SetAttribute("FirmwareImageId", value);
            }
        }
        public XFirmwareSettings(XmlElement element) : base(element)
        {
        }
        [SecurityCritical]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
