using System;
using System.ComponentModel;
using System.Globalization;

namespace Pridanor.Receiver.Secure
{
    public partial class SecureReceiverApi
    {
        /// <summary>
        /// Waits for the receiver to reboot after a database erase, reconnects the service to the receiver, and waits until the removable storage is ready.
        /// </summary>
        /// <param name="worker">A system.ComponentModel.BackgroundWorker for reporting the progress of the task.</param>
        /// <param name="additionalDelayBeforeReboot">Specifies a delay (in addition to the time that is known to pass before the receiver shuts down) after which the reciver will reboot.</param>
        /// <param name="maxSwapStartWaitInSeconds">Specifies the maximum waiting time for software swapping to start.</param>
        internal void ReconnectAfterDatabaseErase(BackgroundWorker worker, TimeSpan additionalDelayBeforeReboot, int maxSwapStartWaitInSeconds)
        {
            int totalTasks = 5;
            int task = 0;
            DateTime taskStartTime = DateTime.Now;
            TimeSpan maxTaskDuration = TimeSpan.Zero;
            TimeSpan portReconnectionEstimateDelay = new TimeSpan(0, 0, 1);
            TimeSpan maxSwapStartWait = new TimeSpan(0, 0, maxSwapStartWaitInSeconds);
            if (additionalDelayBeforeReboot != TimeSpan.Zero)
            {
                totalTasks++;
            }

            System.Action reportTaskTimeProgress = delegate
            {
                // Make progress nicer, but not accurate.
                if (worker != null) worker.ReportProgress(CalculateOverallTaskTimePercentage(task, totalTasks, taskStartTime, maxTaskDuration));
            };

            // waiting for the receiver reboot
            task = 1;
            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 0), Properties.Resources.BatteryRemovalOrReboot);
            taskStartTime = DateTime.Now;
            maxTaskDuration = PridanorConstants.EraseDatabaseRecommendedDelay;
            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 0), String.Format(Properties.Resources.BatteryRemovalOrRebootRemaininTimeFormat, maxTaskDuration));
            while (!ReceiverApiHelpers.TimeoutReached(taskStartTime, maxTaskDuration))
            {
                System.Threading.Thread.Sleep(portReconnectionEstimateDelay);
                reportTaskTimeProgress();
            }
            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 100), Properties.Resources.RebootWaitCompleted);

            // additional waiting before the receiver reboot
            task = 2;
            if (additionalDelayBeforeReboot != TimeSpan.Zero)
            {
                taskStartTime = DateTime.Now;
                maxTaskDuration = additionalDelayBeforeReboot;
                DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 0), String.Format(Properties.Resources.AdditionalDelayRemainingTimeFormat, maxTaskDuration));
                while (!ReceiverApiHelpers.TimeoutReached(taskStartTime, maxTaskDuration))
                {
                    System.Threading.Thread.Sleep(1000);
                    reportTaskTimeProgress();
                }
            }
            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 100), Properties.Resources.CommunicatingAfterReboot);

            // waiting for the receiver to appear on the port
            task = 3;
            taskStartTime = DateTime.Now;
            maxTaskDuration = PridanorConstants.ReconnectTimeoutAfterEraseDatabaseSelfReboot;
            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 0), String.Format(Properties.Resources.ReconnectingAfterSelfRebootRemainingTimeFormat, _port.Name, maxTaskDuration));
            bool receiverFound = WaitForReceiverOnPort(_port.Name, maxTaskDuration, reportTaskTimeProgress);
            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 100), receiverFound ? Properties.Resources.ReceiverFoundOnPort : Properties.Resources.ReceiverNotFoundOnPort);
            string portName = _port.Name;
            int baudRate = _port.DefaultBaudRate;

            // reconnecting to the receiver
            task = 4;
            taskStartTime = DateTime.Now;
            maxTaskDuration = PridanorConstants.ReconnectTimeoutAfterEraseDatabaseSelfReboot;
            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 0), String.Format(Properties.Resources.ReconnectingStepFormat, task));
            bool connected = false;
            do
            {
                try
                {
                    ReceiverApiHelpers.WriteDebugMessage(Properties.Resources.ReconnectingAfterSelfReboot);
                    this.DoConnect(portName, DefaultTimeout, baudRate, reportTaskTimeProgress, true);
                    connected = true;
                }
                catch (PridanorException)
                {
                    System.Threading.Thread.Sleep(portReconnectionEstimateDelay);
                }

                if (ReceiverApiHelpers.TimeoutReached(taskStartTime, PridanorConstants.ReconnectTimeoutAfterEraseDatabaseSelfReboot))
                {
                    throw new ReceiverCommunicationException(
                        ReceiverErrorCode.FailedToReconnectAfterEraseDatabase,
                        String.Format(CultureInfo.CurrentCulture, Properties.Resources.UnableToConnectAfterRebootFormat, PridanorConstants.ReconnectTimeoutAfterEraseDatabaseSelfReboot));
                }
            }
            while (!connected);
            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 100), Properties.Resources.ReconnectedSuccessfullyAfterReset);

            // ask for software swapping status
            task = 5;
            int swapStatus = 0;
            taskStartTime = DateTime.Now;
            maxTaskDuration = PridanorConstants.ReconnectTimeoutAfterEraseDatabaseSelfReboot;
            System.Action reportSwapProgress = delegate
            {
                if (worker != null) worker.ReportProgress(CalculateOverallTaskPercentage(task, totalTasks, swapStatus));
            };
            bool swapNotStarted = false;
            DoReportProgress(worker,
                             CalculateOverallTaskPercentage(task, totalTasks, swapStatus),
                             String.Format(Properties.Resources.VerifyingRemovableStorageReadyFormat, maxTaskDuration));
            while (!ReceiverApiHelpers.TimeoutReached(taskStartTime, maxTaskDuration))
            {
                try
                {
                    swapStatus = ReadSwapStatus();
                }
                catch (ReceiverCommunicationException)
                {
                    // if our port is empty port still, then we should wait next port connection from OS
                    Disconnect();
                    try
                    {
                        this.DoConnect(portName, DefaultTimeout, baudRate, reportSwapProgress, true);
                    }
                    catch (PridanorException)
                    {
                    }
                }

                if (swapStatus >= 100) break;

                if (swapStatus == 0 && DateTime.Now - taskStartTime > maxSwapStartWait)
                {
                    DoReportProgress(worker,
                                    CalculateOverallTaskPercentage(task, totalTasks, swapStatus),
                                    String.Format(Properties.Resources.VerifyingRemovableStorageReadyPostponedFormat, swapStatus));
                    swapNotStarted = true;
                    break;
                }

                int reportDelay;
                if (swapStatus >= 90)
                {
                    reportDelay = 1;
                }
                else if (swapStatus >= 80)
                {
                    reportDelay = 2;
                }
                else
                {
                    reportDelay = 4;
                }
                System.Threading.Thread.Sleep(new TimeSpan(0, 0, reportDelay));
                DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, swapStatus), String.Format(Properties.Resources.RemovableStorageSwappingAllowedFormat, swapStatus));
            }

            if (swapStatus >= 100)
            {
                DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 100), Properties.Resources.RemovableStorageReady);   // removable storage partition swapped position and ready for work.
            }
            else if (!swapNotStarted)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.FailedToReconnectAfterEraseDatabase, String.Format(CultureInfo.CurrentCulture, Properties.Resources.SoftwareSwappingDeadlineExpiredFormat, maxTaskDuration));
            }
            else
            {
                DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 0), Properties.Resources.ManualPositioningOfRemovableStorage);
            }

            DoReportProgress(worker, CalculateOverallTaskPercentage(task, totalTasks, 100), Properties.Resources.RemovableStorageReadyForUpdate);
            if (worker != null) worker.ReportProgress(100);
        }

        /// <summary>
        /// Erases all databases of the receiver.
        /// </summary>
        /// <param name="worker">A system.ComponentModel.BackgroundWorker for reporting the progress of the task.</param>
        /// <param name="additionalDelayBeforeReboot">Specifies a delay (in addition to the time that is known to pass before the receiver shuts down) after which the reciver will reboot.</param>
        /// <param name="maxSwapStartWaitInSeconds">Specifies the maximum waiting time for software swapping to start.</param>
        internal void DoEraseAllDatabase(BackgroundWorker worker, TimeSpan additionalDelayBeforeReboot, int maxSwapStartWaitInSeconds)
        {
            DoReportProgress(worker, 0, Properties.Resources.PreparingEraseAllDatabase);
            SendCommandNoResponse(ReceiverCommand.EraseAllDatabase);
            DisconnectNoThrow();                                                                 // Disconnect, receiver will not acknowledge and will reboot.
            DoReportProgress(worker, 0, Properties.Resources.EraseAllDatabaseRequestSent);
            ReconnectAfterDatabaseErase(worker, additionalDelayBeforeReboot, maxSwapStartWaitInSeconds);
        }

        /// <summary>
        /// Erases the data base.
        /// </summary>
        /// <param name="worker">A system.ComponentModel.BackgroundWorker for reporting the progress of the task.</param>
        /// <param name="additionalDelayBeforeReboot">Specifies a delay (in addition to the time that is known to pass before the receiver shuts down) after which the reciver will reboot.</param>
        /// <param name="maxSwapStartWaitInSeconds">Specifies the maximum waiting time for software swapping to start.</param>
        private void DoEraseDatabase(BackgroundWorker worker, TimeSpan additionalDelayBeforeReboot, int maxSwapStartWaitInSeconds)
        {
            SendCommandNoResponse(ReceiverCommand.EraseDatabase);
            DisconnectNoThrow();                                                                 // Disconnect, receiver will not acknowledge and will reboot.
            DoReportProgress(worker, 0, Properties.Resources.EraseDatabaseRequestSent);
            ReconnectAfterDatabaseErase(worker, additionalDelayBeforeReboot, maxSwapStartWaitInSeconds);
            DoReportProgress(worker, 100, Properties.Resources.EraseDatabaseSuccessful);
        }

        /// <summary>
        /// calculates the overall percentage completed of a multi-task operation based on time.
        /// </summary>
        /// <param name="task">the current 1-based task number.</param>
        /// <param name="totalTasks">the total number of (equally weighted) tasks.</param>
        /// <param name="taskStartTime">start time of the current task.</param>
        /// <param name="maxTaskTime">max time until the task is estimated to complete.</param>
        /// <returns>percent of overall completion value</returns>
        private static int CalculateOverallTaskTimePercentage(int task, int totalTasks, DateTime taskStartTime, TimeSpan maxTaskTime)
        {
            if (task < 1)
                throw new ArgumentException(Properties.Resources.ZeroTaskPercentageWarning, "task");
            if (totalTasks == 0)
                throw new ArgumentException(Properties.Resources.ZeroTasksPercentageWarning, "totalTasks");
            if (task > totalTasks)
                throw new ArgumentException(Properties.Resources.InvalidPercentageCalc, "task");

            int completionPercent = 100 * (task - 1) / totalTasks;
            TimeSpan elapsedTime = DateTime.Now - taskStartTime;
            int taskCompletionPercent = (int)(elapsedTime.TotalSeconds * 100 / maxTaskTime.TotalSeconds);
            return completionPercent + taskCompletionPercent / totalTasks;
        }

        /// <summary>
        /// calculates the overall percentage completed of a multi-task operation based on a specified percentage of progress in the current task.
        /// </summary>
        /// <param name="task">the current 1-based task number.</param>
        /// <param name="totalTasks">the total number of (equally weighted) tasks.</param>
        /// <param name="taskProgress">the percentage completion of the current task.</param>
        /// <returns>percent of overall completion value</returns>
        private static int CalculateOverallTaskPercentage(int task, int totalTasks, int taskProgress)
        {
            if (task < 1)
                throw new ArgumentException(Properties.Resources.ZeroTaskPercentageWarning, "task");
            if (totalTasks == 0)
                throw new ArgumentException(Properties.Resources.ZeroTasksPercentageWarning, "totalTasks");
            if (task > totalTasks)
                throw new ArgumentException(Properties.Resources.InvalidPercentageCalc, "task");

            int completionPercent = 100 * (task - 1) / totalTasks;

            return Math.Min(100, completionPercent + taskProgress / totalTasks);
        }

    }
}
