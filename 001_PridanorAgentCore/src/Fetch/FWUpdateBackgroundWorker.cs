/*
 * Carries the context of a firmware update (action, source and target firmware, tinybooter change
 * reason, completion result) on a BackgroundWorker, and forwards its progress reports to an
 * optional status handler; UpdateProgress matches the ProgressChanged event signature so it can be
 * attached to that event.
 */
using System;
using System.ComponentModel;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Fetch
{
    public class FWUpdateBackgroundWorker : BackgroundWorker
    {
        private ReceiverAction action;
        private string reasonForTinybooterChange;
        private string sourceFirmware;
        private string targetFirmware;

        /// <summary>
        /// Only stored here; nothing in this class fills it.
        /// </summary>
        private RunWorkerCompletedEventArgs workerCompletedEventArgs;

        private IStatusHandler statusHandler;

        public ReceiverAction Action { get => this.action; set => this.action = value; }
        public string ReasonForTinybooterChange { get => this.reasonForTinybooterChange; set => this.reasonForTinybooterChange = value; }
        public string SourceFirmware { get => this.sourceFirmware; set => this.sourceFirmware = value; }
        public string TargetFirmware { get => this.targetFirmware; set => this.targetFirmware = value; }
        public RunWorkerCompletedEventArgs WorkerCompletedEventArgs { get => this.workerCompletedEventArgs; set => this.workerCompletedEventArgs = value; }

        public FWUpdateBackgroundWorker(IStatusHandler statusHandler)
        {
            // May be null, in which case UpdateProgress reports nothing.
            this.statusHandler = statusHandler;
        }

        public void UpdateProgress(object sender, ProgressChangedEventArgs e)
        {
            ReceiverAction action = this.Action;
            // Reports against a fixed total of 100 with the Action current at report time, so 40
            // percent becomes SetProgress(40, 100, Action).
            this.statusHandler?.SetProgress((uint)e.ProgressPercentage, 100, action);
        }
    }
}
