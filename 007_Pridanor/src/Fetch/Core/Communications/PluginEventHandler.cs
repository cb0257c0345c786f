/*
 * Dispatches plugin events by name and answers each one through PostEventCallback with the event's
 * id, so the sender can match the reply. Unknown event names and a null event get no reply. Driver
 * questions resolve IInterfaceDriver from the container. The device list and reader connection
 * load the "pridanor" family driver through DeviceDriverFactory.
 */
using Pridanor.Fetch.Core;
using Pridanor.Fetch.Core.Devices;
using Pridanor.Fetch.Core.Interfaces;
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Pridanor.Fetch.Core.Communications
{
    public class PluginEventHandler
    {
        IAgentCommunication m_eventCallback;
        private ILogger m_logger;
        private UnityContainer m_container;

        public PluginEventHandler(UnityContainer container)
        {
            m_container = container;
            m_eventCallback = container.Resolve<IAgentCommunication>();
            m_logger = container.Resolve<ILogger>();
        }

        public void HandleEvent(PluginEvent pluginEvent)
        {
            m_logger.WriteInfo("HandleEvent: " + pluginEvent?.EventName);

            if (pluginEvent != null)
            {
                switch (pluginEvent.EventName)
                {
                    case "cancel":
                        {
                            // Cancellation is requested before the empty reply is posted.
                            m_eventCallback.Cancel();
                            // Post empty reply
                            m_eventCallback.PostEventCallback(pluginEvent.EventId, new Dictionary<string, object>());

                            break;
                        }

                    case "availableDrivers":
                        {
                            Dictionary<string, object> response = new Dictionary<string, object>();

                            var intDriver = m_container.Resolve<IInterfaceDriver>();
                            // The reply maps the lowercased driver ID to its installed flag, for
                            // example ID "ABC" installed gives {"abc": true}. An incompatible
                            // driver gives an empty dictionary.
                            if (intDriver.IsCompatible)
                            {
                                response.Add(intDriver.ID.ToLower(), intDriver.IsInstalled);
                            }
                            m_eventCallback.PostEventCallback(pluginEvent.EventId, response);

                        }
                        break;

                    case "installDrivers":
                        {
                            // Blocks until the installer process exits, so the reply waits for the
                            // whole install.
                            bool restartRequired = LaunchInstallDriverProcess();
                            m_eventCallback.PostEventCallback(pluginEvent.EventId, new Dictionary<string, object>() { { "restartRequired", restartRequired } });
                        }
                        break;

                    case "getDeviceList":
                        {
                            // The list itself is the reply, since PostEventCallback accepts any
                            // object.
                            var deviceList = DeviceDriverFactory.Instance.LoadDriverForDeviceFamily(m_container, "pridanor").GetDeviceList();
                            m_eventCallback.PostEventCallback(pluginEvent.EventId, deviceList);
                        }
                        break;


                    case "reader.connect":
                        {
                            ReaderConnect(pluginEvent);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Only the "pridanor" family driver of type PridanorDeviceFamily supports connecting; any
        /// other result gets an error reply.
        /// </summary>
        private void ReaderConnect(PluginEvent pluginEvent)
        {
            PridanorDeviceFamily driver = DeviceDriverFactory.Instance.LoadDriverForDeviceFamily(m_container, "pridanor") as PridanorDeviceFamily;
            if (driver != null)
            {
                Dictionary<string, object> resp = driver.ConnectToReader();
                m_eventCallback.PostEventCallback(pluginEvent.EventId, resp);
            }
            else
            {
                m_eventCallback.PostEventCallback(pluginEvent.EventId, new Dictionary<string, object>() { { "error", "Device type does not support connect to reader functionality" } });
            }
        }

        /// <summary>
        /// Relaunches the current executable with its arguments plus a trailing "retry". If the
        /// last argument already is "retry", it returns null, which allows at most one relaunch per
        /// chain.
        /// </summary>
        private Process RestartApplicationWithAdminRights()
        {
            var arguments = Environment.GetCommandLineArgs();
            string args = arguments[arguments.Length - 1];
            if (args != "retry")
            {
                var escapedArgs = string.Empty;
                // Starts at 1 because GetCommandLineArgs puts the program itself first. Each
                // argument is quoted with inner quotes backslash-escaped, for example [app, a "b"]
                // gives "a \"b\""  retry.
                for (int i = 1; i < arguments.Length; i++)
                {
                    escapedArgs += string.Format("\"{0}\" ", arguments[i].Replace("\"", "\\\""));
                }
                escapedArgs += " retry";
                var startInfo = new ProcessStartInfo();

                startInfo.Arguments = escapedArgs;
                startInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
                return Process.Start(startInfo);
            }

            return null;
        }
        public bool LaunchInstallDriverProcess()
        {
            bool restartRequired = false;

            try
            {
                var intDriver = m_container.Resolve<IInterfaceDriver>();
                // An already installed driver starts no installer, and false is returned.
                if (!intDriver.IsInstalled)
                {
                    // The installer receives the directory of the running executable.
                    Process org = intDriver.StartInstall(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath));

                    org?.WaitForExit();

                    // An exit code of 1 means a restart is required. A null process compares as
                    // not equal, giving false. Exceptions are logged and also give false.
                    restartRequired = org?.ExitCode == 1;
                }
            }
            catch (Exception ex)
            {
                m_logger.WriteError("Failed to Launch Install Driver Process", ex);
            }

            return restartRequired;
        }
    }

}
