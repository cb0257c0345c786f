/*
 * Supplies the agent core with Windows implementations through the Unity container, along with the
 * shared logger, the folder layout and the path of the update service's settings.
 * InjectDependencies registers one logger instance, type mappings for the fetch, installer, CPU,
 * process and DNS services, an AppPaths instance, and a resources manager built from the XML
 * dictionary in the Resources folder. GetLogger creates its EventLogger on first call, so Main and
 * the container use the same object.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Pridanor.Agent.Core.Win;
using Pridanor.Agent.Core.Win.Fetch;
using Pridanor.Common;
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Unity;

namespace Pridanor.Agent
{
    //responsible for wiring dependencies for the Windows agent
    public class WinBootStrapper : BootStrapper
    {
        public const string ResourcesDictionaryFileName = "ResourcesDictionary.xml";

        EventLogger logger = null;

        public override void InjectDependencies(IUnityContainer container)
        {
            // Registered as an instance, so every resolve of ILogger returns the logger that Main
            // already writes to.
            container.RegisterInstance<ILogger>(GetLogger());
            container.RegisterType<IFetchEventAggregator, WinFetchEventAggregator>();
            container.RegisterType<IFetchInstaller, WinFetchInstaller>();
            container.RegisterType<IFetchHelper, WinFetchHelper>();
            container.RegisterType<Core.Fetch.Interfaces.IClarityCommandExecutor, ClarityCommandExecutor>();
            container.RegisterType<IFetchTaskLibrary, WinFetchTaskLibrary>();
            container.RegisterType<IAgentInstaller, WinAgentInstaller>();
            container.RegisterType<ICpuStrategy, WinCpuStrategy>();
            container.RegisterType<IProcessHelper, WinProcessHelper>();
            container.RegisterType<IDnsHelper, WinDnsHelper>();
            container.RegisterType<DownloadHelper>();
            container.RegisterInstance<AppPaths>(GetAppPaths());

            var resourceSource = new XmlDocument();
            // Only ResourcesDirectory is used from this second GetAppPaths call; its TempPath
            // differs from the registered one because each call makes a new GUID. Load throws if
            // the dictionary file is missing or malformed, and then the resources manager is never
            // registered.
            resourceSource.Load(Path.Combine(GetAppPaths().ResourcesDirectory, ResourcesDictionaryFileName));
            // Resource strings are looked up in the en-US culture, whatever the machine's culture
            // is.
            var resourcesManager = new ResourcesManager<ResourceKeyTypes>(resourceSource.DocumentElement, validate: false, trace: true, culture: new CultureInfo("en-US"));
            container.RegisterInstance<IResourcesManager<ResourceKeyTypes>>(resourcesManager);
        }

        public override ILogger GetLogger()
        {
            if (this.logger == null)
                this.logger = new EventLogger();
            return this.logger;
        }

        public override AppPaths GetAppPaths()
        {
            // BaseDirectory is the folder the executable runs from, and the Resources folder is
            // expected directly beneath it.
            var binPath = AppDomain.CurrentDomain.BaseDirectory;
            var sharedPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Logs go under CommonApplicationData\Pridanor\Logs, one folder shared by every user
            // of the machine.
            var logsPath = Path.Combine(sharedPath, "Pridanor", "Logs");
            // A new GUID folder per call keeps temp paths of separate runs apart.
            var tempPath = Path.Combine(Path.GetTempPath(), "Pridanor", Guid.NewGuid().ToString());

            return new AppPaths(binPath, Path.Combine(binPath, "Resources"), logsPath, sharedPath, tempPath);
        }

        /// <summary>
        /// The port settings the update service writes when it starts.
        /// </summary>
        public override string GetConfigPath()
        {
            // Uses the same CommonApplicationData\Pridanor folder as the logs; the file name comes
            // from UploaderUpdateServiceHost.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pridanor", UploaderUpdateServiceHost.SettingsFileName);
        }
    }
}
