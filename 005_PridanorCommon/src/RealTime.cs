using System;

namespace Pridanor.Common
{
    /// <summary>
    /// Real-time implementation of time provider.
    /// </summary>
    internal class RealTime : ITimeProvider
    {
        /// <summary>
        /// Gets the current time (with time-zone information).
        /// </summary>        
        public DateTimeOffset DateTimeOffsetNow
        {
            get
            {
                return DateTimeOffset.Now;
            }
        }
        
        /// <summary>
        /// Gets the current UTC time (with UTC time-zone information).
        /// </summary>        
        public DateTimeOffset DateTimeOffsetUtcNow
        {
            get
            {
                return DateTimeOffset.UtcNow;
            }
        }

        /// <summary>
        /// Gets the current date and time in the local time zone.
        /// </summary>        
        public DateTime DateTimeNow
        {
            get
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the current date and time in UTC (Coordinated Universal Time).
        /// </summary>        
        public DateTime DateTimeUtcNow
        {
            get
            {
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Gets or sets a time offset for adjusting current time. 
        /// </summary>
        TimeSpan ITimeProvider.Delta
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Real time has no delta to increment.
        /// </summary>
        void ITimeProvider.IncrementDelta(TimeSpan increment)
        {
            throw new NotImplementedException();
        }
    }
}
