/*
 * Carries a progress value and its maximum to ThrottledProgressChanged handlers, rejecting
 * negatives; progress above the maximum is not checked.
 */
using System;

namespace Pridanor.Agent.Core.Utils
{
    /// <summary>
    /// Event args for throttled progress events.
    /// </summary>
    public class ThrottledProgressChangeEventArgs : EventArgs
    {
        public long Progress { get; private set; }

        public long MaxProgress { get; private set; }

        /// <summary>
        /// ProgressThrottler passes the bucket index, or the raw value when throttling is off, and
        /// always the bucket count as the maximum.
        /// </summary>
        public ThrottledProgressChangeEventArgs(long progress, long maxProgress)
        {
            if (progress < 0)
            {
                throw new ArgumentOutOfRangeException("progress");
            }
            if (maxProgress < 0)
            {
                throw new ArgumentOutOfRangeException("maxProgress");
            }

            this.Progress = progress;
            this.MaxProgress = maxProgress;
        }
    }
}
