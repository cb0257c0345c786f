/*
 * Supplies current-time readings shifted by an adjustable offset, so code reading time through
 * ITimeProvider can run as if at another moment. Each of the four properties reads the real clock
 * and adds the shared delta. The delta is replaced through Delta or advanced with IncrementDelta,
 * and every read and write of it holds the same lock.
 */
using System;

namespace Pridanor.Common
{
    /// <summary>
    /// Mock object that can applies a time delta to the DateTime object query
    /// </summary>
    public class MockTime : ITimeProvider
    {
        /// <summary>
        /// The mocked difference between the runtime and the mocked time
        /// </summary>
        private TimeSpan m_delta;
        /// <summary>
        /// m_delta getter/setter lock
        /// </summary>
        private object m_deltaLock = new object();

        public DateTimeOffset DateTimeOffsetNow
        {
            get
            {
                DateTimeOffset retVal;

                lock (m_deltaLock)
                {
                    retVal = DateTimeOffset.Now;
                    retVal = retVal.Add(m_delta);
                }

                return retVal;
            }
        }

        public DateTimeOffset DateTimeOffsetUtcNow
        {
            get
            {
                DateTimeOffset retVal;

                lock (m_deltaLock)
                {
                    // The same delta is added to UTC and local readings, so both stay shifted by
                    // an equal amount.
                    retVal = DateTimeOffset.UtcNow;
                    retVal = retVal.Add(m_delta);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Assigning replaces the offset outright; a negative TimeSpan moves readings into the
        /// past, and TimeSpan.Zero makes them match the real clock.
        /// </summary>
        public TimeSpan Delta
        {
            get { lock (m_deltaLock) { return m_delta; } }
            set { lock (m_deltaLock) {m_delta = value; } }
        }

        /// <summary>
        /// Adds to the current offset inside the lock, so two threads each adding one hour leave a
        /// two-hour delta rather than losing one increment.
        /// </summary>
        public void IncrementDelta(TimeSpan increment)
        {
            lock(m_deltaLock)
            {
                m_delta = m_delta.Add(increment);
            }
        }

        public DateTime DateTimeNow
        {
            get
            {
                DateTime retVal;
                lock (m_deltaLock)
                {
                    retVal = DateTime.Now;
                    retVal = retVal.Add(m_delta);
                }

                return retVal;
            }
        }

        public DateTime DateTimeUtcNow
        {
            get
            {
                DateTime retVal;

                lock (m_deltaLock)
                {
                    retVal = DateTime.UtcNow;
                    retVal = retVal.Add(m_delta);
                }

                return retVal;
            }
        }
    }
}
