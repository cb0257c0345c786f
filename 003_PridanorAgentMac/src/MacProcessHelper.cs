/*
 * Gives process information on macOS. TryGetProcessInfo runs ps for one process ID and derives the
 * command line and executable path from its text output, while GetRunningProcesses lists the ID
 * and name of each process that can still be read. The ps output is parsed by column: the header's
 * COMMAND offset marks where the command text starts on the next line.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Pridanor.Agent.Mac
{
    public class MacProcessHelper : IProcessHelper
    {
        ILogger logger;

        public MacProcessHelper(ILogger logger)
        {
            this.ThrowOnNull(() => logger);
            this.logger = logger;
        }


        /// <summary>
        /// Returns true only when ps exits with 0 and the name lookup and parsing finish without an
        /// exception; failures in that step are logged and leave processInfo null.
        /// </summary>
        public bool TryGetProcessInfo(int processId, out ProcessInfo processInfo)
        {
            processInfo = null;

            var cmdName = "ps";
            var cmdArgs = processId.ToString();

            logger.WriteInfo(string.Format("getting process info with command $: {0} {1}", cmdName, cmdArgs));

            string psOutput = "";

            var result = CommandHelper.ExecuteWithOutput(cmdName, cmdArgs, out psOutput);
            if (result == 0)// Success
            {
                try
                {
                    // GetProcessById throws when no process has that ID, which lands in the catch
                    // below.
                    var processName = Process.GetProcessById(processId).ProcessName;
                    var processPath = parseExecutablePath(psOutput, processName);
                    var cmdline = parseCommandLine(psOutput);
                    processInfo = new ProcessInfo(processId, processName, "", processPath, cmdline);
                }
                catch (Exception ex)
                {
                    var errMessage = string.Format("unable to get process info for process id: {0}", processId);
                    logger.WriteError(errMessage, ex);
                }
            }


            return processInfo.IsNotNull();
        }

        public bool TryKillProcessAsService(int processId)
        {
            throw new NotSupportedException("killing services not needed for main tray app");
        }

        public SimpleProcessInfo[] GetRunningProcesses()
        {
            var procList = new List<SimpleProcessInfo>();
            var processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                try
                {
                    var procInfo = new SimpleProcessInfo(process.Id, process.ProcessName);
                    procList.Add(procInfo);
                }
                catch (InvalidOperationException iop)
                {
                    // catches exceptions from processes that terminate before we can access it
                }
            }
            return procList.ToArray();
        }

        /// <summary>
        /// Finds where COMMAND begins in the header line and cuts the text after the header from
        /// that same column. With COMMAND at column 27, the result is everything from index 27 of
        /// the second line onward, including any later lines. Returns null when there is no newline
        /// after a non-empty header, nothing follows it, or the header has no COMMAND.
        /// </summary>
        private static string parseCommandLine(string psOutput)
        {
            string cmdline = null;
            int endOfFirstLine = psOutput.IndexOf(Environment.NewLine);
            if (endOfFirstLine > 0)
            {
                string firstLine = psOutput.Substring(0, endOfFirstLine);
                string remainder = psOutput.Substring(endOfFirstLine + Environment.NewLine.Length);

                if (remainder.Length > 0)
                {
                    int cmdindex = firstLine.IndexOf("COMMAND");
                    if (cmdindex >= 0)
                    {
                        cmdline = remainder.Substring(cmdindex);

                    }
                } // else no second line
            }// else no second line

            return cmdline;
        }

        /// <summary>
        /// Cuts the command line just after the first occurrence of the name followed by a space,
        /// otherwise after the name's last occurrence. For
        /// "/Applications/Tool.app/Contents/MacOS/Tool --x" and the name Tool, the ".app"
        /// occurrence has no space after it, so the result is
        /// "/Applications/Tool.app/Contents/MacOS/Tool". Returns null when the name does not occur.
        /// </summary>
        private static string parseExecutablePath(string psOutput, string processName)
        {
            string processPath = null;

            var cmdline = parseCommandLine(psOutput);

            // take the substring up to and including the processName plus a trailing space (1st)
            // or including the processName (2nd try) first occurrence
            if (cmdline != null)
            {
                int index = cmdline.IndexOf(processName + " ");
                if (index >= 0)
                    processPath = cmdline.Substring(0, index + processName.Length);
                else
                {
                    index = cmdline.LastIndexOf(processName);
                    if (index >= 0)
                        processPath = cmdline.Substring(0, index + processName.Length);
                }
            }

            return processPath;
        }
    }
}
