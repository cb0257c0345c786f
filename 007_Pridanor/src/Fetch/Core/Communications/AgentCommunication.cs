using Newtonsoft.Json;
using Pridanor.Fetch.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Unity;

namespace Pridanor.Fetch.Core.Communications
{
    /// <summary>
    /// The channel to the agent that started this process, over the agent's named pipes: messages go out on
    /// \\.\pridanor\fetch\event, replies to an agent event on \\.\pridanor\plugin\callback\{eventId}, and the
    /// agent's events (cancel) come in on \\.\pridanor\plugin\event.
    /// </summary>
    public class AgentCommunication : AgentCommunicationBase, IAgentCommunication
    {
        public const string FetchEventOutgoingPipeName = @"\\.\pridanor\fetch\event";
        public const string BaseCallbackPipeName = @"\\.\pridanor\plugin\callback\";
        public const string FetchEventIncomingPipeName = @"\\.\pridanor\plugin\event";

        private const int SendAttempts = 5;
        private const int ConnectTimeout = 200;

        private readonly object m_sendLock = new object();
        private UnityContainer m_container;
        private ILogger m_logger;
        private volatile bool m_cancelled;

        public AgentCommunication(UnityContainer container)
        {
            m_container = container;
        }

        public bool IsCancelled { get { return m_cancelled; } }

        public void Cancel()
        {
            m_cancelled = true;
        }

        /// <summary>
        /// Also starts listening for the agent's events.
        /// </summary>
        void IAgentCommunication.Init(ILogger logger)
        {
            Init(logger);
            m_logger = logger;

            new Thread(ListenForAgentEvents) { IsBackground = true, Name = "Listening Thread for pipe " + FetchEventIncomingPipeName }.Start();
        }

        public override void PostMessage(Dictionary<string, object> data)
        {
            Send(FetchEventOutgoingPipeName, JsonConvert.SerializeObject(data));
        }

        public void PostEventCallback(int eventId, object data)
        {
            Send(BaseCallbackPipeName + eventId, JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// Messages go one at a time and in order; each is tried five times, 200 ms to connect, as the agent
        /// sends its own.
        /// </summary>
        private void Send(string pipeName, string json)
        {
            lock (m_sendLock)
            {
                for (int attempt = 1; attempt <= SendAttempts; attempt++)
                {
                    try
                    {
                        using (var dataStream = new NamedPipeClientStream(pipeName))
                        {
                            dataStream.Connect(ConnectTimeout);

                            using (var sw = new StreamWriter(dataStream))
                            {
                                sw.Write(json);
                            }
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        m_logger.WriteError($"Unable to send to pipe {pipeName}. Attempt {attempt} of {SendAttempts}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one event a connection until the process ends, and hands each to PluginEventHandler. The next
        /// pipe instance listens before the connected one closes, so no event is lost in between.
        /// </summary>
        private void ListenForAgentEvents()
        {
            try
            {
                var server = new NamedPipeServerStream(FetchEventIncomingPipeName, PipeDirection.InOut, 10);
                while (true)
                {
                    server.WaitForConnection();
                    var connected = server;
                    server = new NamedPipeServerStream(FetchEventIncomingPipeName, PipeDirection.InOut, 10);

                    string json;
                    using (var sr = new StreamReader(connected))
                    {
                        json = sr.ReadToEnd();
                    }

                    try
                    {
                        new PluginEventHandler(m_container).HandleEvent(new PluginEvent(json));
                    }
                    catch (Exception ex)
                    {
                        m_logger.WriteError($"Unable to handle agent event {json}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.WriteError($"Unable to listen on pipe {FetchEventIncomingPipeName}", ex);
            }
        }
    }
}
