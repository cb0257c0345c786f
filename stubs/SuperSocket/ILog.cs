// Stand-in for SuperSocket.SocketBase.Logging.ILog (SuperSocket, not served here): the members the server below writes with.
using System;

namespace SuperSocket.SocketBase.Logging
{
    public interface ILog
    {
        void Debug(object message);

        void Info(object message);

        void Warn(object message);

        void Error(object message, Exception exception);
    }
}
