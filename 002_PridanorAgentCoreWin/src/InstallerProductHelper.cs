/*
 * Finds installed products by scanning the native and WOW6432Node Uninstall registry paths for
 * entries whose DisplayName starts with a search term, and removes the first match by running its
 * uninstall command. GetIds does the scan. It feeds GetId, which takes the first result, and the
 * static GetWinInstallerProducts, which gathers the results for each term. IsInstalled and
 * GetVersion store the first match in the productItem field for Uninstall to use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pridanor.Agent.Core.Utils;
using Pridanor.Agent.Core.Win.Models;
using Microsoft.Win32;

namespace Pridanor.Agent.Core.Win
{
    public class InstallerProductHelper : IProductHelper
    {
        private readonly EventLogger logger;

        private readonly string nameSearchTerm;
        private string id;
        private ProductItem productItem;

        public static IProductHelper Create(string nameSearchTerm)
        {
            return new InstallerProductHelper(nameSearchTerm);
        }

        private InstallerProductHelper(string searchTerm)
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
        /// Collects every match for each term in turn; an entry matching several terms appears once
        /// per term.
        /// </summary>
        public static List<ProductItem> GetWinInstallerProducts(string[] searchTerms)
        {
            var productItems = new List<ProductItem>();
            foreach (var searchTerm in searchTerms)
            {
                List<ProductItem> args;
                (Create(searchTerm) as InstallerProductHelper).GetIds(out args);
                if (args.Count > 0)
                    productItems.AddRange(args);
            }
            return productItems;
        }

        /// <summary>
        /// Returns the Id of the first match, with native-path entries ahead of WOW6432Node ones,
        /// or null with a null item when none match.
        /// </summary>
        public string GetId(out ProductItem productItem)
        {
            productItem = null;
            List<ProductItem> productItems;
            GetIds(out productItems);
            if (productItems.Count <= 0)
                return null;
            productItem = productItems[0];
            return productItem.Id;
        }

        /// <summary>
        /// Get all Ids associated with the search term.
        /// </summary>
        private void GetIds(out List<ProductItem> productItems)
        {
            productItems = new List<ProductItem>();
            // Both paths are read through the process's own registry view, keeping native entries
            // ahead of 32-bit ones.
            string[] registryPaths =
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };
            for (var index = 0; index < registryPaths.Length; ++index)
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(registryPaths[index]))
                {
                    if (subKey != null)
                    {
                        var subKeyNames = subKey.GetSubKeyNames();
                        for (var i = 0; i < subKeyNames.Length; i++)
                        {
                            using (var registryKey = subKey.OpenSubKey(subKeyNames[i]))
                            {
                                var displayName = registryKey.GetValue("DisplayName");
                                var version = (string) registryKey.GetValue("DisplayVersion");

                                // Skips entries whose DisplayName is missing, not a string, or
                                // does not begin with the term; the comparison is case-sensitive.
                                if (!displayName.IsNotNull() || !(displayName is string) ||
                                    !displayName.ToString().StartsWith(nameSearchTerm))
                                    continue;
                                // Writes the instance field, so after a scan it holds the last
                                // match until IsInstalled or GetVersion puts the first match there
                                // through GetId.
                                productItem = ProductItem.Create(subKeyNames[i], version, registryKey);
                                productItems.Add(productItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when nothing matches; otherwise success means only that the uninstall
        /// process exited with code 0, with no registry rescan.
        /// </summary>
        public bool Uninstall()
        {
            if (!IsInstalled())
                return true;

            var path = FileHelper.BuildFileName("Uninstall", productItem.Name, "log", true);
            FileHelper.EnsureLocalLogFileExists(path);
            this.logger.WriteInfo($"Uninstall command: {productItem.UninstallString}");
            SplitUninstallComponents(productItem.UninstallString, out var command, out var arguments);
            var start = new ProcessStartInfo(command, arguments);
            var process = Process.Start(start);
            process.WaitForExit();
            return process.ExitCode == 0;
        }

        private void SplitUninstallComponents(string uninstallString, out string command, out string arguments)
        {
            command = uninstallString.Trim('"');
            arguments = "";
            var index = uninstallString.StartsWith("\"") ? uninstallString.IndexOf("\" ", 1) + 1 : uninstallString.IndexOf(" ");
            // When no separator is found, the index is -1, or 0 for a quoted string with no
            // closing quote followed by a space; the whole trimmed string then stays the command
            // and the arguments stay empty.
            if (index <= 0)
                return;
            command = uninstallString.Substring(0, index).Trim('"');
            arguments = uninstallString.Substring(index + 1);
        }
    }
}
