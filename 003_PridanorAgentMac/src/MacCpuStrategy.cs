/*
 * Reports the CPU brand string by running sysctl for machdep.cpu.brand_string and stripping the
 * key prefix from the output line.
 */
using Pridanor.Agent.Core.Utils;
using System;
using System.Diagnostics;

namespace Pridanor.Agent.Mac
{
    public class MacCpuStrategy : ICpuStrategy
    {

        public string CpuId
        {
            get
            {
                string output = "";
                string optionsVar = "machdep.cpu.brand_string";
                string commandVar = "sysctl";
                var process = Process.Start(new ProcessStartInfo
                {
                    FileName = commandVar,
                    Arguments = optionsVar,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = false,
                });

                // Each line read overwrites the previous one, so only the last line is kept.
                while (!process.StandardOutput.EndOfStream)
                    output = process.StandardOutput.ReadLine();

                // For output "machdep.cpu.brand_string: X" the prefix is 26 characters long, so X
                // is returned.
                var prefix = String.Format("{0}: ", optionsVar);
                output = output.Substring(prefix.Length);

                return output;
            }
        }

    }
}
