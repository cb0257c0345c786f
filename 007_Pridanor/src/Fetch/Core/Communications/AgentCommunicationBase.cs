/*
 * Builds status, title, progress, result and exit messages as dictionaries and wraps each in an
 * envelope holding an event type and a timestamp. The envelope goes to the overridable
 * PostMessage, which does nothing in this class, so a subclass decides how messages are delivered.
 * Init must run before SetStatusText or SetTitleText, because both log through the stored logger.
 */
using Pridanor.Fetch.Core.Interfaces;
using System;
using System.Collections.Generic;

namespace Pridanor.Fetch.Core.Communications
{
    public abstract class AgentCommunicationBase
    {
        /// <summary>
        /// Assigned only by Init; the status and title setters depend on it.
        /// </summary>
        private ILogger m_logger;

        public void Init(ILogger logger)
        {
            System.ObjectExtensions.ThrowOnNull(logger, () => logger);
            m_logger = logger;
        }

        public void SetStatusText(string text)
        {
            m_logger.WriteInfo("UpdateStatusText: " + text);
            Dictionary<string, object> data = new Dictionary<string, object>();
            // A null or empty text is sent as an empty string, so the "statusText" key is always
            // present.
            data.Add("statusText", string.IsNullOrEmpty(text) ? string.Empty : text);
            PostData(data);
        }

        public void SetTitleText(string text)
        {
            m_logger.WriteInfo("UpdateTitleText: " + text);
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("titleText", string.IsNullOrEmpty(text) ? string.Empty : text);
            PostData(data);
        }

        public void SetProgress(uint progress, uint max)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("progress", progress);
            data.Add("maxProgress", max);
            PostData(data);
        }

        public void SetProgress(uint progress)
        {
            // Sends no "maxProgress" key, so the receiver keeps whatever maximum it last got.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("progress", progress);
            PostData(data);
        }

        private void PostData(Dictionary<string, object> data, string eventType = "update")
        {
            Dictionary<string, object> command = new Dictionary<string, object>();

            // Adds the key to the caller's own dictionary, so a dictionary passed to
            // PostResultMessage or PostExitMessage is changed, and one that already holds "time"
            // makes Add throw. The value is local time, formatted as month/day/year and
            // hour:minute:second.
            data.Add("time", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss"));

            // Example: SetProgress(5, 10) posts {"event": "update", "data": {"progress": 5,
            // "maxProgress": 10, "time": ...}}.
            command.Add("event", eventType);
            command.Add("data", data);

            PostMessage(command);
        }

        public void PostExitMessage(Dictionary<string, object> payload = null)
        {
            // A null payload is replaced so that the exit message still carries a data dictionary
            // with a timestamp.
            if (payload == null)
            {
                payload = new Dictionary<string, object>();
            }

            PostData(payload, "exit");
        }

        public void PostResultMessage(Dictionary<string, object> result)
        {
            PostData(result, "payload");
        }

        /// <summary>
        /// Every message built by this class ends up here.
        /// </summary>
        public virtual void PostMessage(Dictionary<string, object> data)
        {
        }
    }
}
