using Pridanor.Fetch.Core;
using Pridanor.Fetch.Core.Communications;
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using System;
using System.IO;
using Unity;

namespace Pridanor.Fetch.Win
{
    /// <summary>
    /// Registers what FetchAppContext and its tasks resolve. Logs go to the Logs folder beside the exe,
    /// where the fetch result backup files go too.
    /// </summary>
    public class WinBootStrapper : BootStrapper
    {
        private AppPaths appPaths;
        private ILogger logger;

        public WinBootStrapper()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            appPaths = new AppPaths(baseDirectory, Path.Combine(baseDirectory, "Resources"), Path.Combine(baseDirectory, "Logs"));
            logger = new FetchLogger(appPaths.LogsDirectory);
        }

        public override void InjectDependencies(IUnityContainer container)
        {
            container.RegisterInstance(logger);
            container.RegisterInstance(appPaths);

            // One channel to the agent serves as the status handler too.
            var agentCommunication = new AgentCommunication((UnityContainer)container);
            container.RegisterInstance<IAgentCommunication>(agentCommunication);
            container.RegisterInstance<IStatusHandler>(agentCommunication);

            container.RegisterType<IComputerInformation, ComputerInformation>();
            container.RegisterType<IHttpWebRequestFactory, HttpWebRequestFactory>();
            container.RegisterType<IInterfaceDriver, UsbComPortDriver>();
        }

        public override ILogger GetLogger()
        {
            return logger;
        }

        public override AppPaths GetAppPaths()
        {
            return appPaths;
        }
    }
}
