namespace Pridanor.Agent.Core
{
    /// <summary>
    /// Provides a supersocket ILog factory that uses the agent's log as a backing mechanism.
    /// </summary>
    public class SuperSocketLogFactory : SuperSocket.SocketBase.Logging.ILogFactory
    {
        private SuperSocket.SocketBase.Logging.ILog logger;

        public SuperSocketLogFactory(SuperSocket.SocketBase.Logging.ILog logger)
        {
            logger.ThrowOnNull(() => logger);
            this.logger = logger;
        }

        public SuperSocket.SocketBase.Logging.ILog GetLog(string name)
        {
            return logger;
        }
    }
}
