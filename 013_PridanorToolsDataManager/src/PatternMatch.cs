/*
 * Describes one matched run of five-minute time-of-day slots: its contributor count, volume, first
 * and last slot, and a chart point per slot. Slot numbers are taken modulo 288, so indexes past
 * one day wrap to the same time of day.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.DataVisualization.Charting;
using Pridanor.Common.Data;


namespace Pridanor.Tools.DataManager
{
    internal class PatternMatch
    {
        // Only contributing
        public double Volume;
        public int Contributors; 

        // intervals over time
        public int StartInterval;
        public int EndInterval; 
        public int MatchingIntervals; // total contributing intervals

        public List<DataPoint> IntervalPoints;
        public PatternMatch()
        {
            IntervalPoints = new List<DataPoint>();
        }

        public void AddDataPoint(int interval, double strength)
        {
            DateTime baseDate = new DateTime(2010, 1, 1);
            // Places the point at the middle of its slot on a fixed day, so interval 290 wraps to
            // 2 and gives 00:12:30. The x value is an OLE Automation date so the chart reads it as
            // a time.
            DateTime date = new DateTime(baseDate.Year, baseDate.Month, baseDate.Day) + TimeSpan.FromMinutes((interval % 288) * 5 + 2.5);
            IntervalPoints.Add(new DataPoint(date.ToOADate(), strength));
        }

        #region Properties

        public TimeSpan StartTime { get { return TimeSpan.FromMinutes((StartInterval % 288) * 5); } }
        /// <summary>
        /// Adds the last slot's full five minutes, so slot 287 ends at exactly one day.
        /// </summary>
        public TimeSpan EndTime { get { return TimeSpan.FromMinutes((EndInterval % 288) * 5) + TimeSpan.FromMinutes(5); } }

        public TimeOfDayRange Range
        {
            get
            {
                TimeSpan end = EndTime;
                // Clamps that full day to Midnight so the range end stays a time of day.
                if (end >= TimeSpan.FromDays(1))
                    end = TimeOfDayRange.Midnight;

                return new TimeOfDayRange("Match", MinRangeOperator.GreaterThanOrEqual, StartTime, MaxRangeOperator.LessThanOrEqual, end);
            }
        }
        public string Description
        {
            get
            {
                string startTime = (DateTime.Now.Date + StartTime).ToShortTimeString();
                string endTime = (DateTime.Now.Date + EndTime).ToShortTimeString();
                return string.Format("From {0} to {1} ({2:000}@{3:000.0})",
                                     startTime,
                                     endTime,
                                     Contributors, // # of intervals got added to this match
                                     Volume); //contributing Volume
            }
        }

        public string ShortDisplay
        {

            get
            {
                string startTime = (DateTime.Now.Date + StartTime).ToShortTimeString();
                string endTime = (DateTime.Now.Date + EndTime).ToShortTimeString();

             return   string.Format("{0} and {1}",startTime, endTime);

                
            }

        }
        #endregion
    }
}
