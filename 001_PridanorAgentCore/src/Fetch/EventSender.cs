/*
 * Delivers fetch events to a fetch process that is already running, over a local named pipe.
 * SendEventToRunningFetchProcess serializes the event to JSON and hands a new thread, which does
 * the pipe write, to the session's NamedPipeThreadManager; that thread then retries on its own.
 * Dispose passes through to the thread manager.
 */
using Pridanor.Agent.Core.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Pridanor.Agent.Core.Fetch
{
    public class EventSender : IDisposable
    {
        public const string FetchEventIncomingPipeName = @"\\.\pridanor\plugin\event";

        public string SessionId { get; private set; }

        private NamedPipeThreadManager threadManager;
        private ILogger logger;
        public EventSender(string sessionId, ILogger logger)
        {
            sessionId.ThrowOnNullOrWhiteSpace(() => sessionId); // event sender requires valid session
            logger.ThrowOnNull(() => logger); // event sender needs a logger

            SessionId = sessionId;
            this.logger = logger;

            threadManager = new NamedPipeThreadManager(SessionId);
        }

        /// <summary>
        /// Returns true as soon as the thread is handed off, so true does not mean the other end
        /// received the event. Only a failure to serialize or to start the thread gives false, and
        /// that failure is logged.
        /// </summary>
        public bool SendEventToRunningFetchProcess(FetchEvent fetchEvent)
        {
            fetchEvent.ThrowOnNull(() => fetchEvent); // fetch event must not be null

            try
            {
                string json = JsonConvert.SerializeObject(fetchEvent);

                // The thread name embeds the whole JSON text, so large events produce long thread
                // names.
                Thread incomingEventsThread = new Thread(() => NamedPipeThreadWriteStart(json))
                {
                    Name = $"Publishing Thread for pipe {FetchEventIncomingPipeName} sending json: '{json}'"
                };

                threadManager.Start(incomingEventsThread);

                return true;
            }
            catch (Exception ex)
            {
                logger.WriteError("Error in SendEventToRunningFetchProcess", ex);
                return false;
            }
        }

        private void NamedPipeThreadWriteStart(object data)
        {
            bool success = false;
            string obj = (string)data;
            // Makes up to five connect-and-write attempts, each waiting at most 200 ms for the
            // pipe server, with no pause between them. After the fifth failure the event is
            // dropped, leaving only the logged errors, and each log line includes the full JSON
            // payload.
            int retryAttempts = 5;
            int attempt = 0;
            int timeOut = 200;
            while (!success && attempt < retryAttempts)
            {
                try
                {
                    attempt++;
                    using (var dataStream = new NamedPipeClientStream(FetchEventIncomingPipeName))
                    {
                        dataStream.Connect(timeOut);

                        using (var sw = new StreamWriter(dataStream))
                        {
                            sw.Write(obj);
                            success = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string message = $"Unable to send data {data} in NamedPipeThreadWriteStart.  Retry attempt {attempt} of {retryAttempts}";
                    logger.WriteError(message, ex);
                }
            }
        }

        public void Dispose()
        {
            threadManager.Dispose();
        }
    }
}
