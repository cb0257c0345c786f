/*
 * Turns status, title, progress and result notifications into dictionaries, wraps each in an
 * envelope with an event name and a timestamp, and forwards it through the response adapter under
 * the stored session id and command name. Every public setter funnels through PostData and then
 * PostMessage. PostMessage round-trips the envelope through JSON into a FetchEvent and chooses
 * update, done or error delivery from the event name and whether the data has an error key.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Pridanor.Agent.Core.Fetch.Interfaces;
using NewtonJSON = Newtonsoft.Json;
using System.Security.Cryptography;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Fetch.Communications {
    public class StatusHandler : Pridanor.Agent.Core.Fetch.Interfaces.IStatusHandler {
        private ILogger m_logger;
        public void SetStatusText(string text, ReceiverAction d) { // for StatusHandler
            m_logger?.WriteInfo("SetStatusText() sending " + text);

            var message = new Dictionary<string, object>();
            // Null text is sent as an empty string, so the status key is always present.
            message.Add("status", string.IsNullOrEmpty(text) ? string.Empty : text);

            this.PostData(message);
        }

        public void SetTitleText(string text) { // for StatusHandler
            m_logger?.WriteInfo("SetTitleText called " + text);

            var message = new Dictionary<string, object>();
            message.Add("title", string.IsNullOrEmpty(text) ? string.Empty : text);

            this.PostData(message);
        }

        public void SetProgress(uint progress, uint max, ReceiverAction d) { // for StatusHandler
            var message = new Dictionary<string, object>();
            message.Add("progress", progress);
            message.Add("max", max);

            this.PostData(message);
        }

        private void PostData(Dictionary<string, object> data, string eventType = "update") {
            var clientMessage = new Dictionary<string, object>();
            clientMessage.Add("event", eventType);
            // The timestamp is added to the caller's dictionary itself, so passing one that
            // already has a timestamp key throws ArgumentException.
            data.Add("timestamp", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss"));

            clientMessage.Add("data", data);
            this.PostMessage(clientMessage);
        }

        /// <summary>
        /// Exit messages use the default update event, so they are delivered as updates, not as
        /// done; a null payload sends just the timestamp.
        /// </summary>
        public void PostExitMessage(Dictionary<string, object> payload, ReceiverAction uploadAction) { // for StatusHandler
            if (payload == null) {
                payload = new Dictionary<string, object>();
            }
            PostData(payload);
        }

        public void PostResultMessage(Dictionary<string, object> result, ReceiverAction d) { // for StatusHandler
            PostData(result, "result");
        }

        private string commandName;
        private string sessionId;
        private IResponseAdapter responseAdapter;

        public virtual void PostMessage(Dictionary<string, object> data) { // for StatusHandler
            var previewMessage = FetchEvent.CreateFromJson(NewtonJSON.JsonConvert.SerializeObject(data));

            // Only envelopes from PostResultMessage carry the result event name.
            if (previewMessage.eventName == "result") {
                var reportData = previewMessage.data as Newtonsoft.Json.Linq.JObject;
                // Check to see if there is an error in the Json from the DataPoster task
                if (null != reportData && reportData.ContainsKey("error")) {
                    // An error key in the result data sends only that data as an error; otherwise
                    // the whole event is sent as done.
                    this.responseAdapter.SendAsError(this.sessionId, this.commandName, previewMessage.data);
                } else {
                    this.responseAdapter.SendAsDone(this.sessionId, this.commandName, previewMessage);
                }
            } else {
                this.responseAdapter.SendAsUpdate(this.sessionId, this.commandName, previewMessage);
            }
        }
    }
}
