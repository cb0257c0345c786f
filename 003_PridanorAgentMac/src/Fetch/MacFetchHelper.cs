/*
 * Locates and describes the fetch application, which is installed as a bundle at a fixed path
 * under the system Application Support folder. It tells whether the app is running by scanning the
 * process list and reads the app's version from the bundle's plist. It also builds the escaped
 * argument string used to launch the app for a FetchEvent. The installed check is delegated to
 * FetchInstallChecker, which is handed this helper and the logger.
 */
using System;
using System.IO;
using Pridanor.Agent.Core;
using Newtonsoft.Json;
using Pridanor.Common;
using Claunia.PropertyList;
using Pridanor.Agent.Core.Fetch;

namespace Pridanor.Agent.Mac.Fetch
{
    public class MacFetchHelper : IFetchHelper
    {
        private const string FETCH_PROCESS_NAME = "Pridanor Fetch";
        private const string FETCH_BUNDLE_PATH = "/Library/Application Support/Pridanor/Web Uploader/Pridanor.Fetch.Mac.app";
        private const string FETCH_BINARY_PATH = "Contents/MacOS/Pridanor Fetch";
        private const string FETCH_PLIST_PATH = "Contents/info.plist";

        private ILogger logger;

        public MacFetchHelper(ILogger logger)
        {
            logger.ThrowOnNull(() => logger);
            this.logger = logger;
        }


        /// <summary>
        /// Runs "ps ax -o command" to list the full command line of every process and checks for
        /// the bundle path. Any process started from inside the bundle therefore counts as running,
        /// and the exit code of ps is ignored.
        /// </summary>
        public bool IsFetchRunning
        {
            get
            {
                var command = "ps";
                var args = "ax -o command";
                var output = "";
                CommandHelper.ExecuteWithOutput(command, args, out output);
                return output.Contains(FETCH_BUNDLE_PATH);
            }
        }

        public bool IsFetchInstalled
        {
            get
            {
                return FetchInstallChecker.IsFetchInstalled(this, logger);
            }
        }

        /// <summary>
        /// Returns null when the plist file is missing. Parse or cast failures are logged, not
        /// thrown, and also leave the result null.
        /// </summary>
        public string Version
        {
            get
            {
                string version = null;
                var plist = Path.Combine(FETCH_BUNDLE_PATH, FETCH_PLIST_PATH);
                if (!File.Exists(plist)) return null;
                try
                {
                    var plistFile = new FileInfo(plist);
                    var values = (NSDictionary)PropertyListParser.Parse(plistFile);
                    var temp = values.ObjectForKey("CFBundleShortVersionString");
                    version = temp.ToString();
                }
                catch (Exception e)
                {
                    logger.WriteError($"unable to read CFBundleShortVersionString from {plist}", e);
                }
                return version;
            }
        }

        /// <summary>
        /// This is the path of the executable inside the bundle, not of the bundle itself.
        /// </summary>
        public string InstallLocation
        {
            get
            {
                string path = Path.Combine(FETCH_BUNDLE_PATH, FETCH_BINARY_PATH);
                return path;
            }
        }

        public string ProcessName
        {
            get
            {
                return FETCH_PROCESS_NAME;
            }
        }

        public string GetCommandLineArgs(FetchEvent fetchEvent, string version)
        {
            fetchEvent.ThrowOnNull(() => fetchEvent);
            version.ThrowOnNullOrWhiteSpace(() => version);

            // Escape Passed Args - We send and args as a single string to the generic install method
            // Because of this limitation we must escape the args and pass to the install helper as a string
            // Args are escaped bc the InstallHelper will replace occurences of \, with just a , effectively removing all of the escape chars
            // from our string.
            var serializedJsonString = JsonConvert.SerializeObject(fetchEvent);
            // Commas are escaped first and quotes second, so the two replacements don't interfere.
            // For example {"a":1,"b":2} becomes {\"a\":1\,\"b\":2}.
            serializedJsonString = serializedJsonString.Replace(",", "\\,").Replace("\"", "\\\"");

            var jsonString = serializedJsonString;

            // Parameters are joined by a backslash followed by an ampersand, e.g.
            // event_mode=true\&plugin_version=1.2\&json=... when the version is 1.2.
            var args = $"event_mode=true\\&plugin_version={version}\\&json={jsonString}";
            return args;
        }
    }
}
