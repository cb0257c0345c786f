/*
 * Receives progress reports as status text, titles, progress counts and final payloads. Each
 * reporting method has two overloads, one tagged with a ReceiverAction for normal steps and one
 * with a ReceiverError for failures.
 */
using Pridanor.Agent.Core.Models;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Fetch.Interfaces
{
    public interface IStatusHandler
    {
        void SetStatusText(string text, ReceiverAction uploadAction);

        void SetStatusText(string text, ReceiverError uploadError);

        void SetTitleText(string text);

        /// <summary>
        /// Progress is counted against max, and both are unsigned.
        /// </summary>
        void SetProgress(uint progress, uint max, ReceiverAction uploadAction);

        void SetProgress(uint progress, uint max, ReceiverError uploadError);

        void PostExitMessage(Dictionary<string, object> payload, ReceiverAction uploadAction);

        void PostExitMessage(Dictionary<string, object> payload, ReceiverError uploadError);

        void PostResultMessage(Dictionary<string, object> result, ReceiverAction uploadAction);

        void PostResultMessage(Dictionary<string, object> result, ReceiverError uploadError);

    }
}
