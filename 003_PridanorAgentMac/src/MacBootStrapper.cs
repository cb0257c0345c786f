/*
 * Registers the Mac implementations of the agent's services in a Unity container and supplies the
 * logger, application paths and config path that the shared bootstrapper asks for. The logger is
 * created once and reused, so the instance registered in the container is the same one GetLogger
 * returns later. Resource strings are loaded from an XML file in the main bundle and registered as
 * a resources manager.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Pridanor.Agent.Mac.Fetch;
using Pridanor.Common;
using Foundation;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Xml;
using Unity;

namespace Pridanor.Agent.Mac
{
    //responsible for wiring dependencies for the agent
    public class MacBootStrapper : BootStrapper
    {
        MacLogger logger = null;

        public override void InjectDependencies(IUnityContainer container)
        {
                        
            container.RegisterInstance<ILogger>(GetLogger());
            container.RegisterType<IFetchEventAggregator, MacFetchEventAggregator>();            
            container.RegisterType<IFetchInstaller, MacFetchInstaller>();
            container.RegisterType<IFetchHelper, MacFetchHelper>();           
            container.RegisterType<IFetchTaskLibrary, Pridanor.Agent.Core.Mac.Fetch.MacFetchTaskLibrary>();
            container.RegisterType<IAgentInstaller, MacAgentInstaller>();
            container.RegisterType<ICpuStrategy, MacCpuStrategy>();
            container.RegisterType<IProcessHelper, MacProcessHelper>();
            container.RegisterType<DownloadHelper>();
            container.RegisterInstance<AppPaths>(GetAppPaths());


            // The resources manager is built with validation off, tracing on and a fixed en-US
            // culture, so the system locale does not affect which strings are used.
            XmlElement resourceSource = ReadAsXml(NSBundle.MainBundle.PathForResource("ResourcesDictionary","xml"));
            var resourcesManager = new ResourcesManager<ResourceKeyTypes>(resourceSource, validate: false, trace: true, culture: new CultureInfo("en-US"));
            container.RegisterInstance<IResourcesManager<ResourceKeyTypes>>(resourcesManager);
        }


        /// <summary>
        /// Lazily creates one MacLogger with console redirection on, so every caller shares the
        /// same redirected console.
        /// </summary>
        public override ILogger GetLogger()
        {
            if (this.logger != null)
                return this.logger;


            this.logger = new MacLogger(consoleRedirect: true);
            return this.logger;
        }

        public override AppPaths GetAppPaths()
        {
            var binPath = AppDomain.CurrentDomain.BaseDirectory;
            // contentsPath lies two GetParent steps above the runtime base directory, and the
            // MacOS and Resources folders are taken as its children.
            var contentsPath = Directory.GetParent(Directory.GetParent(binPath).FullName).FullName;
            var executablePath = Path.Combine(contentsPath, "MacOS");
            var resourcesPath = Path.Combine(contentsPath, "Resources");
            const string logsPath = "/Library/Logs/Pridanor/Pridanor.Agent.Mac";
            const string appDataPath = "/Users/Shared";
            // A new GUID is drawn on each call, so every GetAppPaths call yields a different
            // temporary folder under /tmp.
            var tempPath = Path.Combine("/tmp", "Pridanor", Guid.NewGuid().ToString());

            return new AppPaths(executablePath, resourcesPath, logsPath, appDataPath, tempPath);
        }

        /// <summary>
        /// Loads the whole file and returns only its root element.
        /// </summary>
        private static XmlElement ReadAsXml(string file)
        {
            string resourcePath = file;
            var fileStreamReader = new StreamReader(resourcePath);
            var doc = new XmlDocument();
            doc.Load(fileStreamReader);
            return doc.DocumentElement;
        }

        public override string GetConfigPath()
        {
            // The file name comes from UploaderUpdateServiceHost, so the agent and the updater
            // resolve the same settings path.
            return "/Library/Preferences/Pridanor/" + UploaderUpdateServiceHost.SettingsFileName;
        }
    }
}
