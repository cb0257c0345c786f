/*
 * Tracks progress through a set number of tasks and reports one overall percentage, built from the
 * count of finished tasks plus the share of the task still running, along with message and trace
 * text. It also holds a static set of string labels used as record field names.
 */
using System;
using System.Diagnostics;

namespace Pridanor.Receiver.Secure
{
    public class UpdateProgress
    {
        #region Task State/UI Display
        /// <summary>
        /// Current Task Progress Information.
        /// </summary>
        public string Message { get; set; }
        public string Trace { get; set; }

        // The amount complete as a percent for just the currently processing task.
        // As tasks complete, TasksCompleted is incremented, and CurrentTaskPercentage is reset to 0 (for the new task).
        private int _tasksCompleted;
        /// <summary>
        /// Read as 0–100 by OverallPercentage, which divides it by 100 to scale one task's share.
        /// </summary>
        public int CurrentTaskPercentage { get; set; }
        public int NumberOfTasks { get; private set; }
        /// <summary>
        /// The total amount thus far including all completed task percentages.
        /// </summary>
        public int OverallPercentage
        {
            get
            {
                // Once every task is counted, 100 is returned whatever CurrentTaskPercentage
                // holds.
                if (_tasksCompleted == NumberOfTasks)
                    return 100;

                // Integer division truncates: with 3 tasks and 1 done, this is 100*1/3 = 33.
                int taskCompletionPercentage = 100 * _tasksCompleted / NumberOfTasks;
                // Each task's share is 100/NumberOfTasks. With 3 tasks (share 33) and the current
                // task at 50, the contribution is 33*50/100 = 16, so the total is 49.
                int currentTaskContribution = (100 / NumberOfTasks) * CurrentTaskPercentage / 100;
                return taskCompletionPercentage + currentTaskContribution;
            }
        }

        /// <summary>
        /// IncrementTasksCompleted by 1
        /// </summary>
        public void IncrementTasksCompleted()
        {
            // Throws once the finished count equals NumberOfTasks, so a further increment fails.
            if (_tasksCompleted != NumberOfTasks)
            {
                // The current task percentage is reset before counting, so the next task starts at
                // 0 and is not counted twice in OverallPercentage.
                CurrentTaskPercentage = 0;
                _tasksCompleted++;
            }
            else
            {
                throw new PridanorException(FailureReason.DontKnowFailure);
            }
        }
        /// <summary>
        /// Sets the number of tasks that has completed.
        /// </summary>
        public void SetTasksCompleted(int tasksCompleted)
        {
            // Sets the count directly, with no range check and no reset of CurrentTaskPercentage.
            this._tasksCompleted = tasksCompleted;
        }
        #endregion

        public void ClearMessageAndTrace()
        {
            Message = string.Empty;
            Trace = string.Empty;
        }

        public void IncrementTasksCompleted(int v)
        {
            // Checks the count only before adding, then adds v in one step and resets the current
            // task percentage.
            if (_tasksCompleted != NumberOfTasks)
            {
                CurrentTaskPercentage = 0;
                _tasksCompleted += v;
            }
            else
            {
                throw new PridanorException(FailureReason.DontKnowFailure);
            }
        }

        public void ClearMessageAndTrace(int v)
        {
            Message = string.Empty;
            Trace = string.Empty;
        }
        public int TasksCompleted { get {
                return _tasksCompleted;
            } }
    }

    /// <summary>
    /// Some labels are internal and the others public; each is a mutable static string.
    /// </summary>
    public static class WellKnownRecordFieldNames
    {
        public static string ManufacturingInformationUnitSerialNumber = "USB Serial Number";
        public static string EGVDataEgv = "EGV";
        public static string EGVDataPredictedEgv = "Predicted EGV";
        public static string EGVDataTrendArrow = "Trend Arrow";
        public static string EGVDataSequenceNumber = "Sequence Number";
        public static string EGVDataTransmitterTimeSeconds = "Transmitter Time Seconds";
        public static string EGVDataEgvSystemTimeSeconds = "EGV System Time Seconds";
        public static string FirmwareHeaderSerialNumber = "Serial Number";
        public static string FirmwareHeaderSchemaID = "Schema ID";
        internal static string PartitionInfoRecordSpace = "Record Space";
        internal static string PartitionInfoRecordID = "ID";
        internal static string PartitionInfoNumberOfSegments = "Segments";
        internal static string PartitionInfoSegmentSize = "Segment Size";
        internal static string PartitionInfoPartitionOffset = "Partition Offset"; 
        public static string RecordRangeFirstRecord = "Beginning Record Number";
        public static string RecordRangeLastRecord = "Ending Record Number";
        internal static string NumberOfRecords = "NumberOfRecords";
        internal static string RecordLength = "RecordLength";
    }
}
