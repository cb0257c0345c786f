/*
 * Builds a Context through Empty() or by copying the system, session and user ids and caller
 * address of an XOnlineContext.
 */
using System;

namespace Pridanor.Common.Data
{
    public partial class Context
    {
        public Context()
        {
            Empty();
        }

        public Context(XOnlineContext context)
        {
            m_systemId = context.SystemId;
            m_sessionId = context.SessionId;
            m_userId = context.UserId;
            m_callerIpAddress = context.GetAttribute<string>("CallerIpAddress") ?? string.Empty;
        }
    }
}
