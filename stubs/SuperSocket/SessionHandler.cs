// Stand-in for SuperSocket.SocketBase's session event handlers (SuperSocket, not served here).
namespace SuperSocket.SocketBase
{
    public delegate void SessionHandler<TAppSession>(TAppSession session);

    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);
}
