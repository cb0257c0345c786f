/*
 * Runs an MSI install on a background thread through MsiHelper and reports completion through a
 * flag that the calling thread polls. Callers use Start and then WaitUntilFinished. ExitCode stays
 * -1 until one of the two install callbacks sets it to 0 or -1 from the reported code. On
 * completion a named service is started before the result is judged. In interactive sessions the
 * callbacks wait for a key press before setting the flag.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Win;
using System;
using System.Threading;

namespace Pridanor.Agent.Updater
{
    public class Updater
    {
        private ILogger logger = new EventLogger();
        private bool IsFinished;

        public int ExitCode { get; set; }

        public Updater()
        {
            // Stays -1 if neither install event ever fires.
            ExitCode = -1;
        }

        public void Start(UpdaterCommandLineParams updaterParams)
        {
            updaterParams.ThrowOnNull(() => updaterParams);

            var msg = "Updating LordaTor Agent from " + updaterParams.MsiPath;
            logger.WriteInfo(msg);

            var updateThread = new Thread(StartUpdate);
            updateThread.Start(updaterParams);
        }

        public void WaitUntilFinished()
        {
            // Polls every 250 ms; it returns only once a callback sets the flag, so if MsiHelper
            // raises neither event this loop never ends.
            while (!IsFinished)
            {
                Thread.Sleep(250);
            }
        }

        private void StartUpdate(Object parameters)
        {
            UpdaterCommandLineParams arguments = (UpdaterCommandLineParams)parameters;

            var msiHelper = new MsiHelper(arguments.MsiPath, arguments.Url);
            msiHelper.InstallFailed += failedCallback;
            // Handlers are attached before StartInstall so an event raised during the call is not
            // missed.
            msiHelper.InstallCompleted += completedCallback;

            msiHelper.StartInstall();
        }

        private void completedCallback(object sender, InstallCompletedEventArgs e)
        {
            var serviceHelper = new ServiceHelper("Pridanor Updater Service", logger);
            // The service is started on any completion, before HandleResponse decides whether the
            // reported code counts as success.
            serviceHelper.StartService();

            ExitCode = HandleResponse(e);
            PromptForAnyKey();
            // Set last so that ExitCode is assigned and any key prompt is answered before the
            // waiting thread reads the result.
            IsFinished = true;
        }

        private static void PromptForAnyKey()
        {
            // Without a console user, ReadKey could block or fail, so the prompt is skipped.
            if (Environment.UserInteractive)
            {
                Console.WriteLine("Press any key to continue");
                Console.ReadKey();
            }
        }

        private void failedCallback(object sender, InstallFailedEventArgs e)
        {
            ExitCode = HandleResponse(e);
            PromptForAnyKey();
            IsFinished = true;
        }

        private int HandleResponse(InstallEventArgsBase e)
        {
            var msg = String.Format("message: {0}, code: {1}", e.Message, e.Code);

            // Only code 1 counts as success and maps to exit code 0; any other code, for example
            // 2, is logged as an error and gives -1.
            if (e.Code== 1)
            {
                logger.WriteInfo(msg);
                return 0;
            }

            logger.WriteError(msg);
            return -1;
        }
    }
}
