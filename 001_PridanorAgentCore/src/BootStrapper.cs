/*
 * Abstract startup hooks for a host. A subclass supplies Unity dependency registration, the
 * logger, app paths and config path. GetSuperSocketLogFactory wraps that logger for SuperSocket
 * each time it is called.
 */
using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Models;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Logging;
using Unity;

namespace Pridanor.Agent.Core
{
    public abstract class BootStrapper
    {
        public abstract void InjectDependencies(IUnityContainer container);
        public abstract ILogger GetLogger();
        public abstract AppPaths GetAppPaths();
        
        public ILogFactory GetSuperSocketLogFactory()
        {
            return new SuperSocketLogFactory(new SuperSocketLogger(GetLogger()));
        }
        public abstract string GetConfigPath();
    }
}
