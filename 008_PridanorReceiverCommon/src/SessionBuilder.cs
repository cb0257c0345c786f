/*
 * Turns a flat list of sensor insertion time records into sensor sessions, one transmitter at a
 * time. GroupRecordsIntoSessions groups the records by transmitter code and gives each group its
 * own builder, which first keeps one record per insertion second and then replays the kept records
 * in ascending second order. During the replay a start-type record is held as pending until an
 * end-type record arrives, and then a session is queued from the pending start and that end. A
 * start still pending at the last record is queued alone. Each builder's queue is copied out and
 * cleared, and the per-transmitter results are concatenated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Instances are created only by GroupRecordsIntoSessions, one per transmitter, so pending
    /// start and finish records never mix records from different transmitters.
    /// </summary>
    internal class SessionBuilder
    {
        /// <summary>
        /// The hash is the key's 32 bits read as a signed int, and equality compares those hashes,
        /// so two seconds keys match exactly when their values are equal; for example uint.MaxValue
        /// hashes to -1.
        /// </summary>
        private class SecondsComparer : IEqualityComparer<uint>
        {
            public bool Equals(uint x, uint y)
            {
                return GetHashCode(x) == GetHashCode(y);
            }

            public int GetHashCode(uint input)
            {
                byte[] bytes = BitConverter.GetBytes(input);
                return BitConverter.ToInt32(bytes, 0);
            }
        }

        /// <summary>
        /// SessionStart and SessionFinish are separate bits that
        /// ApplyInsertionTimeRecordToOneSessionPart tests independently, so Both (3) would fill
        /// both halves of a session.
        /// </summary>
        [Flags]
        private enum InsertionRecordPosition
        {
            None = 0,
            SessionStart = 1,
            SessionFinish = 2,
            Both = 3
        }

        /// <summary>
        /// Coarse grouping of SensorSessionState produced by GetSessionStateForSorting; Started and
        /// StartedDisplay both open a session, while Ended and EndedDisplay both close one.
        /// </summary>
        private enum SimpleSessionState
        {
            None = 0,
            Started = 1,
            StartedDisplay = 2,
            Ended = 3,
            EndedDisplay = 4,
            NoMatchingSessionForStop = 5
        }

        /// <summary>
        /// Sessions queued so far, in replay order; drained by
        /// SortAndClearTransmitterSecondRecordDict.
        /// </summary>
        private List<SensorSession> sessionQueue;

        /// <summary>
        /// Start-type record waiting to be paired with an end-type record; null when nothing is
        /// pending.
        /// </summary>
        private InsertionTimeRecord sessionStartRecord;

        /// <summary>
        /// Set and then cleared within the handling of a single end-type or no-match record, so it
        /// is null between records.
        /// </summary>
        private InsertionTimeRecord sessionFinishRecord;

        /// <summary>
        /// Holds one record per insertion second, filled by OrderInsertionTimeRecord before any
        /// replay.
        /// </summary>
        private Dictionary<uint, InsertionTimeRecord> transmitterSecondRecordDict;

        /// <summary>
        /// Simple state of the pending start record, or None when no start is pending.
        /// </summary>
        private SimpleSessionState CurrentInsertionRecordSimpleState
        {
            get
            {
                SimpleSessionState result = SimpleSessionState.None;
                if (sessionStartRecord != null)
                {
                    result = GetSessionStateForSorting(sessionStartRecord);
                }
                return result;
            }
        }

        /// <summary>
        /// True only when the pending start is a transmitter-side start or join, not a plain
        /// SessionStarted, which maps to StartedDisplay.
        /// </summary>
        private bool ShouldStartCurrentSession => CurrentInsertionRecordSimpleState == SimpleSessionState.Started;

        private SimpleSessionState PreviousInsertionRecordSimpleState
        {
            get
            {
                SimpleSessionState result = SimpleSessionState.None;
                if (sessionFinishRecord != null)
                {
                    result = GetSessionStateForSorting(sessionFinishRecord);
                }
                return result;
            }
        }

        /// <summary>
        /// Checks the pending start record, not the finish record, against Ended.
        /// </summary>
        private bool CurrentInsertionRecordSimpleStateIsEnded => CurrentInsertionRecordSimpleState == SimpleSessionState.Ended;

        private SessionBuilder()
        {
            transmitterSecondRecordDict = new Dictionary<uint, InsertionTimeRecord>(new SecondsComparer());
            sessionQueue = new List<SensorSession>();
        }

        /// <summary>
        /// Keeps the record with the highest record number for each insertion second. For example,
        /// if records #5 and #7 both fall on second 1000, #7 replaces #5 unless #7 is
        /// NoMatchingSessionForStop; a later #3 at second 1000 never replaces either.
        /// </summary>
        private void OrderInsertionTimeRecord(InsertionTimeRecord record)
        {
            uint num = record.InsertionTimeInSeconds;
            if (num == uint.MaxValue)
            {
                // uint.MaxValue marks a record without insertion seconds, so its key is derived
                // from its system time instead.
                num = ReceiverTools.ConvertDateTimeToReceiverTime(record.SystemTime);
            }
            if (transmitterSecondRecordDict.ContainsKey(num))
            {
                InsertionTimeRecord insertionTimeRecord = transmitterSecondRecordDict[num];
                if (record.RecordNumber > insertionTimeRecord.RecordNumber && record.SessionState != SensorSessionState.NoMatchingSessionForStop)
                {
                    transmitterSecondRecordDict[num] = record;
                }
            }
            else
            {
                transmitterSecondRecordDict.Add(num, record);
            }
        }

        /// <summary>
        /// Replays the kept records in ascending second order and returns the sessions. For
        /// example, Started at 100, SensorRemoved at 200, and SessionStarted at 300: 100 becomes
        /// pending, 200 queues a session spanning 100 to 200, and 300, being last, is queued as a
        /// start-only session.
        /// </summary>
        private List<SensorSession> SortAndClearTransmitterSecondRecordDict()
        {
            // The SortedList uses the default uint ordering, so keys come out ascending; the
            // dictionary's keys are already unique.
            SortedList<uint, InsertionTimeRecord> sortedList = new SortedList<uint, InsertionTimeRecord>(transmitterSecondRecordDict);
            for (int i = 0; i <= sortedList.Count - 1; i++)
            {
                AddInsertionTimeRecordForCheck(sortedList.Values[i], i == sortedList.Count - 1);
            }
            // Copied before clearing so the returned list keeps the sessions.
            List<SensorSession> result = new List<SensorSession>(sessionQueue);
            sessionQueue.Clear();
            return result;
        }

        private bool SessionStartedOrEndedInDifferentTransmitter(InsertionTimeRecord timeRecord)
        {
            if (timeRecord.SessionState != SensorSessionState.SessionStarted)
            {
                return timeRecord.SessionState == SensorSessionState.SensorRemoved;
            }
            return true;
        }

        /// <summary>
        /// Routes each record by its simple state; isLastRecord lets a trailing start be queued
        /// without waiting for an end.
        /// </summary>
        private void AddInsertionTimeRecordForCheck(InsertionTimeRecord timeRecord, bool isLastRecord = false)
        {
            SimpleSessionState sessionStateForSorting = GetSessionStateForSorting(timeRecord);
            switch (sessionStateForSorting)
            {
                default:
                    throw new Exception("Simple session state should not be None.");
                case SimpleSessionState.Started:
                case SimpleSessionState.StartedDisplay:
                    HandleSessionStart(timeRecord, sessionStateForSorting, isLastRecord);
                    break;
                case SimpleSessionState.Ended:
                case SimpleSessionState.EndedDisplay:
                    HandleSessionEnd(timeRecord, sessionStateForSorting, isLastRecord);
                    break;
                case SimpleSessionState.NoMatchingSessionForStop:
                    // A finish already set is kept; otherwise this record becomes the finish, and
                    // it is queued together with any pending start.
                    if (sessionFinishRecord == null)
                    {
                        sessionFinishRecord = timeRecord;
                    }
                    UpdateLastestSessionRecord(sessionStartRecord != null, hasFinishRecord: true);
                    break;
            }
        }

        private void HandlePossibleStartRecord(bool shouldStartSessionNow = false)
        {
            UpdateLastestSessionRecord(shouldStartSessionNow, hasFinishRecord: false);
        }

        /// <summary>
        /// Callers set sessionFinishRecord first, because it is dereferenced whenever a start is
        /// pending; the start half is left out when both slots hold the same record number.
        /// </summary>
        private void HandlePossibleFinishRecord(bool shouldSendSessionOutNow = false)
        {
            bool hasStartRecord = false;
            if (sessionStartRecord != null)
            {
                hasStartRecord = sessionFinishRecord.RecordNumber != sessionStartRecord.RecordNumber;
            }
            UpdateLastestSessionRecord(hasStartRecord, hasFinishRecord: true);
        }

        /// <summary>
        /// Builds one session from the chosen slots, clears each slot it uses, and queues the
        /// session only if at least one of those slots held a record. Callers pass true only for a
        /// slot that holds a record, since that record's fields are read.
        /// </summary>
        private void UpdateLastestSessionRecord(bool hasStartRecord, bool hasFinishRecord)
        {
            SensorSession item = new SensorSession();
            bool flag = false;
            if (hasStartRecord)
            {
                flag |= sessionStartRecord != null;
                ApplyInsertionTimeRecordToOneSessionPart(item, sessionStartRecord, InsertionRecordPosition.SessionStart);
                sessionStartRecord = null;
            }
            if (hasFinishRecord)
            {
                flag |= sessionFinishRecord != null;
                ApplyInsertionTimeRecordToOneSessionPart(item, sessionFinishRecord, InsertionRecordPosition.SessionFinish);
                sessionFinishRecord = null;
            }
            if (flag)
            {
                sessionQueue.Add(item);
            }
        }

        private void HandleSessionStart(InsertionTimeRecord insertionRecord, SimpleSessionState state, bool shouldStartSessionNow = false)
        {
            if (sessionStartRecord != null && (ShouldStartCurrentSession || sessionStartRecord.InsertionTime != insertionRecord.InsertionTime))
            {
                HandlePossibleStartRecord();
            }
            // An earlier unpaired start is overwritten here, so only the latest start before an
            // end is paired with it.
            sessionStartRecord = insertionRecord;
            // Queued now only when this is the last record; otherwise it stays pending.
            HandlePossibleStartRecord(shouldStartSessionNow);
        }

        private void HandleSessionEnd(InsertionTimeRecord insertionRecord, SimpleSessionState state, bool shouldSendSessionOutNow = false)
        {
            if (sessionFinishRecord != null && (CurrentInsertionRecordSimpleStateIsEnded || sessionFinishRecord.InsertionTime != insertionRecord.InsertionTime))
            {
                HandlePossibleFinishRecord();
            }
            sessionFinishRecord = insertionRecord;
            // Each end-type record queues a session immediately, carrying the pending start if
            // there is one.
            HandlePossibleFinishRecord(shouldSendSessionOutNow);
        }

        /// <summary>
        /// The state, transmitter id and transmitter seconds are overwritten by each applied part,
        /// so when both parts are applied, the finish record's values win. The min and max times
        /// start equal to the recorded times.
        /// </summary>
        private void ApplyInsertionTimeRecordToOneSessionPart(SensorSession session, InsertionTimeRecord record, InsertionRecordPosition position)
        {
            if (position.HasFlag(InsertionRecordPosition.SessionStart))
            {
                session.StartSystemTime = record.SystemTime;
                session.MinStartSystemTime = record.SystemTime;
                session.StartRecordNumber = record.RecordNumber;
                session.StartDisplayTime = record.DisplayTime;
            }
            if (position.HasFlag(InsertionRecordPosition.SessionFinish))
            {
                session.FinishSystemTime = record.SystemTime;
                session.MaxFinishSystemTime = record.SystemTime;
                session.FinishDisplayTime = record.DisplayTime;
                session.FinishRecordNumber = record.RecordNumber;
            }
            session.SessionState = record.SessionState;
            session.TransmitterId = record.TransmitterCode;
            session.TransmitterTimeSeconds = record.TransmitterTimeSeconds;
        }

        /// <summary>
        /// Any SensorSessionState not listed below throws, so every record handed to the builder
        /// must carry one of these states.
        /// </summary>
        private SimpleSessionState GetSessionStateForSorting(InsertionTimeRecord record)
        {
            SimpleSessionState result = SimpleSessionState.None;
            switch (record.SessionState)
            {
                default:
                    throw new Exception("Simple session state should not be None.");
                case SensorSessionState.NoMatchingSessionForStop:
                    result = SimpleSessionState.NoMatchingSessionForStop;
                    break;
                case SensorSessionState.BadTransmitter:
                case SensorSessionState.EnteringManufacturingMode:
                case SensorSessionState.TransmitterInANewerSession:
                case SensorSessionState.SessionStoppedOnTransmitterFromThisDisplay:
                case SensorSessionState.SessionAlreadyStoppedOnTransmitter:
                case SensorSessionState.SessionStoppedDueToTransmitterEndOfLife:
                case SensorSessionState.SensorFailedDuetoProgressiveSensorDecline:
                    result = SimpleSessionState.Ended;
                    break;
                case SensorSessionState.SensorRemoved:
                case SensorSessionState.SessionExpired:
                case SensorSessionState.ResidualAberration:
                case SensorSessionState.CountsAberration:
                case SensorSessionState.TryingToStartSecondSession:
                case SensorSessionState.SensorShutOffDueToTimeLoss:
                case SensorSessionState.StaleStartCommand:
                case SensorSessionState.StaleStopCommand:
                    result = SimpleSessionState.EndedDisplay;
                    break;
                case SensorSessionState.SessionStarted:
                    result = SimpleSessionState.StartedDisplay;
                    break;
                case SensorSessionState.SessionStartedOnTransmitterFromThisDisplay:
                case SensorSessionState.JoinedSessionOnTransmitter:
                case SensorSessionState.AutoCalibrationSessionStartedOnTransmitterFromThisDisplay:
                case SensorSessionState.JoinedAutoCalibrationSessionOnTransmitter:
                    result = SimpleSessionState.Started;
                    break;
            }
            return result;
        }

        /// <summary>
        /// An empty list returns an empty result, and a null list throws on Count. Sessions come
        /// out grouped by transmitter, not interleaved by time across transmitters.
        /// </summary>
        internal static List<SensorSession> GroupRecordsIntoSessions(List<InsertionTimeRecord> insertionTimeRecords)
        {
            List<SensorSession> list = new List<SensorSession>();
            if (insertionTimeRecords.Count <= 0)
            {
                return list;
            }
            // GroupBy keeps transmitters in order of first appearance and keeps the input order of
            // records within each group, and that order decides the record-number ties in
            // OrderInsertionTimeRecord.
            IEnumerable<IGrouping<string, InsertionTimeRecord>> enumerable = insertionTimeRecords.GroupBy((InsertionTimeRecord record) => record.TransmitterCode);
            foreach (IGrouping<string, InsertionTimeRecord> item in enumerable)
            {
                SessionBuilder sessionBuilder = new SessionBuilder();
                foreach (InsertionTimeRecord item2 in item)
                {
                    sessionBuilder.OrderInsertionTimeRecord(item2);
                }
                list.AddRange(sessionBuilder.SortAndClearTransmitterSecondRecordDict());
            }
            return list;
        }
    }
}
