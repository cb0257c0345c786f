using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Utils;
using Pridanor.Agent.Core.Win.Models;
using Microsoft.Win32;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Driver Uninstallation utility class.
    /// </summary>
    public static class DriverUninstallUtils
    {
        /// <summary>
        /// Retrieves command and arguments from a UninstallString command.
        /// </summary>
        /// <param name="uninstallString">The UninstallString command value.</param>
        /// <param name="command">Outputs the command component.</param>
        /// <param name="arguments">Outputs the arguments component.</param>
        public static void GetUninstallStringParts(string uninstallString, out string command, out string arguments)
        {
            command = arguments = "";

            if (!uninstallString.IsNullOrWhiteSpace())
            {
                var spacePosition = uninstallString.StartsWith("\"") ? uninstallString.IndexOf("\" ", 1) + 1 : uninstallString.IndexOf(' ');
                if (spacePosition > 0)
                {
                    command = uninstallString.Substring(0, spacePosition).Trim('"');
                    arguments = uninstallString.Substring(spacePosition + 1);
                }
            }
        }

        /// <summary>
        /// Checks if the Driver uninstallation script is available. Otherwise, manual uninstallation will be required.
        /// </summary>
        /// <param name="productItem">The Driver product.</param>
        /// <returns>True when the Driver fils uninstaller is missing.</returns>
        public static bool IsUninstallScriptMissing(ProductItem productItem)
        {
            productItem.ThrowOnNull(() => productItem);

            var result = true;

            var uninstallScriptPath = GetUninstallScriptPath(productItem);
            if (uninstallScriptPath != null)
            {
                result = !FileHelper.FileExists(uninstallScriptPath);
            }

            return result;
        }

        /// <summary>
        /// Parses the Driver install log to find out the uninstall script errors.
        /// </summary>
        /// <param name="productItem">The Driver product.</param>
        /// <param name="dpInstallLogPath">The Driver install log file path.</param>
        /// <returns>A string array with the list of errors from the log file.</returns>
        public static string[] GetUninstallScriptErrorsFromLog(ProductItem productItem, string dpInstallLogPath)
        {
            productItem.ThrowOnNull(() => productItem);
            dpInstallLogPath.ThrowOnInvalidPath(() => dpInstallLogPath);

            var result = new List<string>();

            var installLogLines = GetLinesFromFile(dpInstallLogPath);
            if (installLogLines.Count() > 0)
            {
                GetUninstallStringParts(productItem.UninstallString, out var command, out string commandArgs);

                var lastDpInstallErrorLine = installLogLines.LastOrDefault(l => l.Contains(commandArgs));
                if (lastDpInstallErrorLine.IsNotNull())
                {
                    int ini = installLogLines.ToList().LastIndexOf(lastDpInstallErrorLine);
                    for (var k = ini; k < installLogLines.Count(); k++)
                    {
                        result.Add(installLogLines[k]);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Tries removing the Driver product registry key.
        /// </summary>
        /// <param name="productItem">The Driver product whose registry key is removed.</param>
        /// <returns>True if removal was successful.</returns>
        public static bool ForceProductRegistryKeyRemoval(ProductItem productItem)
        {
            productItem.ThrowOnNull(() => productItem);

            bool result = false;

            if (!productItem.UninstallRegistryKey.IsNullOrWhiteSpace())
            {
                try
                {
                    var localMachine = Registry.LocalMachine;
                    string subKey = productItem.UninstallRegistryKey.Replace(localMachine.ToString() + @"\", "");

                    localMachine.DeleteSubKeyTree(subKey);
                    localMachine.Close();

                    result = true;
                }
                catch (Exception ex)
                {
                    var errorMsg = string.Format(@"Error removing Registry Key ""{0}""", productItem.UninstallRegistryKey);
                    new EventLogger().WriteError(errorMsg, ex);
                }
            }

            return result;
        }

        private static string GetUninstallScriptPath(ProductItem productItem)
        {
            productItem.ThrowOnNull(() => productItem);

            string result = null;
            var index = 0;

            GetUninstallStringParts(productItem.UninstallString, out var command, out var commandArgs);

            if (commandArgs.StartsWith(@""""))
            {
                index = commandArgs.IndexOf(@"""") + 1;
                result = commandArgs.Substring(index).Split('"')[0];
            }

            return result;
        }

        private static string[] GetLinesFromFile(string fileName)
        {
            string[] result = new string[0];

            try
            {
                result = File.ReadAllLines(fileName);
            }
            catch (Exception ex)
            {
                var errorMsg = string.Format("Error reading or accessing Driver Install Log File: {0}", fileName);
                new EventLogger().WriteError(errorMsg, ex);
            }

            return result;
        }
    }
}
