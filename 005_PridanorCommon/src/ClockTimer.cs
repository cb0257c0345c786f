/*
 * Accumulates wall-clock durations measured between Start and Stop calls and reports them in
 * milliseconds. Each Stop adds the ticks since the latest Start to a running total and counts one
 * hit, so repeated Start/Stop pairs build a total and a per-hit average. Reset clears both, and
 * ToString formats them with the timer id.
 */
using System;

namespace Pridanor.Common
{
    public class ClockTimer
    {
        private long m_startTime;
        private long m_totalTime;
        private int m_totalHits;

        /// <summary>
        /// Only labels the ToString output; the parameterless constructor leaves it at 0.
        /// </summary>
        private int m_timerId;

        public ClockTimer()
        {
            Reset();
        }

        public ClockTimer(int timerId)
        {
            m_timerId = timerId;

            Reset();
        }

        public void Reset()
        {
            m_startTime = 0;
            m_totalHits = 0;
            m_totalTime = 0;
        }

        public void Start()
        {
            m_startTime = DateTimeOffset.Now.Ticks;
        }

        public void Restart()
        {
            Reset();
            Start();
        }

        public void Stop()
        {
            var nowTicks = DateTimeOffset.Now.Ticks;

            m_totalTime += (nowTicks - m_startTime);
            m_totalHits += 1;
        }

        /// <summary>
        /// Reads the time since the latest Start without touching the totals or hit count; a tick
        /// is 100 ns, so dividing by 10,000 gives milliseconds, e.g. 25,000 ticks is 2.5 ms.
        /// </summary>
        public double GetLapTime()
        {
            var nowTicks = DateTimeOffset.Now.Ticks;

            var elapsedTicks = nowTicks - m_startTime;

            return elapsedTicks / 10000.0;
        }

        public double GetElapsedTime()
        {
            double total = 0.0;

            if(m_totalTime > 0 && m_totalHits > 0)
                total = m_totalTime / 10000.0;

            return total;
        }

        /// <summary>
        /// Gets the average time per total hits.
        /// </summary>
        public double GetAverageTime()
        {
            double average = 0.0;

            // Example: laps of 25,000 and 15,000 ticks give 40,000 ticks, so 4 ms over 2 hits
            // averages 2 ms; with no hits or no time the result stays 0.
            if(m_totalTime > 0 && m_totalHits > 0)
                average = (m_totalTime / 10000.0) / m_totalHits;

            return average;
        }

        public override string ToString()
        {
            string retVal;

            double total = 0.0;

            if (m_totalTime > 0 && m_totalHits > 0)
                total = m_totalTime / 10000.0;

            double average = 0.0;

            if (m_totalHits > 0)
            {
                average = total / m_totalHits;
            }

            // A single hit prints only the total, since its average would equal it.
            if (m_totalHits > 1)
            {
                retVal = string.Format("Timer {0} took {1} ms to call {2} times for an average of {3} ms per call", m_timerId, total, m_totalHits, average.ToString());
            }
            else
            {
                retVal = string.Format("Timer {0} took {1} ms", m_timerId, total);
            }


            return retVal;
        }
    }
}
