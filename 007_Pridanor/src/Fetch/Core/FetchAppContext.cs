/*
 * Windows Forms application context that sets up the Unity container, refuses to run under the
 * Guest account, then runs the one task chosen from the command line on a background thread. Once
 * that task finishes or fails, or when setup throws, the process ends through Environment.Exit
 * with code 0. The guest case calls Application.Exit instead. The logger is obtained first so that
 * later setup failures can be logged, and services are registered before anything is resolved.
 */
using Pridanor.Fetch.Core.Communications;
using Pridanor.Fetch.Core.FetchTasks;
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using Pridanor.Receiver.Common;
using Unity;
using Unity.Injection;
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Pridanor.Fetch.Core
{
    public class FetchAppContext : ApplicationContext
    {
        #region Private Fields
        private ILogger logger;
        private BootStrapper m_bootstrapper;
        private UnityContainer m_container;
        private IAgentCommunication m_agentCommunication;
        #endregion

        public FetchAppContext(BootStrapper bootstrapper)
        {
            try
            {
                m_bootstrapper = bootstrapper;
                logger = bootstrapper.GetLogger();

                m_container = new UnityContainer();

                // Inject dependencies
                bootstrapper.InjectDependencies(m_container);

                // An empty InjectionConstructor makes Unity build ReceiverApi with its
                // parameterless constructor.
                m_container.RegisterType<IReceiverApi, Pridanor.Receiver.Common.ReceiverApi>(new InjectionConstructor(new object[]{}));
                // Initialize/grab dependencies
                m_agentCommunication = m_container.Resolve<IAgentCommunication>();
                // Communication is initialized with the bootstrapper's logger before any task is
                // created.
                m_agentCommunication.Init(logger);
  
                // We shouldn't be running under the guest account
                if (WindowsIdentity.GetCurrent().IsGuest)
                {
                    logger.WriteError("Cannot run under Guest account-- terminating.");
                    MessageBox.Show("LordaTor Fetch Utility can not be run from the Windows Guest account.  Please try again from a full user account.", "LordaTor Fetch Utility");
                    // Application.Exit ends the message loop, and the return skips command-line
                    // processing, so no task runs.
                    Application.Exit();
                    return;
                }
                
                // Gets our command line 
                ProcessCommandLineArgs();
            }
            catch (Exception ex)
            {
                logger.WriteError("FetchAppContext: Exception", ex);
                // Exits immediately with code 0 even after a setup failure.
                Shutdown();
            }
        }

        private void ProcessCommandLineArgs()
        {
            CommandFactory commandFactory = new CommandFactory(m_container);
            IFetchTask task = commandFactory.GetTask(Environment.GetCommandLineArgs());
            // The call is not awaited, so the constructor returns and the message loop starts
            // while the task runs.
            RunTaskThenShutdownAsync(task);
        }

        private async Task RunTaskThenShutdownAsync(IFetchTask task)
        {
            try
            {
                // DoFetch runs on a thread-pool thread; its exceptions surface here and are
                // written to both the console and the log.
                await Task.Run(task.DoFetch);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                logger.WriteError("FetchAppContext: Exception", ex);
            }
            finally
            {
                
                // Runs on success or failure, so the process exits with code 0 once the task ends.
                Shutdown();
            }
        }

        private void Shutdown()
        {
            Environment.Exit(0);
        }


    }
}
