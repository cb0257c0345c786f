/*
 * Copies the running updater executable into a named folder, along with every directly referenced
 * assembly whose name contains "pridanor". It then starts that copy with the same options plus
 * /skipCopy and does not wait for it. Errors during copying or starting are logged and turned into
 * -1; a successful start returns 0. Argument checks happen before the try block, so their
 * exceptions reach the caller instead of becoming -1.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Utils;
using Pridanor.Agent.Core.Win;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Pridanor.Agent.Updater
{
    public class SelfLauncher
    {
        /// <summary>
        /// Compared against the lowercased assembly name, so the match ignores case.
        /// </summary>
        private const string LORDATOR_DEPENDENT_DLL_SEARCH_TERM = "pridanor";
        private ILogger logger = new EventLogger();

        public int RunInsideDirectory(UpdaterCommandLineParams updaterParams, string directory)
        {
            updaterParams.ThrowOnNull(() => updaterParams);
            directory.ThrowOnNullOrWhiteSpace(() => directory);
            // These checks sit outside the try below, so a bad argument throws to the caller
            // rather than returning -1.
            directory.ThrowOnInvalidFileName(() => directory);

            try
            {
                var updaterBinaryLocation = CopySelfToFolder(directory);
                logger.WriteInfo(String.Format("Updater copied self to new location {0}", updaterBinaryLocation));

                ExecuteCopiedBinary(updaterBinaryLocation, updaterParams);

                return 0;
            }
            catch (Exception ex)
            {
                logger.WriteError("Updater failed to copy and launch self", ex);

                return -1;
            }
        }

        private string CopySelfToFolder(string folderName)
        {
            var destinationLocation = FileHelper.EnsureLocalDirectoryExists(folderName);
            var updaterFileName = Assembly.GetExecutingAssembly().GetName().Name + ".exe";
            var updaterFile = FileHelper.BuildLocalFilePath(updaterFileName);
            var updaterUri = Path.Combine(destinationLocation, updaterFileName);

            // Overwrite is enabled so that a copy left by an earlier run is replaced rather than
            // making File.Copy throw.
            File.Copy(updaterFile, updaterUri, true);

            //Copy lordator dependencies
            foreach (var assemblyName in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
            {
                // For example, a reference named "Pridanor.Agent.Core" lowercases to
                // "pridanor.agent.core", matches, and Pridanor.Agent.Core.dll is copied; System
                // references do not match and are skipped. Only direct references are scanned, not
                // their own dependencies.
                if (assemblyName.Name.ToLower().Contains(LORDATOR_DEPENDENT_DLL_SEARCH_TERM))
                {
                    var sourceDLLPath = FileHelper.BuildLocalFilePath(assemblyName.Name + ".dll");
                    var destinationDLLPath = Path.Combine(destinationLocation, assemblyName.Name + ".dll");
                    File.Copy(sourceDLLPath, destinationDLLPath, true);
                }
            }
            return updaterUri;
        }

        private void ExecuteCopiedBinary(string updaterBinaryLocation, UpdaterCommandLineParams updaterParams)
        {
           string cmdLineArgs = updaterParams.ToCommandLineArgs();
            // Run only calls this when IsCopySkipped is false, so ToCommandLineArgs has not
            // already added the switch and it appears once.
            cmdLineArgs += " /skipCopy";  // so that it doesn't keep creating new directories

            // Process.Start returns as soon as the process is launched, so this process can exit
            // while the copy does the install.
            Process.Start(new System.Diagnostics.ProcessStartInfo(updaterBinaryLocation, cmdLineArgs));

            //no need to wait
        }
    }
}
