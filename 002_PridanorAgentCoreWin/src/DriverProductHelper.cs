/*
 * Finds driver packages listed in the machine's Uninstall registry keys by the start of each
 * entry's DisplayName, and removes one by running its uninstall command. Every lookup rescans the
 * registry through GetUninstallProductKeys and IsDriverProduct. The instance methods keep the
 * latest match in the id and productItem fields, which Uninstall, RunUninstallScript and
 * DetectUninstallErrors then read, so IsInstalled must refresh them before the script runs. When
 * the script fails, errors come from a missing-script check or the DPInst log, and a found error
 * leads to forced removal of the registry key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pridanor.Agent.Core.Win.Models;
using Microsoft.Win32;

namespace Pridanor.Agent.Core.Win
{
    public class DriverProductHelper : IProductHelper
    {
        /// <summary>
        /// Used only by the static GetDriverProducts listing; instances match on the term passed to
        /// Create instead.
        /// </summary>
        private const string driverPackageSearchTerm = "Windows Driver Package - ";
        private const string uninstallerRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Kept unexpanded so the error message shows the variable form; it is expanded only when
        /// the log is read.
        /// </summary>
        private const string dpInstallLogPath = @"%SystemRoot%\DPINST.LOG";

        private readonly EventLogger logger;

        private readonly string nameSearchTerm;
        /// <summary>
        /// Both are overwritten on every GetId call made through IsInstalled or GetVersion.
        /// </summary>
        private string id;
        private ProductItem productItem;

        public string UninstallError { get; private set; }

        public static IProductHelper Create(string driverPackageSearchTerm)
        {
            return new DriverProductHelper(driverPackageSearchTerm);
        }

        private DriverProductHelper(string searchTerm)
        {
            logger = new EventLogger();
            searchTerm.ThrowOnNullOrWhiteSpace(() => searchTerm);
            nameSearchTerm = searchTerm;
        }

        public bool IsInstalled()
        {
            id = GetId(out productItem);
            return id != null;
        }

        public string GetVersion()
        {
            id = GetId(out productItem);
            return productItem?.Version;
        }

        /// <summary>
        /// Returns every entry in both registry views whose DisplayName begins with the class
        /// prefix, closing each key after it is checked.
        /// </summary>
        public static List<ProductItem> GetDriverProducts()
        {
            var driverProductItems = new List<ProductItem>();
            foreach (var subKey in GetUninstallProductKeys())
            {
                ProductItem productItem;
                if (IsDriverProduct(subKey, driverPackageSearchTerm, out productItem))
                    driverProductItems.Add(productItem);

                subKey.Close();
            }

            return driverProductItems;
        }

        /// <summary>
        /// Returns the subkey name of the first match, or null with a null item when nothing
        /// matches; 32-bit view keys are checked before 64-bit ones because of the order
        /// GetUninstallProductKeys builds.
        /// </summary>
        public string GetId(out ProductItem driverProductItem)
        {
            driverProductItem = null;
            string id = null;
            foreach (var subKey in GetUninstallProductKeys())
            {
                if (IsDriverProduct(subKey, nameSearchTerm, out driverProductItem))
                {
                    id = driverProductItem.Id;
                    break;
                }

                subKey.Close();
            }
            return id;
        }

        /// <summary>
        /// Returns true at once when nothing is installed. Otherwise the result comes from a fresh
        /// registry scan rather than the script's exit code, so a failed script whose key was then
        /// force-removed still counts as success.
        /// </summary>
        public bool Uninstall()
        {
            if (!IsInstalled())
                return true;

            logger.WriteInfo($"Uninstall command: {productItem.UninstallString}");
            if (!RunUninstallScript())
            {
                DetectUninstallErrors();
                // The key is removed only when a cause was identified; a nonzero exit with no
                // cause found leaves the entry in place.
                if (UninstallError != null)
                {
                    DriverUninstallUtils.ForceProductRegistryKeyRemoval(productItem);
                }
            }

            return !IsInstalled();
        }

        /// <summary>
        /// Runs the uninstall script.
        /// </summary>
        /// <returns>True if the script exited successfully, false otherwise.</returns>
        private bool RunUninstallScript()
        {
            // The stored uninstall string already carries the /quiet flag; this call blocks until
            // the process ends.
            DriverUninstallUtils.GetUninstallStringParts(productItem.UninstallString, out string uninstallScriptPath, out string uninstallScriptParameters);
            var procStartInfo = new ProcessStartInfo(uninstallScriptPath, uninstallScriptParameters);
            var uninstallScript = Process.Start(procStartInfo);
            uninstallScript.WaitForExit();

            return uninstallScript.ExitCode == 0;
        }

        /// <summary>
        /// A key matches when its DisplayName exists and starts with searchTerm, using a
        /// case-sensitive, culture-aware comparison.
        /// </summary>
        private static bool IsDriverProduct(
            RegistryKey productItemKey,
            string searchTerm,
            out ProductItem driverProductItem)
        {
            driverProductItem = null;
            var name = (string) productItemKey.GetValue("DisplayName");
            if (name != null && name.StartsWith(searchTerm))
            {
                var uninstallString = (string) productItemKey.GetValue("UninstallString");
                // Appended even when UninstallString is absent, in which case the result is just "
                // /quiet".
                uninstallString += " /quiet";

                // Id is the last segment of the key name, e.g. ...\Uninstall\Pkg1 gives Pkg1.
                var id = productItemKey.Name.Substring(productItemKey.Name.LastIndexOf(@"\") + 1);
                driverProductItem = new ProductItem
                {
                    Id = id,
                    Name = name,
                    Version = (string) productItemKey.GetValue("DisplayVersion"),
                    UninstallString = uninstallString,
                    UninstallRegistryKey = productItemKey.ToString()
                };
            }
            return driverProductItem.IsNotNull();
        }

        private static List<RegistryKey> GetUninstallProductKeys()
        {
            // Both the 32-bit and 64-bit views are opened so packages registered under either are
            // found; results keep that order.
            var localMachineSubKeys = new[]
            {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
            };

            var uninstallSubKeys = new List<RegistryKey>();
            foreach (var machineSubKey in localMachineSubKeys)
            {
                var uninstallSubKey = machineSubKey.OpenSubKey(uninstallerRegistryPath);
                if (uninstallSubKey != null)
                {
                    var uninstallProductNames = uninstallSubKey.GetSubKeyNames();
                    for (var i = 0; i < uninstallProductNames.Length; i++)
                    {
                        var uninstallProductSubKey = uninstallSubKey.OpenSubKey(uninstallProductNames[i]);
                        uninstallSubKeys.Add(uninstallProductSubKey);
                    }
                }
            }
            return uninstallSubKeys;
        }

        /// <summary>
        /// Sets UninstallError to null, or to a message for the first cause found: a missing script
        /// is reported alone, otherwise DPInst log errors are listed after a header line.
        /// </summary>
        private void DetectUninstallErrors()
        {
            UninstallError = null;
            if (DriverUninstallUtils.IsUninstallScriptMissing(productItem))
            {
                UninstallError = $@"Script {productItem.UninstallString} doesn't exist!";
                return;
            }

            // For example, with SystemRoot set to C:\Windows the log read is
            // C:\Windows\DPINST.LOG.
            var uninstallScriptErrors = DriverUninstallUtils.GetUninstallScriptErrorsFromLog(productItem, Environment.ExpandEnvironmentVariables(dpInstallLogPath));
            if (uninstallScriptErrors.Length <= 0)
                return;

            UninstallError = $@"Uninstallation of {productItem.UninstallString} failed. See {dpInstallLogPath}.
                {Environment.NewLine}{string.Join("\n", uninstallScriptErrors)}";
        }
    }
}
