// Stand-in for SuperSocket.SocketBase.Logging.ILogFactory (SuperSocket, not served here).
namespace SuperSocket.SocketBase.Logging
{
    public interface ILogFactory
    {
        ILog GetLog(string name);
    }
}
