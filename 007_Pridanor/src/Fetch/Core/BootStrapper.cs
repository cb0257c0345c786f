/*
 * Startup hook that a host implements to register services into the Unity container and supply the
 * logger and application paths.
 */
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using Unity;

namespace Pridanor.Fetch.Core
{
    public abstract class BootStrapper
    {
        public abstract void InjectDependencies(IUnityContainer container);

        public abstract ILogger GetLogger();

        public abstract AppPaths GetAppPaths();
    }
}
