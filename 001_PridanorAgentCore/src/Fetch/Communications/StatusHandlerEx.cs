/*
 * Turns receiver status, progress, result and exit events into dictionary messages and hands them
 * to a response adapter, tagged with the session and command given at construction. Public methods
 * build or accept an outer dictionary whose "Data" entry is a nested dictionary, then call one of
 * two PostData overloads, which stamp an action or error code plus a timestamp. PostMessage then
 * picks the adapter call: error overloads go out as errors, exit messages go out as done unless
 * they carry a "Text" key, and the rest go out as updates. Progress reports on the action path are
 * throttled using the last send time and last action kept in fields.
 */
using System;
using System.Collections.Generic;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Fetch.Communications
{
    public class StatusHandlerEx : IStatusHandler
    {
        private ILogger logger;
        private string commandName;
        private string sessionId;
        private IResponseAdapter responseAdapter;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first throttled progress call always passes the
        /// ten-second test and is sent.
        /// </summary>
        private DateTime lastUpdateTime;
        /// <summary>
        /// Holds the action from the previous throttled progress call, so the next call can detect
        /// a change.
        /// </summary>
        private ReceiverAction cachedAction;

        public StatusHandlerEx(string commandName, string sessionId, ILogger logger, IResponseAdapter responseAdapter)
        {
            this.commandName = commandName;
            this.sessionId = sessionId;
            this.logger = logger;
            this.responseAdapter = responseAdapter;
        }

        /// <summary>
        /// Returns the outer message together with its inner "Data" dictionary, so callers fill
        /// inner fields without looking the key up again.
        /// </summary>
        public static (Dictionary<string, object>, Dictionary<string, object>) CreateDataDict()
        {
            var data = new Dictionary<string, object>();
            var dataFields = new Dictionary<string, object>();
            data["Data"] = dataFields;
            return (data, dataFields);
        }

        public void SetStatusText(string text, ReceiverAction uploadAction)
        {
            logger?.WriteInfo("Set status text to: " + text);
            PostData(CreateDataDict().Item1, IpcEventTypes.UpdateUpload, uploadAction);
        }

        public void SetStatusText(string text, ReceiverError uploadError)
        {
            logger?.WriteError("Set status text to: " + text, null);
            var data = CreateDataDict().Item1;
            // Text is stored on the outer dictionary, not inside "Data".
            data.Add("Text", text);
            PostData(data, IpcEventTypes.UpdateUpload, uploadError);
        }

        public void SetTitleText(string text)
        {
            logger?.WriteInfo("Set title text to: " + text);
        }

        /// <summary>
        /// Sends only when the action differs from the last call, more than ten seconds have passed
        /// since the last send, or progress reaches 95 percent by integer math. For example, 949 of
        /// 1000 gives 94 and is skipped, while 96 of 100 gives 96 and is sent on every call.
        /// </summary>
        public void SetProgress(uint progress, uint max, ReceiverAction receiverAction)
        {
            var now = DateTime.Now;
            var actionChanged = cachedAction != receiverAction;
            var timeTrigger = (now - lastUpdateTime).TotalSeconds > 10;
            var progressTrigger = (progress * 100 / max) >= 95;
            if (actionChanged || timeTrigger || progressTrigger)
            {
                SendProgressUpdate(progress, max, receiverAction);
            }
            // Updated even when nothing was sent.
            cachedAction = receiverAction;
        }
        private void SendProgressUpdate(uint progress, uint max, ReceiverAction receiverAction)
        {
            // Only actual sends reset the timer, so skipped calls do not delay the next
            // time-triggered send.
            lastUpdateTime = DateTime.Now;
            var (data, dataFields) = CreateDataDict();
            dataFields.Add("Progress", progress);
            dataFields.Add("MaxProgress", max);
            PostData(data, IpcEventTypes.UpdateUpload, receiverAction);
        }

        /// <summary>
        /// Error progress is never throttled and leaves the throttling fields untouched.
        /// </summary>
        public void SetProgress(uint progress, uint max, ReceiverError uploadError)
        {
            var (data, dataFields) = CreateDataDict();
            dataFields.Add("Progress", progress);
            dataFields.Add("MaxProgress", max);
            PostData(data, IpcEventTypes.UpdateUpload, uploadError);
        }

        public void PostExitMessage(Dictionary<string, object> payload, ReceiverAction uploadAction)
        {
            // A null payload becomes an empty message with a "Data" section, so PostData has a
            // dictionary to add to.
            payload ??= CreateDataDict().Item1;
            PostData(payload, IpcEventTypes.DoneReceiver, uploadAction);
        }

        public void PostExitMessage(Dictionary<string, object> payload, ReceiverError uploadError)
        {
            payload ??= CreateDataDict().Item1;
            PostData(payload, IpcEventTypes.DoneReceiver, uploadError);
        }

        public void PostResultMessage(Dictionary<string, object> result, ReceiverAction uploadAction)
        {
            PostData(result, IpcEventTypes.DataResult, uploadAction);
        }

        public void PostResultMessage(Dictionary<string, object> result, ReceiverError uploadError)
        {
            PostData(result, IpcEventTypes.DataResult, uploadError);
        }

        /// <summary>
        /// Uses Add, so a message that already holds "Action" or "ActionCode", or holds
        /// "ActionTimestamp" inside "Data", makes it throw. The action is stored both as its
        /// integer value and as its name.
        /// </summary>
        private void PostData(Dictionary<string, object> data, string eventType, ReceiverAction uploadAction)
        {
            data.Add("Action", (int)uploadAction);
            data.Add("ActionCode", uploadAction.ToString());
            if (data.ContainsKey("Data"))
            {
                var dataSection = data["Data"] as Dictionary<string, object>;
                dataSection.Add("ActionTimestamp", DateTime.Now.ToString(IpcDateTime.DateFormat));
            }
            else
            {
                var dataSection = new Dictionary<string, object>();
                data["Data"] = dataSection;
                dataSection.Add("ActionTimestamp", DateTime.Now.ToString(IpcDateTime.DateFormat));
            }
            PostMessage(data, eventType, isError: false);
        }

        /// <summary>
        /// Mirrors the action overload with Error keys and the error flag, so the message always
        /// goes out through SendAsError.
        /// </summary>
        private void PostData(Dictionary<string, object> data, string eventType, ReceiverError uploadError)
        {
            data.Add("Error", (int)uploadError);
            data.Add("ErrorCode", uploadError.ToString());
            if (data.ContainsKey("Data"))
            {
                var dataSection = data["Data"] as Dictionary<string, object>;
                dataSection.Add("ErrorTimestamp", DateTime.Now.ToString(IpcDateTime.DateFormat));
            }
            else
            {
                var dataSection = new Dictionary<string, object>();
                data["Data"] = dataSection;
                dataSection.Add("ErrorTimestamp", DateTime.Now.ToString(IpcDateTime.DateFormat));
            }
            PostMessage(data, eventType, isError: true);
        }

        private void PostMessage(Dictionary<string, object> data, string eventType, bool isError)
        {
            if (isError)
            {
                responseAdapter.SendAsError(sessionId, commandName, data);
            }
            else if (eventType == IpcEventTypes.DoneReceiver)
            {
                // A done message carrying an outer "Text" key is sent as an error instead of as
                // done.
                if (data.ContainsKey("Text"))
                {
                    responseAdapter.SendAsError(sessionId, commandName, data);
                }
                else
                {
                    responseAdapter.SendAsDone(sessionId, commandName, data);
                }
            }
            else
            {
                responseAdapter.SendAsUpdate(sessionId, commandName, data);
            }
        }
    }
}
