/*
 * Runs the updater either from a console or under the Windows service control manager. If the
 * first argument is exactly "console", it starts the update host directly, waits for 'q' on
 * standard input and then stops it. Otherwise it writes an install ID to the registry if none
 * exists and hands an UpdateService to ServiceBase.Run.
 */
using System;
using System.ServiceProcess;
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Win;
using Microsoft.Win32;

namespace Pridanor.Agent.UpdateService
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(String[] args)
        {
            // Only an exact, case-sensitive first argument of "console" selects interactive mode;
            // no arguments or any other value runs as a service.
            if(args != null && (args.Length > 0) && (args[0] == "console"))
            {
                UpdateService updaterService = new UpdateService();
                updaterService.StartUpdaterService();

                Console.WriteLine("Enter 'q' to quit");
                while(Console.Read() != 'q');
                
                Console.WriteLine(Environment.NewLine);
                updaterService.StopUpdaterService();
            }
            else
            {
                UpdateService uploaderService = new UpdateService();
                ServiceBase[] ServicesToRun = new ServiceBase[] { uploaderService };
                // The install ID is checked before ServiceBase.Run, which blocks until the service
                // stops, and any error goes to the service's event logger.
                EnsureInstallIdExists(uploaderService.Logger());
                ServiceBase.Run(ServicesToRun);
            }
        }

        private static void EnsureInstallIdExists(ILogger logger)
        {
            try
            {
                // GetValue returns null when either the key or the value is missing, so both cases
                // lead to a new GUID being written; an existing value is left as it is.
                object registryKey = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Pridanor\Uploader", "InstallId", null);
                if (registryKey == null)
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Pridanor\Uploader", "InstallId", Guid.NewGuid().ToString());
                }
            }
            catch (Exception ex)
            {
                // A registry failure is logged and swallowed, so the service still starts without
                // an install ID.
                if (logger != null)
                {
                    logger.WriteError("Encountered an error creating the Install ID.", ex);
                }
            }
        }
    }
}
