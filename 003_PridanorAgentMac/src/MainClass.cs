/*
 * Entry point that starts either the update service host, when the first argument is --updater, or
 * the main agent App wired through MacBootStrapper, then keeps the process alive by running the
 * current NSRunLoop. The updater branch logs through a MacLogger without console redirection,
 * while the agent branch switches to the bootstrapper's redirecting logger. If the updater fails
 * to start, no run loop is entered and Main returns.
 */
using AppKit;
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Mac;
using Foundation;
using System;
using System.Collections;
using System.Text;

namespace Pridanor.Agent.Mac
{
    public class MainClass
    {

        static void Main(string[] args)
        {
            NSApplication.Init();

            var semanticVersion = GetSemanticVersion();

            // This logger has no console redirection; the agent branch below replaces it.
            ILogger logger = new MacLogger();
            UploaderUpdateServiceHost updateService;

            bool started = false;

            // The switch must match exactly and only counts in the first position.
            if (args != null && args.Length > 0 && args[0].Equals("--updater"))
            {
                updateService = InitUpdaterService(semanticVersion,  logger ); 
                if (updateService.IsNotNull())
                {
                    started = true;
                }
            }
            else
            {
                MacBootStrapper bootStrapper = new MacBootStrapper();
                logger = bootStrapper.GetLogger();

                string appName = "Pridanor Agent";
                LogStartupToConsole(appName, semanticVersion, logger);
                PrintEnvironment(logger);

                var app = new App( appName,
                                  semanticVersion,
                                  bootStrapper);
                app.Start();

                started = true;
            }

            if (started )
            {
                NSRunLoop.Current.Run();
            }
        }


        /// <summary>
        /// Any exception during construction or Start is logged and null is returned, which Main
        /// treats as not started.
        /// </summary>
        public static UploaderUpdateServiceHost InitUpdaterService(string appVersion, ILogger logger)
        {
            logger.WriteInfo("starting updater application");

            try
            {
                var service = new UploaderUpdateServiceHost(new UpdateServiceMac(logger), logger);

                service.Start();

                LogStartupToConsole("Pridanor Uploader Update Service", appVersion, logger);
                PrintEnvironment(logger);

                return service;
            }catch(Exception ex)
            {
                logger.WriteError("Failed to start Updater", ex);

            }
            return null;
        }

        /// <summary>
        /// Reads CFBundleShortVersionString from the main bundle's Info dictionary.
        /// </summary>
        public static string GetSemanticVersion()
        {
            NSObject version = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString");

            return version.ToString();
        }

        /// <summary>
        /// Writes the app name and version, a blank line, then the local and UTC times, all as one
        /// info entry.
        /// </summary>
        private static void LogStartupToConsole(string appName, string appVersion, ILogger logger)
        {
            var builder = new StringBuilder();
            var appVer = string.Format("Running {0}, version {1}", appName,  appVersion);
            var timestr = string.Format("@ Local Time: {0},  UTC Time: {1}", DateTime.Now, DateTime.UtcNow);
            builder.AppendLine(appVer);
            builder.AppendLine();
            builder.Append(timestr);

            logger.WriteInfo(builder.ToString());
        }

        private static void PrintEnvironment(ILogger logger)
        {
            var builder = new StringBuilder();
            builder.AppendLine();
            builder.AppendLine("Environment Variables");
            builder.AppendLine("---------------------");
            // Every environment variable name is written to the log; values are not logged.
            foreach (DictionaryEntry envVar in Environment.GetEnvironmentVariables())
            {
                var key = (string)envVar.Key;
                builder.AppendLine(key);
            }

            logger.WriteInfo(builder.ToString());
        }
    }
}
