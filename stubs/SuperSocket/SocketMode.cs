// Stand-in for SuperSocket.SocketBase.SocketMode (SuperSocket, not served here).
namespace SuperSocket.SocketBase
{
    public enum SocketMode
    {
        Tcp,
        Udp
    }
}
