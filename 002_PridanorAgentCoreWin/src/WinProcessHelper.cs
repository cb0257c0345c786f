using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Process details from the process API, with the command line and services from WMI.
    /// </summary>
    public class WinProcessHelper : IProcessHelper
    {
        ILogger logger;

        public WinProcessHelper(ILogger logger)
        {
            ObjectExtensions.ThrowOnNull(logger, () => logger);
            this.logger = logger;
        }

        public bool TryGetProcessInfo(int processId, out ProcessInfo processInfo)
        {
            processInfo = null;
            try
            {
                var process = Process.GetProcessById(processId);
                processInfo = new ProcessInfo(processId, process.ProcessName, "", process.MainModule.FileName, GetCommandLine(processId));
            }
            catch (Exception ex)
            {
                logger.WriteError(string.Format("unable to get process info for process id: {0}", processId), ex);
            }
            return processInfo.IsNotNull();
        }

        /// <summary>
        /// Stops the service that runs in the process, if there is one.
        /// </summary>
        public bool TryKillProcessAsService(int processId)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT Name FROM Win32_Service WHERE ProcessId = {processId}"))
                {
                    foreach (ManagementObject service in searcher.Get())
                    {
                        using (var controller = new ServiceController((string)service["Name"]))
                        {
                            controller.Stop();
                            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteError(string.Format("unable to stop the service of process id: {0}", processId), ex);
            }
            return false;
        }

        public SimpleProcessInfo[] GetRunningProcesses()
        {
            var procList = new List<SimpleProcessInfo>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    procList.Add(new SimpleProcessInfo(process.Id, process.ProcessName));
                }
                catch (InvalidOperationException)
                {
                    // the process exited before its name could be read
                }
            }
            return procList.ToArray();
        }

        /// <summary>
        /// Null when WMI cannot tell it.
        /// </summary>
        private string GetCommandLine(int processId)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {processId}"))
                {
                    foreach (ManagementObject process in searcher.Get())
                        return (string)process["CommandLine"];
                }
            }
            catch (Exception ex)
            {
                logger.WriteWarning(string.Format("unable to get the command line of process id: {0}, {1}", processId, ex.Message));
            }
            return null;
        }
    }
}
