using System;

namespace Pridanor.Common.Data
{
    [System.Runtime.Serialization.DataContract]
    public partial class Context
    {
        public Context(Context context)
        {
            m_systemId = Guid.Empty;
            m_sessionId = Guid.Empty;
            m_userId = Guid.Empty;
            m_callerIpAddress = string.Empty;

            m_systemId = context.m_systemId;
            m_sessionId = context.m_sessionId;
            m_userId = context.m_userId;
            m_callerIpAddress = context.m_callerIpAddress ?? string.Empty;
        }

        public void Empty()
        {
            m_systemId = Guid.Empty;
            m_sessionId = Guid.Empty;
            m_userId = Guid.Empty;
            m_callerIpAddress = string.Empty;
        }

        public bool IsValid()
        {
            bool isValid = false;

            if ((m_systemId != Guid.Empty) &&
                (m_sessionId != Guid.Empty) &&
                (m_userId != Guid.Empty))
            {
                isValid = true;
            }

            return isValid;
        }

        [System.Runtime.Serialization.DataMember]
        public Guid SystemId
        {
            get { return m_systemId; }
            set { m_systemId = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public Guid SessionId
        {
            get { return m_sessionId; }
            set { m_sessionId = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public Guid UserId
        {
            get { return m_userId; }
            set { m_userId = value; }
        }

        public string CallerIpAddress
        {
            get { return m_callerIpAddress; }
            set { m_callerIpAddress = value ?? string.Empty; }
        }

        public override string ToString()
        {
            XOnlineContext ctx = new XOnlineContext();
            ctx.SystemId = m_systemId;
            ctx.SessionId = m_sessionId;
            ctx.UserId = m_userId;
            ctx.SetAttribute("CallerIpAddress", CallerIpAddress);
            return ctx.FullOuterXml();
        }

        public static explicit operator XOnlineContext(Context context)
        {
            XOnlineContext xCtx = new XOnlineContext();
            xCtx.SystemId = context.SystemId;
            xCtx.SessionId = context.SessionId;
            xCtx.UserId = context.UserId;
            xCtx.SetAttribute("CallerIpAddress", context.CallerIpAddress);
            return xCtx;
        }

        public static explicit operator Context(XOnlineContext context)
        {
            return new Context(context);
        }

        private Guid m_systemId;
        private Guid m_sessionId;
        private Guid m_userId;
        private string m_callerIpAddress;
    }
}
