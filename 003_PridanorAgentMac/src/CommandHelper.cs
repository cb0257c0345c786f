/*
 * Runs an external command and returns its exit code, optionally capturing its output. Both public
 * entry points funnel into the private Execute, which redirects stdout and stderr only when output
 * is wanted. QuoteArgument builds values that can be spliced into the single arguments string
 * those calls take.
 */
using System.Diagnostics;
using System.Text;

namespace Pridanor.Agent.Mac
{
    public static class CommandHelper
    {
        public static int Execute(string commandName, string commandArgs)
        {
            string output = null;
            return Execute(commandName: commandName, commandArgs: commandArgs, getOutput: false, output: out output);
        }

        public static int ExecuteWithOutput(string commandName, string commandArgs, out string output)
        {
            return Execute(commandName: commandName, commandArgs: commandArgs, getOutput: true, output: out output);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. For example, a"b\c becomes "a\"b\\c", and null becomes an empty
        /// quoted pair.
        /// </summary>
        public static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";

            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static int Execute(string commandName, string commandArgs, bool getOutput, out string output)
        {            
            output = null;
            var builder = new StringBuilder();

            var scriptProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = commandName,
                    Arguments = commandArgs,                    
                    RedirectStandardOutput = getOutput,
                    RedirectStandardError = getOutput,
                    UseShellExecute = !getOutput // must be false if redirecting output
                }
            };

            scriptProcess.Start();

            if (getOutput)
            {
                // ReadLine returns null at the end of the stream, ending the read.
                string line;
                // All of stdout is read before stderr is touched, and both are joined in that
                // order into one string, so callers see stdout lines first.
                while ((line = scriptProcess.StandardOutput.ReadLine()) != null)
                {
                    builder.AppendLine(line);
                }

                while ((line = scriptProcess.StandardError.ReadLine()) != null)
                {
                    builder.AppendLine(line);
                }
            }
            // Without capture the builder stays empty, so output comes back as an empty string
            // rather than null.
            output = builder.ToString();
            // Waiting here, after the reads, lets ExitCode be read on the next line.
            scriptProcess.WaitForExit();

            return scriptProcess.ExitCode;
        }
    }
}
