using Microsoft.VisualBasic.Devices;
using Pridanor.Fetch.Core.Interfaces;
using System;
using System.Reflection;

namespace Pridanor.Fetch.Win
{
    /// <summary>
    /// This machine's details for the upload report.
    /// </summary>
    public class ComputerInformation : IComputerInformation
    {
        public string OperatingSystem { get { return Environment.OSVersion.VersionString; } }

        /// <summary>
        /// The report reads this as "the system is 64-bit" (a 32-bit Fetch on a 64-bit Windows runs under WOW64).
        /// </summary>
        public bool IsWow64 { get { return Environment.Is64BitOperatingSystem; } }

        public string SystemCPU { get { return $"{Environment.ProcessorCount} x {Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")}".TrimEnd(); } }

        public string SystemRAM { get { return $"{new ComputerInfo().TotalPhysicalMemory / (1024 * 1024)} MB"; } }

        public string AppVersionInfo { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
    }
}
