using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// The XML form of a Context: the system, session and user ids and the caller's IP address.
    /// </summary>
    [Serializable]
    public class XOnlineContext : XObject
    {
        public const string Tag = "OnlineContext";

        public XOnlineContext() : base(Tag)
        {
        }

        public XOnlineContext(XmlElement element) : base(element)
        {
        }

        public Guid SystemId
        {
            get { return GetAttribute<Guid>("SystemId"); }
            set { SetAttribute("SystemId", value); }
        }

        public Guid SessionId
        {
            get { return GetAttribute<Guid>("SessionId"); }
            set { SetAttribute("SessionId", value); }
        }

        public Guid UserId
        {
            get { return GetAttribute<Guid>("UserId"); }
            set { SetAttribute("UserId", value); }
        }
    }
}
