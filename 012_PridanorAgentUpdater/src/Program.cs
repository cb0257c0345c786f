/*
 * Entry point of an updater that installs an MSI package. It sets up event logging, exits with -1
 * unless the user is an administrator, then parses the arguments. On the first run (no /skipCopy)
 * it copies itself into a subfolder and starts that copy. The copy is started with /skipCopy, so
 * it takes the other branch: it runs Updater, blocks until the install finishes and exits with the
 * resulting code.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Utils;
using Pridanor.Agent.Core.Win;
using System;
using System.Diagnostics;
using System.Reflection;

namespace Pridanor.Agent.Updater
{
    class Program
    {
        private const string DIRECTORY_TO_RUN_FROM = "UpdaterTemp";
        private static ILogger logger;

        static void Main(string[] args)
        {
            // Must run before CheckAdminRights, which writes through the static logger and would
            // hit a null field otherwise.
            InitLogging(args);
            CheckAdminRights();
            Environment.Exit(Run(args));
        }

        private static int Run(string[] args)
        {
            UpdaterCommandLineParams updaterParams;
            if (!UpdaterCommandLineParams.TryParseCommandLine(args, out updaterParams))
            {
                // On failure the parser hands back a blank instance rather than null, so GetUsage
                // can still be called here.
                Console.WriteLine(updaterParams.GetUsage());
                return -1;
            }

            if (!updaterParams.IsCopySkipped)
            {
                var launcher = new SelfLauncher();
                // Here 0 only means the copy was started; the install result belongs to the
                // relaunched process, not to this one.
                var result = launcher.RunInsideDirectory(updaterParams, DIRECTORY_TO_RUN_FROM);
                return result;
            }

            var updater = new Updater();
            updater.Start(updaterParams);
            // The install runs on a worker thread, so the main thread must block here before
            // reading ExitCode.
            updater.WaitUntilFinished();
            return updater.ExitCode;
        }

        private static void CheckAdminRights()
        {
            if (!EnvironmentTools.IsUserInAdminRole())
            {
                logger.WriteError("Command must be executed with Administrator privileges.");
                // Exits the process directly, so Run is never reached without admin rights.
                Environment.Exit(-1);
            }
        }

        private static void InitLogging(string[] args)
        {
            EventLogger.SetSource(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName);
            logger = new EventLogger();

            logger.WriteInfo(String.Format("Running Updater: {0} {1}", Assembly.GetExecutingAssembly().CodeBase, String.Join(" ", args)));
        }
    }
}
