using Pridanor.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pridanor.Receiver.Common
{
    class InsertionTimeRecordGroup
    {
        private List<SensorSession> _sensorSessionList = new List<SensorSession>(); // a list of output sensor sessions

        private InsertionTimeRecord _currentMatchingStartRecord; // The completing record to this record is being searched
        private InsertionTimeRecord _currentMatchingFinishRecord; // The completing record to this record is being searched

        // a dictionary for storing insertion time records grouped by insertion time, the key of the dictionary is insertion time in seconds
        private Dictionary<uint, InsertionTimeRecord> _insertionTimeSortedRecords;

        private InsertionTimeRecordGroup()
        {
            _insertionTimeSortedRecords = new Dictionary<uint, InsertionTimeRecord>(new SecondsComparer());
        }

        /// <summary>
        /// Parts of a sensor session an insertion time record can fill in
        /// </summary>
        [Flags]
        private enum InsertionRecordPosition
        {
            None = 0,
            SessionStart = 1,
            SessionFinish = 2,
            Both = 3,
        }

        /// <summary>
        /// Simplified state of the sensor session associated with a record
        /// </summary>
        private enum SimpleSessionState
        {
            None,
            Started,
            StartedDisplay,
            Ended,
            EndedDisplay,
            NoMatchingSessionForStop,
        }

        /// <summary>
        /// Equality comparer for uint keys based on their bitwise hash codes
        /// </summary>
        class SecondsComparer : IEqualityComparer<uint>
        {
            /// <summary>
            /// Comparison function
            /// </summary>
            /// <param name="x">Key1</param>
            /// <param name="y">Key2</param>
            /// <returns>Value indicating whether both keys have the same hash code</returns>
            public bool Equals(uint x, uint y)
            {

                return (GetHashCode(x) == GetHashCode(y));
            }

            /// <summary>
            /// Reinterprets the bits of the key as a signed integer
            /// </summary>
            /// <param name="input">Uint key</param>
            /// <returns>Hash code of the key</returns>
            public int GetHashCode(uint input)
            {
                byte[] temp = BitConverter.GetBytes(input);
                int code = BitConverter.ToInt32(temp, 0);

                return code;
            }
        }

        /// <summary>
        /// State of the session associated with the current start record
        /// </summary>
        private SimpleSessionState SessionState
        {
            get
            {
                SimpleSessionState state = SimpleSessionState.None;

                if (_currentMatchingStartRecord != null)
                {
                    state = ConvertSessionStateToSimpleSessionState(_currentMatchingStartRecord);
                }

                return state;
            }
        }

        /// <summary>
        /// Indicates whether the record is a starting record for the session
        /// </summary>
        private bool IsStartingRecord
        {
            get
            {
                return SessionState == SimpleSessionState.Started;
            }
        }

        /// <summary>
        /// State of the session associated with the current finish record
        /// </summary>
        private SimpleSessionState FinishSessionState
        {
            get
            {
                SimpleSessionState state = SimpleSessionState.None;

                if (_currentMatchingFinishRecord != null)
                {
                    state = ConvertSessionStateToSimpleSessionState(_currentMatchingFinishRecord);
                }

                return state;
            }
        }

        /// <summary>
        /// Indicates whether the record is the ending record for the session
        /// </summary>
        private bool IsEndingRecord
        {
            get
            {
                return SessionState == SimpleSessionState.Ended;
            }
        }

        /// <summary>
        /// Stores a record under its insertion time, keeping the record with the highest record number
        /// </summary>
        /// <param name="record">Record to add</param>
        private void AddRecord(InsertionTimeRecord record)
        {
            uint insertionTimeInSeconds = record.InsertionTimeInSeconds;

            if (insertionTimeInSeconds == uint.MaxValue)
            {
                insertionTimeInSeconds = ReceiverTools.ConvertDateTimeToReceiverTime(record.SystemTime);
            }

            if (!_insertionTimeSortedRecords.ContainsKey(insertionTimeInSeconds))
            {
                _insertionTimeSortedRecords.Add(insertionTimeInSeconds, record);
                return;
            }

            InsertionTimeRecord existingRecord = _insertionTimeSortedRecords[insertionTimeInSeconds];

            if (record.RecordNumber <= existingRecord.RecordNumber)
            {
                return;
            }

            if (record.SessionState == SensorSessionState.NoMatchingSessionForStop)
            {
                return;
            }

            _insertionTimeSortedRecords[insertionTimeInSeconds] = record;
        }

        /// <summary>
        /// This creates a single session out of the current start and/or finish record
        /// </summary>
        /// <param name="includeStart">Used to determine whether the current start record is used</param>
        /// <param name="includeFinish">Used to determine whether the current finish record is used</param>
        private void AddSensorSession(bool includeStart, bool includeFinish)
        {
            SensorSession sensorSession = new SensorSession();
            bool hasRecord = false;

            if (includeStart)
            {
                hasRecord |= _currentMatchingStartRecord != null;
                AddInsertionTimeRecord(sensorSession, _currentMatchingStartRecord, InsertionRecordPosition.SessionStart);
                _currentMatchingStartRecord = null;
            }

            if (includeFinish)
            {
                hasRecord |= _currentMatchingFinishRecord != null;
                AddInsertionTimeRecord(sensorSession, _currentMatchingFinishRecord, InsertionRecordPosition.SessionFinish);
                _currentMatchingFinishRecord = null;
            }

            if (hasRecord)
            {
                _sensorSessionList.Add(sensorSession);
            }
        }

        /// <summary>
        /// This adds records to a single session, it is able to determine if it needs to be placed in a new session or not
        /// </summary>
        /// <param name="record">Record to add to a single sensor established by their insertion time</param>
        /// <param name="forceAdd">Used to determine if this record should initialize a new sensor session</param>
        private void OnInsertionTimeRecord(InsertionTimeRecord record, bool forceAdd = false)
        {
            SimpleSessionState insertionRecordState = ConvertSessionStateToSimpleSessionState(record);

            switch (insertionRecordState)
            {
                case SimpleSessionState.NoMatchingSessionForStop:
                    if (_currentMatchingFinishRecord == null)
                    {
                        // Only hold on to a copy of the no session to stop record in the case where we don't have a currently buildling session
                        _currentMatchingFinishRecord = record;
                    }

                    AddSensorSession(_currentMatchingStartRecord != null, true);
                    break;
                case SimpleSessionState.Started:
                case SimpleSessionState.StartedDisplay:
                    DoStartSessionAction(record, insertionRecordState, forceAdd);
                    break;
                case SimpleSessionState.Ended:
                case SimpleSessionState.EndedDisplay:
                    DoStopSessionAction(record, insertionRecordState, forceAdd);
                    break;
                default:
                    throw new Exception(Constants.ProgrammingErrorMessage);
            }
        }

        /// <summary>
        /// This sets the starting record for a single sensor session
        /// </summary>
        /// <param name="record">Record to set as the beginning of a build session action</param>
        /// <param name="insertionRecordState">Record state</param>
        /// <param name="forceAdd">Used to determine whether the session being tallied should be stored and a new session should be started</param>
        private void DoStartSessionAction(InsertionTimeRecord record, SimpleSessionState insertionRecordState, bool forceAdd = false)
        {
            if (_currentMatchingStartRecord != null)
            {
                // We have found a record that was between two different session was not started or ended properly
                // This could be because we reset the system time or the user put the sensor in and out
                if (IsStartingRecord || _currentMatchingStartRecord.InsertionTime != record.InsertionTime)
                {
                    ProcessToAddRecord(true);
                }
            }

            _currentMatchingStartRecord = record;

            ProcessToAddRecord(forceAdd);
        }

        /// <summary>
        /// This sets the ending record for a single sensor session
        /// </summary>
        /// <param name="record">Record to set as the end of a build session action</param>
        /// <param name="insertionRecordState">Record state</param>
        /// <param name="forceAdd">Used to determine whether the session being tallied should be stored and a new session should be started</param>
        private void DoStopSessionAction(InsertionTimeRecord record, SimpleSessionState insertionRecordState, bool forceAdd = false)
        {
            if (_currentMatchingFinishRecord != null)
            {
                // We have found a record that was between two different session was not started or ended properly
                if (IsEndingRecord || _currentMatchingFinishRecord.InsertionTime != record.InsertionTime)
                {
                    // If we are not trying to join the session in question, then lets go with a session not ended properly
                    StartSensorSessionIfNecessary(false);
                }
            }

            _currentMatchingFinishRecord = record;

            StartSensorSessionIfNecessary(forceAdd);
        }

        /// <summary>
        /// This stores a session made of the current start record when adding is forced
        /// </summary>
        /// <param name="forceAdd">Used to determine whether the session being tallied should be stored and a new session should be started</param>
        private void ProcessToAddRecord(bool forceAdd = false)
        {
            AddSensorSession(forceAdd, false);
        }

        /// <summary>
        /// This stores a session ending with the current finish record, including the current start record
        /// when it is a different record
        /// </summary>
        /// <param name="forceAdd">Used to determine whether the session being tallied should be stored and a new session should be started</param>
        private void StartSensorSessionIfNecessary(bool forceAdd = false)
        {
            bool includeStart = false;

            if (_currentMatchingStartRecord != null)
            {
                includeStart = _currentMatchingFinishRecord.RecordNumber != _currentMatchingStartRecord.RecordNumber;
            }

            AddSensorSession(includeStart, true);
        }

        /// <summary>
        /// Converts the sensorSessionState into SimpleSessionState
        /// </summary>
        /// <param name="record">The record to analyze</param>
        /// <returns>Value indicating the state of the session associated with the record</returns>
        private SimpleSessionState ConvertSessionStateToSimpleSessionState(InsertionTimeRecord record)
        {
            SimpleSessionState simpleSessionState = SimpleSessionState.None;

            switch (record.SessionState)
            {
                case SensorSessionState.NoMatchingSessionForStop:
                    simpleSessionState = SimpleSessionState.NoMatchingSessionForStop;
                    break;
                case SensorSessionState.SensorRemoved:
                case SensorSessionState.SessionExpired:
                case SensorSessionState.ResidualAberration:
                case SensorSessionState.CountsAberration:
                case SensorSessionState.TryingToStartSecondSession:
                case SensorSessionState.SensorShutOffDueToTimeLoss:
                case SensorSessionState.StaleStartCommand:
                case SensorSessionState.StaleStopCommand:
                    simpleSessionState = SimpleSessionState.EndedDisplay;
                    break;
                case SensorSessionState.SessionStarted:
                    simpleSessionState = SimpleSessionState.StartedDisplay;
                    break;
                case SensorSessionState.SessionStartedOnTransmitterFromThisDisplay:
                case SensorSessionState.JoinedSessionOnTransmitter:
                case SensorSessionState.AutoCalibrationSessionStartedOnTransmitterFromThisDisplay:
                case SensorSessionState.JoinedAutoCalibrationSessionOnTransmitter:
                    simpleSessionState = SimpleSessionState.Started;
                    break;
                case SensorSessionState.BadTransmitter:
                case SensorSessionState.EnteringManufacturingMode:
                case SensorSessionState.TransmitterInANewerSession:
                case SensorSessionState.SessionStoppedOnTransmitterFromThisDisplay:
                case SensorSessionState.SessionAlreadyStoppedOnTransmitter:
                case SensorSessionState.SessionStoppedDueToTransmitterEndOfLife:
                case SensorSessionState.SensorFailedDuetoProgressiveSensorDecline:
                    simpleSessionState = SimpleSessionState.Ended;
                    break;
                default:
                    throw new Exception(Constants.ProgrammingErrorMessage);
            }

            return simpleSessionState;
        }

        /// <summary>
        /// Adds an insertion time record to the session we are building depending on the state of the record
        /// </summary>
        /// <param name="sensorSession">The session we are building to add information to</param>
        /// <param name="insertionTimeRecord">The insertion record we are trying to use to add the information</param>
        /// <param name="insertionRecordPosition">The state of the insertion record</param>
        private void AddInsertionTimeRecord(
            SensorSession sensorSession,
            InsertionTimeRecord insertionTimeRecord,
            InsertionRecordPosition insertionRecordPosition)
        {
            if (insertionRecordPosition.HasFlag(InsertionRecordPosition.SessionStart))
            {
                sensorSession.StartSystemTime = insertionTimeRecord.SystemTime;
                sensorSession.MinStartSystemTime = insertionTimeRecord.SystemTime;
                sensorSession.StartDisplayTime = insertionTimeRecord.DisplayTime;
                sensorSession.StartRecordNumber = insertionTimeRecord.RecordNumber;
            }

            if (insertionRecordPosition.HasFlag(InsertionRecordPosition.SessionFinish))
            {
                sensorSession.FinishSystemTime = insertionTimeRecord.SystemTime;
                sensorSession.MaxFinishSystemTime = insertionTimeRecord.SystemTime;
                sensorSession.FinishDisplayTime = insertionTimeRecord.DisplayTime;
                sensorSession.FinishRecordNumber = insertionTimeRecord.RecordNumber;
            }

            sensorSession.SessionState = insertionTimeRecord.SessionState;
            sensorSession.TransmitterId = insertionTimeRecord.TransmitterCode;
            sensorSession.TransmitterTimeSeconds = insertionTimeRecord.TransmitterTimeSeconds;
        }

        /// <summary>
        /// Main function for class, it seeks to create sensor sessions out of a single group of insertion time records
        /// </summary>
        /// <returns>The list of sessions mapper</returns>
        private List<SensorSession> CompleteSensorSessionData()
        {
            var sortedRecords = new SortedList<uint, InsertionTimeRecord>(_insertionTimeSortedRecords);
            int lastIndex = sortedRecords.Count - 1;

            for (int recordIndex = 0; recordIndex <= lastIndex; recordIndex++)
            {
                OnInsertionTimeRecord(sortedRecords.Values[recordIndex], lastIndex == recordIndex);
            }

            var returnList = new List<SensorSession>(_sensorSessionList);
            _sensorSessionList.Clear();
            return returnList;
        }

        /// <summary>
        /// Indicates whether the record was written when a session was started or the sensor was removed
        /// </summary>
        /// <param name="goodInsertionTimeRecord">The insertion time record we are trying to evaluate</param>
        /// <returns>Value indicating whether the record has one of these states</returns>
        private bool ShouldInsertionTimeRecordBeCounted(InsertionTimeRecord goodInsertionTimeRecord)
        {
            return goodInsertionTimeRecord.SessionState == SensorSessionState.SessionStarted ||
                goodInsertionTimeRecord.SessionState == SensorSessionState.SensorRemoved;
        }

        /// <summary>
        /// Creates the sensor sessions out of the insertion time records, grouped by transmitter
        /// </summary>
        /// <param name="insertionTimeRecords">The insertion time records to evaluate</param>
        /// <returns>The list of sensor sessions</returns>
        internal static List<SensorSession> CreateSensorSessions(List<InsertionTimeRecord> insertionTimeRecords)
        {
            List<SensorSession> sensorSessions = new List<SensorSession>();

            if (insertionTimeRecords.Count > 0)
            {
                IEnumerable<IGrouping<string, InsertionTimeRecord>> transmitterGroups = insertionTimeRecords.GroupBy(record => record.TransmitterCode);

                foreach (IGrouping<string, InsertionTimeRecord> transmitterGroup in transmitterGroups)
                {
                    InsertionTimeRecordGroup recordGroup = new InsertionTimeRecordGroup();

                    foreach (InsertionTimeRecord record in transmitterGroup)
                    {
                        recordGroup.AddRecord(record);
                    }

                    sensorSessions.AddRange(recordGroup.CompleteSensorSessionData());
                }
            }

            return sensorSessions;
        }
    }

    public static class Constants
    {
        public const string ProgrammingErrorMessage = "Programming Error";
    }
}
