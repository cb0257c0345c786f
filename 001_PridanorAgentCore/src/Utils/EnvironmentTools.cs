using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security.Principal;

namespace Pridanor.Agent.Core.Utils
{
    /// <summary>
    /// Environment tools contains methods for gathering information about the
    /// operating environment.
    /// </summary>
    public static class EnvironmentTools
    {
        /// <summary>
        /// Gets the machine's OS version.
        /// </summary>
        /// <returns>OS version.</returns>
        public static string GetOS()
        {
            string osVersion = Environment.OSVersion.VersionString;
            return GetOSFriendlyName() + " (" + osVersion + ")";
        }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        /// <returns>User name.</returns>
        public static string GetUserName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Determines if the current user is a member of the administrators role.
        /// </summary>
        /// <returns>True if current user is an admin.</returns>
        public static bool IsUserInAdminRole()
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal p = new WindowsPrincipal(id);
            return p.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Gets the machine name.
        /// </summary>
        /// <returns>Machine name.</returns>
        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Returns a list detailing the versions of .Net installed
        /// </summary>
        /// <returns>List of installed .Net versions</returns>
        public static List<string> GetDotNetVersions()
        {
            List<string> versions = new List<string>();
            string dotNet = DotNet45PlusInstalledVersion();
            if (!String.IsNullOrEmpty(dotNet)) versions.Add(dotNet);
            return versions;
        }

        /// <summary>
        /// Checks the registry for installed IE version.  Returns false if not
        /// found or if the registry entry is missing.
        /// </summary>
        /// <returns>True if the given IE version is installed</returns>
        public static bool IsInstalledIEVersion(int version)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                // Only windows based systems will contain the registry entry
                RegistryKey reg = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer");

                if (reg != null)
                {
                    // Check version if available
                    object regsvcVersion = reg.GetValue("svcVersion");
                    if (regsvcVersion != null && regsvcVersion.ToString().StartsWith(version.ToString()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static int? DotNetReleaseIdentifier()
        {
            using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
            {
                if (ndpKey != null)
                {
                    return (int?)ndpKey.GetValue("Release");
                }

                return null;
            }
        }

        private static string DotNet45PlusInstalledVersion()
        {
            int? releaseIdentifier = DotNetReleaseIdentifier();
            if (releaseIdentifier.HasValue) return GetDotNet45PlusVersion(releaseIdentifier.Value);
            return null; // .NET 4.5 is not installed
        }

        private static string GetDotNet45PlusVersion(int releaseKey)
        {
            if (releaseKey >= 460798) return "4.7";
            if (releaseKey >= 394802) return "4.6.2";
            if (releaseKey >= 394254) return "4.6.1";
            if (releaseKey >= 393295) return "4.6";
            if (releaseKey >= 379893) return "4.5.2";
            if (releaseKey >= 378675) return "4.5.1";
            return "4.5"; // already checked when deciding what to call this method
        }

        private static string GetOSFriendlyName()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                    return "Win 3.1";

                case PlatformID.Win32Windows:
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            return "Win95";

                        case 10:
                            return "Win98";

                        case 90:
                            return "WinME";
                    }
                    break;

                case PlatformID.Win32NT:
                    int minor = Environment.OSVersion.Version.Minor;
                    int major = Environment.OSVersion.Version.Major;

                    switch (major)
                    {
                        case 3:
                            return "NT 3.51";

                        case 4:
                            return "NT 4.0";

                        case 5:
                            switch (minor)
                            {
                                case 0:
                                    return "Win2000";

                                case 1:
                                    return "WinXP";

                                case 2:
                                    return "Win2003";
                            }
                            break;

                        case 6:
                            //If running Windows Server 2008 or above then the minor version will be 0
                            //Parse the version from current version to make sure that we have the right one
                            string currentVersion = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion", "");
                            if (!currentVersion.IsNullOrWhiteSpace())
                            {
                                minor = Convert.ToInt32(currentVersion.Split('.')[1]);
                            }

                            if (minor == 0)
                            {
                                return "Vista/Win2008Server";
                            }
                            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "");
                    }
                    break;

                case PlatformID.WinCE:
                    return "Win CE";

                case PlatformID.Unix:
                    return "OS X";
            }
            return "Unknown";
        }
    }
}
