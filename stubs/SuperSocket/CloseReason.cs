// Stand-in for SuperSocket.SocketBase.CloseReason (SuperSocket, not served here).
namespace SuperSocket.SocketBase
{
    public enum CloseReason
    {
        Unknown,
        ServerShutdown,
        ClientClosing,
        ServerClosing,
        ApplicationError,
        SocketError,
        TimeOut,
        ProtocolError,
        InternalError
    }
}
