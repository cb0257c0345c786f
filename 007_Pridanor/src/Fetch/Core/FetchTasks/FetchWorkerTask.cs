/*
 * Runs one device read, driven by a command string in query form. The constructor parses that
 * string into the shared Settings.Default and resolves the status handler, logger and agent
 * channel from the Unity container. DoFetch then loads the driver for the configured device family
 * and either fetches or runs a custom command. It can write the result XML to a backup file, and
 * then either returns the XML in the exit map or posts it through LordaTorAPI. The settings must
 * be loaded before DoFetch, since every branch reads them, and the exit message is posted whatever
 * the outcome.
 */
using Pridanor.Fetch.Core.Communications;
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using Pridanor.Receiver.Common;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Web.Util;

namespace Pridanor.Fetch.Core.FetchTasks
{
    public class FetchWorkerTask : IFetchTask
    {
        private IStatusHandler _statusHandler;
        private UnityContainer m_container;
        private ILogger m_logger;
        private IAgentCommunication m_agentCommunication;

        /// <summary>
        /// The command is parsed as a URL query string, meaning percent-decoded name=value pairs
        /// joined by '&amp;'. The pairs are handed to the static Settings.Default, so this must
        /// happen before DoFetch reads DeviceFamily, DeviceType and the other settings.
        /// </summary>
        public FetchWorkerTask(UnityContainer container, string command)
        {
            // Assigns the static HttpEncoder that HttpUtility uses across the whole app domain,
            // before ParseQueryString decodes the command.
            HttpEncoder.Current = HttpEncoder.Default;
            System.Collections.Specialized.NameValueCollection queryParameters = HttpUtility.ParseQueryString(command);

            Settings.Default.LoadFromURLParameters(queryParameters);

            _statusHandler = container.Resolve<IStatusHandler>();
            m_container = container;
            m_logger = container.Resolve<ILogger>();
            m_agentCommunication = container.Resolve<IAgentCommunication>();
        }

        /// <summary>
        /// The body contains no await, so the whole fetch runs on the calling thread and the
        /// returned task is already complete. The worker posts exceptions from its main body
        /// itself. Only failures outside that body reach this catch, where they are logged and
        /// rethrown: the LordaTorAPI constructor, driver cleanup, or the exit message.
        /// </summary>
        public async Task DoFetch()
        {
            try
            {
                backgroundWorker_DoWork();
            }
            catch (Exception ex)
            {
                m_logger.WriteError("Fetch error", ex);
                throw;
            }
        }

