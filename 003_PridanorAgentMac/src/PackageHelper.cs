/*
 * Installs a macOS package with the system installer tool, after making sure the file carries a
 * .pkg extension and that pkgutil reports the expected installer signature. Each step shells out
 * through CommandHelper. A failed signature check stops the install and returns false; otherwise
 * the result is true only when installer exits with 0.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Extensions;
using System;
using System.Security.Policy;

namespace Pridanor.Agent.Mac
{
    public class PackageHelper
    {
        public static bool Install(string pkgFilePath, ILogger logger)
        {
            pkgFilePath.ThrowOnInvalidPath(() => pkgFilePath);
            pkgFilePath = EnsurePkgExtension(pkgFilePath, logger);
            if (!CheckSignature(pkgFilePath, logger))
                return false;

            var cmdName = "installer";
            // The path goes through QuoteArgument so spaces or quotes in it stay one argument; the
            // package is installed to the root volume.
            var cmdArgs = string.Format("-pkg {0} -target / -dumplog", CommandHelper.QuoteArgument(pkgFilePath));

            logger.WriteInfo(string.Format("Installing with command $: {0} {1}", cmdName, cmdArgs));

            var result = CommandHelper.Execute(cmdName, cmdArgs);

            return result == 0;
        }

        /// <summary>
        /// A path not ending in .pkg is renamed on disk with mv to the same name with the pkg
        /// extension, and that new path is used by the following steps.
        /// </summary>
        private static string EnsurePkgExtension(string filePath, ILogger logger)
        {

            string newFilePath = null;
            if (filePath.EndsWith(".pkg"))
            {
                newFilePath = filePath;
            }            
            else
            {
                newFilePath = Core.Utils.FileHelper.ReplaceExtension(filePath, "pkg");
                var cmdName = "mv";
                var cmdArgs = $"{CommandHelper.QuoteArgument(filePath)} {CommandHelper.QuoteArgument(newFilePath)}";

                logger.WriteInfo(string.Format("Moving file with command $: {0} {1}", cmdName, cmdArgs));

                CommandHelper.Execute(cmdName, cmdArgs);
            }


            return newFilePath;
        }

        /// <summary>
        /// Success needs pkgutil to exit with 0 and the combined stdout and stderr text to contain
        /// expectedOutput verbatim; on failure that text is logged.
        /// </summary>
        private static bool CheckSignature(string filepath, ILogger logger)
        {
            var cmdName = "pkgutil";
            var cmdArgs = "--check-signature " + CommandHelper.QuoteArgument(filepath);

            logger.WriteInfo("Checking signature of \"" + filepath + "\"");

            string output;
            int result = CommandHelper.ExecuteWithOutput(cmdName, cmdArgs, out output);

            var expectedOutput = "1. Developer ID Installer: PridaNor, Inc. (TEAMID0000)";
            var success =  result == 0 && output.Contains(expectedOutput);
            if (!success)
                logger.WriteError("signature check failed for " + filepath + " - " +  output);
            return success; 
        }
    }
}
