/*
 * Locates and inspects the installed Fetch executable on Windows and builds its command line. The
 * install path comes from the 32-bit registry view, and Version reads the product version of the
 * file at that path.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using Pridanor.Agent.Core.Fetch;

namespace Pridanor.Agent.Core.Win.Fetch
{
    public class WinFetchHelper : IFetchHelper
    {
        private ILogger logger;
        private const string EXECUTABLE_NAME_WINDOWS = "Pridanor.Fetch.exe";
        private const string PROCESS_NAME_WINDOWS = "Pridanor.Fetch";

        public WinFetchHelper(ILogger logger)
        {
            ObjectExtensions.ThrowOnNull(logger, () => logger);

            this.logger = logger;
        }
        
        #region IFetchHelper implementation

        public bool IsFetchRunning
        {
            // True when at least one process named Pridanor.Fetch is running on the machine.
            get { return Process.GetProcessesByName(PROCESS_NAME_WINDOWS).Length != 0; }
        }

        public bool IsFetchInstalled
        {
            get { return FetchInstallChecker.IsFetchInstalled(this, logger); }
        }

        public string Version
        {
            get { return FileVersionInfo.GetVersionInfo(InstallLocation).ProductVersion; }
        }

        public string InstallLocation
        {
            get
            {
                string dir = null;
                
                // Opens HKLM\SOFTWARE\Pridanor through the 32-bit registry view, so a 64-bit
                // process reads the same redirected key as a 32-bit one.
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Pridanor\\");
                if (key != null)
                {
                    var location = key.GetValue("Location", null) as string;
                    if (!location.IsNullOrWhiteSpace()) dir = Path.Combine(location, EXECUTABLE_NAME_WINDOWS);
                    key.Close();
                }

                // Null when the key or its Location value is missing or blank; otherwise Location
                // joined with Pridanor.Fetch.exe.
                return dir;
            }
        }

        public string ProcessName
        {
            get { return PROCESS_NAME_WINDOWS; }
        }

        public string GetCommandLineArgs(FetchEvent fetchEvent, string version)
        {
            ObjectExtensions.ThrowOnNull(fetchEvent, () => fetchEvent);
            version.ThrowOnNullOrWhiteSpace(() => version);

            // Removes every space, including those inside string values, and turns double quotes
            // into single ones so the JSON fits in one quoted argument: {"a":"b c"} with version 2
            // yields /Event "{'a':'bc'}" 2.
            string json = JsonConvert.SerializeObject(fetchEvent);
            json = json.Replace(" ", "");
            json = json.Replace("\"", "\'");

            return string.Format("/Event \"{0}\" {1}", json, version);
        }

        #endregion

    }

}
