/*
 * Reads the processor id through WMI's Win32_Processor class; with several processors the last one
 * enumerated wins, and an empty string is returned when the query yields none.
 */
using System.Management;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Win
{
    public class WinCpuStrategy : ICpuStrategy
    {
        public string CpuId
        {
            get
            {
                string cpuId = "";
                var managementObjectSearcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
                foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                    cpuId = (string)managementObject["ProcessorId"];
                return cpuId;
            }
        }
    }
}
