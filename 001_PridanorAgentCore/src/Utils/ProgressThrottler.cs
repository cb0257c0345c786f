/*
 * Cuts a stream of progress values between 0 and MaxProgressValue down to at most
 * MaxThrottledEventsToFire notifications. It splits the range into equal buckets and raises
 * ThrottledProgressChanged only the first time each bucket is reached. Bucket state is never
 * reset, so each instance serves one progress run.
 */
using System;

namespace Pridanor.Agent.Core.Utils
{
	/// <summary>
	/// Used to throttle progress change events.
	/// </summary>
	public class ProgressThrottler
	{
		/// <summary>
		/// Handlers receive the bucket index as Progress and the bucket count as MaxProgress, not
		/// the raw values.
		/// </summary>
		public EventHandler<ThrottledProgressChangeEventArgs> ThrottledProgressChanged;

		/// <summary>
		/// One flag per bucket, set the first time a value falls in it.
		/// </summary>
		private bool[] eventsFired;

		public int MaxThrottledEventsToFire { get; private set; }

        public long MaxProgressValue { get; private set; }

		public ProgressThrottler(long maxProgressValue, int maxThrottledEventsToFire)
		{
			if (maxProgressValue <= 0)
			{
				throw new ArgumentOutOfRangeException("maxProgressValue");
			}
			if (maxThrottledEventsToFire <= 0)
			{
				throw new ArgumentOutOfRangeException("maxThrottledEventsToFire");
			}

			this.MaxProgressValue = maxProgressValue;
			this.MaxThrottledEventsToFire = maxThrottledEventsToFire;

			this.eventsFired = new bool[maxThrottledEventsToFire];
		}

        public void HandleProgressUpdate(long progress)
		{
			if (progress < 0)
			{
				throw new ArgumentOutOfRangeException("must be non-negative", "progress");
			}
			if (progress > this.MaxProgressValue)
			{
				throw new ArgumentOutOfRangeException("must be less than maxProgress", "progress");
			}

            long throttledValue = -1;
			// The bucket is marked even when no handler is attached, so a handler added later
			// never sees buckets already passed.
			if (!this.HasEventFired(progress, out throttledValue) && this.ThrottledProgressChanged != null)
			{
				ThrottledProgressChangeEventArgs e = new ThrottledProgressChangeEventArgs(throttledValue,
                    this.MaxThrottledEventsToFire);
				this.ThrottledProgressChanged.Invoke(this, e);
			}
		}

		/// <summary>
		/// Determines whether or not an event has been fired for the current progress value.
		/// </summary>
		/// <param name="realProgressValue">Actual progress value.</param>
		/// <param name="throttledProgressValue">Throttled progress value.</param>
		/// <returns>True if an event has been fired for the maxThrottled progress value.</returns>
        private bool HasEventFired(long realProgressValue, out long throttledProgressValue)
		{
			throttledProgressValue = realProgressValue;
			bool hasBeenFired = false;

			// When there are at least as many buckets as progress units, no throttling applies and
			// every call fires with the raw value.
			if (this.MaxThrottledEventsToFire < this.MaxProgressValue)
			{
                // Integer division: a maximum of 1000 with 10 buckets gives interval 100, so 250
                // maps to bucket 2 and 1000 maps to 10, clamped to the last bucket, 9. With a
                // maximum of 105 the interval is 10, and every value from 90 to 105 lands in
                // bucket 9.
                long progressValueInterval = this.MaxProgressValue / this.MaxThrottledEventsToFire;
				int progressIndex = (int)(realProgressValue / progressValueInterval);
				throttledProgressValue = progressIndex >= this.MaxThrottledEventsToFire
					? this.MaxThrottledEventsToFire - 1
					: progressIndex;

				hasBeenFired = this.eventsFired[throttledProgressValue];

				if (!hasBeenFired)
				{
					this.eventsFired[throttledProgressValue] = true;
				}
			}

			return hasBeenFired;
		}
	}
}