        /// <summary>
        /// Uses the driver to gather the data.  Called during running.  
        /// Also writes any data that needs to be sent to FetchApp
        /// </summary>
        private void backgroundWorker_DoWork()
        {
            // Created before the try so that the catch block can post exceptions through it; it
            // uses the same status handler as the driver.
            var lordaTorApi = new LordaTorAPI(m_container);
            lordaTorApi.StatusHandler = _statusHandler;
            // Both start as null so the finally block can tell whether a driver was loaded and
            // whether a piped result was built.
            IDeviceFamilyDriver driver = null;
            FetchResult fetchResult;
            Dictionary<string, object> resultMap = null;
            try
            {
                m_logger.WriteInfo("Starting background worker thread....");   
                // A null driver is not thrown as an error; it becomes a ConfigurationError result
                // below, which is still written, piped or posted like any other result.
                driver = DeviceDriverFactory.Instance.LoadDriverForDeviceFamily(m_container, Settings.Default.DeviceFamily);

                // The loop condition is false, so the body runs exactly once.
                do
                {
                    if(driver != null)
                    {
                        driver.StatusHandler = _statusHandler;

                        _statusHandler.SetTitleText("Reading from a " + driver.DisplayName + " device...");
                        _statusHandler.SetStatusText("Searching for device...");

                        // A non-null CustomCommand switches from a normal fetch to ExecuteCommand,
                        // which also needs a DeviceType. Without a DeviceType the driver is not
                        // called and the result fails with ConfigurationError.
                        if (Settings.Default.CustomCommand != null)
                        {
                            if (Settings.Default.DeviceType == null)
                            {
                                fetchResult = new FetchResult(m_container);
                                fetchResult.FailWithMessage("Must specify DeviceType to run custom commands", FetchErrorCode.ConfigurationError);
                            }
                            else
                            {
                                fetchResult = driver.ExecuteCommand(Settings.Default.DeviceType, Settings.Default.CustomCommand, Settings.Default.DeviceSerial, Settings.Default.TransmitterId);
                            }
                        }
                        else
                        {
                            fetchResult = driver.Fetch(Settings.Default.DeviceType);
                        }
                    }
                    else
                    {
                        m_logger.WriteError($"Could not find driver for device family '{Settings.Default.DeviceFamily}'", null);
                        fetchResult = new FetchResult(m_container);
                        fetchResult.FailWithMessage($"Driver not found for family '{Settings.Default.DeviceFamily}'", FetchErrorCode.ConfigurationError);
                    }

                    // Only DeviceNotFound and CableNotFound get their own status text. Every other
                    // code, including other failures, shows "Processing data...".
                    if (fetchResult.ErrorCode == FetchErrorCode.DeviceNotFound)
                    {
                        _statusHandler.SetStatusText("Device could not be found...");
                    }
                    else if (fetchResult.ErrorCode == FetchErrorCode.CableNotFound)
                    {
                        _statusHandler.SetStatusText("Device cable could not be found...");
                    }
                    else
                    {
                        _statusHandler.SetStatusText("Processing data...");
                    }
                } while (false);

                // The backup file is written for every outcome whenever a LogFile setting is
                // present, but that setting's value is not used as the path.
                if (Settings.Default.LogFile != null)
                {
                    WriteFetchResultFileToDisk(fetchResult);
                }

                // With PipeResult, the XML goes back in the exit map instead of being posted. On
                // failure the map also carries the enum error code and the message; for example, a
                // DeviceNotFound failure yields the keys payload, errorCode and errorMessage.
                if (Settings.Default.PipeResult)
                {
                    resultMap = new Dictionary<string, object>()
                    {
                        { "payload", fetchResult.ToXml() }
                    };
                    if (fetchResult.Status == FetchStatus.Failure)
                    {
                        resultMap.Add("errorCode", fetchResult.ErrorCode);
                        resultMap.Add("errorMessage", fetchResult.ErrorMessage);
                    }
                }
                else
                {
                    lordaTorApi.PostResult(fetchResult);
                }
            }
            catch (Exception e)
            {
                // An exception from any step above is posted instead of a result. resultMap is
                // still null if the failure came before the map was built.
                lordaTorApi.PostException(e);
            }
            finally
            {
                // Cleanup runs only for a loaded driver. The exit message is posted last on every
                // path, carrying null when the result was not piped.
                if (driver != null)
                {
                    driver.Cleanup();
                }

                m_agentCommunication.PostExitMessage(resultMap);
            }
        }

        /// <summary>
        /// Writes backup file to disk
        /// </summary>
        /// <param name="result"></param>
        private void WriteFetchResultFileToDisk(FetchResult result)
        {
            try
            {
                var now = DateTime.Now;
                // ToFileTime counts 100-nanosecond ticks since 1601 UTC, so names from separate
                // writes differ unless they fall in the same tick.
                var timestamp = now.ToFileTime();
                var fileName = string.Format("fetchResult-{0}.log", timestamp);
                // The file goes to a Logs folder under the app base directory and holds the same
                // XML as the piped payload. If that folder does not exist, the write throws and
                // the error is only logged.
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", fileName), result.ToXml());
            }
            catch (Exception e)
            {
                // Write failures are logged and swallowed, so the result is still piped or posted
                // afterwards.
                m_logger.WriteError($"Failed to write log file", e);
            }
        }
    }
}
