/*
 * Turns a flat list of insertion-time records into sensor sessions, using one builder per
 * transmitter code. AddRecord collects records into a dictionary keyed by receiver seconds, so at
 * most one record survives per second. BuildSessions then replays them in ascending seconds
 * through ProcessRecord. A start record waits in startRecord until an end record arrives or the
 * replay reaches the final record, while an end record closes a session at once, paired with the
 * pending start. Because this pending state carries from record to record, a builder serves one
 * transmitter and is then discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Pridanor.Receiver.Common
{
	internal class SensorSessionHistoryBuilder
	{
		/// <summary>
		/// Equality and hash both reread the uint's bytes as an int, so two keys match exactly when
		/// their values match; uint.MaxValue, for example, hashes to -1.
		/// </summary>
		private sealed class SecondsComparer : IEqualityComparer<uint>
		{
			public bool Equals(uint x, uint y)
			{
				bool flag = GetHashCode(x) == GetHashCode(y);
				return flag;
			}

			public int GetHashCode(uint input)
			{
				byte[] bytes = BitConverter.GetBytes(input);
				return BitConverter.ToInt32(bytes, 0);
			}
		}

		/// <summary>
		/// SessionStart and SessionFinish are separate bits and Both is their union, so
		/// ApplyRecord's HasFlag tests each half independently.
		/// </summary>
		[Flags]
		private enum InsertionRecordPosition
		{
			None,
			SessionStart,
			SessionFinish,
			Both
		}

		private enum SimpleSessionState
		{
			None,
			Started,
			StartedDisplay,
			Ended,
			EndedDisplay,
			NoMatchingSessionForStop
		}

		private List<SensorSession> sessions;

		private InsertionTimeRecord startRecord;

		private InsertionTimeRecord finishRecord;

		private Dictionary<uint, InsertionTimeRecord> recordsBySeconds;

		/// <summary>
		/// None when no start is pending. IsStarted below is true only for plain Started, not
		/// StartedDisplay.
		/// </summary>
		private SimpleSessionState StartState
		{
			get
			{
				SimpleSessionState result = SimpleSessionState.None;
				if (startRecord != null)
				{
					result = GetSimpleState(startRecord);
				}
				return result;
			}
		}

		private bool IsStarted
		{
			get
			{
				return StartState == SimpleSessionState.Started;
			}
		}

		private bool IsStartEnded
		{
			get
			{
				return StartState == SimpleSessionState.Ended;
			}
		}

		private SensorSessionHistoryBuilder()
		{
			recordsBySeconds = new Dictionary<uint, InsertionTimeRecord>(new SecondsComparer());
			sessions = new List<SensorSession>();
		}

		private void AddRecord(InsertionTimeRecord record)
		{
			uint seconds = record.InsertionTimeInSeconds;
			// A record without transmitter-supplied seconds gets its key from SystemTime instead.
			if (seconds == uint.MaxValue)
			{
				seconds = ReceiverTools.ConvertDateTimeToReceiverTime(record.SystemTime);
			}
			if (!recordsBySeconds.ContainsKey(seconds))
			{
				recordsBySeconds.Add(seconds, record);
				return;
			}
			// On a clash at the same second the higher RecordNumber wins, but a newer
			// NoMatchingSessionForStop never displaces the kept record.
			InsertionTimeRecord existingRecord = recordsBySeconds[seconds];
			if (record.RecordNumber <= existingRecord.RecordNumber)
			{
				return;
			}
			if (record.SessionState == SensorSessionState.NoMatchingSessionForStop)
			{
				return;
			}
			recordsBySeconds[seconds] = record;
		}

		private List<SensorSession> BuildSessions()
		{
			// Sorting by the uint key replays records in time order whatever the input order;
			// isLast marks only the final one so a trailing start still becomes a session.
			SortedList<uint, InsertionTimeRecord> sortedList = new SortedList<uint, InsertionTimeRecord>(recordsBySeconds);
			int lastIndex = sortedList.Count - 1;
			for (int i = 0; i <= lastIndex; i++)
			{
				ProcessRecord(sortedList.Values[i], i == lastIndex);
			}
			// Copy then clear so the returned list is independent; startRecord and finishRecord
			// are not reset here.
			List<SensorSession> result = new List<SensorSession>(sessions);
			sessions.Clear();
			return result;
		}

		private void ProcessRecord(InsertionTimeRecord record, bool isLast = false)
		{
			SimpleSessionState simpleSessionState = GetSimpleState(record);
			switch (simpleSessionState)
			{
			case SimpleSessionState.Ended:
			case SimpleSessionState.EndedDisplay:
				HandleEndRecord(record, simpleSessionState, isLast);
				return;
			case SimpleSessionState.NoMatchingSessionForStop:
				// The stop takes the finish slot only if it is empty and closes with the pending
				// start when one exists.
				if (finishRecord == null)
				{
					finishRecord = record;
				}
				CloseSession(startRecord != null, true);
				return;
			case SimpleSessionState.Started:
			case SimpleSessionState.StartedDisplay:
				HandleStartRecord(record, simpleSessionState, isLast);
				return;
			default:
				throw new Exception(pztjes.bd7qy2r("3<938cbab896f8683<!3:6diddfdciredxb(4gf;ebobz&-ͱȭﾄҾתϴ", "4SYJ9H?Jq(CWH[@G;EHḜ썈툀횴⊎絸ﷳ疡舓⽛ꦃꦈ鶐裋픬ⵉ墼ॿ꧈橱蕍⮯̳ಃﳾﶥড়꠮ⅲ䰇諨眿", 4, 25));
			}
		}

		private void CloseStartOnlySession(bool includeStart = false)
		{
			CloseSession(includeStart, false);
		}

		private void CloseFinishedSession(bool isLast = false)
		{
			// The start joins only when its RecordNumber differs from the finish's; when they are
			// equal the session holds only the finish and startRecord stays pending.
			bool includeStart = false;
			if (startRecord != null)
			{
				includeStart = (finishRecord.RecordNumber - startRecord.RecordNumber != 0);
			}
			CloseSession(includeStart, true);
		}

		/// <summary>
		/// Adds at most one session, and only if a requested slot held a record; each requested
		/// slot is cleared. With both flags false nothing is added or cleared.
		/// </summary>
		private void CloseSession(bool includeStart, bool includeFinish)
		{
			SensorSession sensorSession = new SensorSession();
			bool flag = false;
			if (includeStart)
			{
				flag |= (startRecord != null);
				ApplyRecord(sensorSession, startRecord, InsertionRecordPosition.SessionStart);
				startRecord = null;
			}
			if (includeFinish)
			{
				flag |= (finishRecord != null);
				ApplyRecord(sensorSession, finishRecord, InsertionRecordPosition.SessionFinish);
				finishRecord = null;
			}
			if (flag)
			{
				sessions.Add(sensorSession);
			}
		}

		/// <summary>
		/// With includeStart false the first close adds nothing, so an older pending start is
		/// simply overwritten. The new start stays pending unless it is the last record, when it is
		/// emitted as a start-only session.
		/// </summary>
		private void HandleStartRecord(InsertionTimeRecord record, SimpleSessionState state, bool isLast = false)
		{
			if (startRecord != null && (IsStarted || startRecord.InsertionTime != record.InsertionTime))
			{
				CloseStartOnlySession(false);
			}
			startRecord = record;
			CloseStartOnlySession(isLast);
		}

		/// <summary>
		/// Example: start #5 at second 100, then stop #6 at second 200, gives 6 - 5 = 1, so one
		/// session spans 100 to 200 and both slots are cleared.
		/// </summary>
		private void HandleEndRecord(InsertionTimeRecord record, SimpleSessionState state, bool isLast = false)
		{
			if (finishRecord != null && (IsStartEnded || finishRecord.InsertionTime != record.InsertionTime))
			{
				CloseFinishedSession(false);
			}
			finishRecord = record;
			CloseFinishedSession(isLast);
		}

		/// <summary>
		/// The shared fields are written on every call, so when CloseSession applies both slots,
		/// the finish record's state, transmitter and transmitter time overwrite the start's.
		/// </summary>
		private void ApplyRecord(SensorSession session, InsertionTimeRecord record, InsertionRecordPosition position)
		{
			if (position.HasFlag(InsertionRecordPosition.SessionStart))
			{
				session.StartSystemTime = record.SystemTime;
				session.MinStartSystemTime = record.SystemTime;
				session.StartDisplayTime = record.DisplayTime;
				session.StartRecordNumber = record.RecordNumber;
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
		/// A state not listed throws, which aborts the whole build.
		/// </summary>
		private SimpleSessionState GetSimpleState(InsertionTimeRecord record)
		{
			switch (record.SessionState)
			{
			case SensorSessionState.SensorRemoved:
			case SensorSessionState.SessionExpired:
			case SensorSessionState.ResidualAberration:
			case SensorSessionState.CountsAberration:
			case SensorSessionState.TryingToStartSecondSession:
			case SensorSessionState.SensorShutOffDueToTimeLoss:
			case SensorSessionState.StaleStartCommand:
			case SensorSessionState.StaleStopCommand:
				return SimpleSessionState.EndedDisplay;
			case SensorSessionState.SessionStarted:
				return SimpleSessionState.StartedDisplay;
			case SensorSessionState.BadTransmitter:
			case SensorSessionState.EnteringManufacturingMode:
			case SensorSessionState.TransmitterInANewerSession:
			case SensorSessionState.SessionStoppedOnTransmitterFromThisDisplay:
			case SensorSessionState.SessionAlreadyStoppedOnTransmitter:
			case SensorSessionState.SessionStoppedDueToTransmitterEndOfLife:
			case SensorSessionState.SensorFailedDuetoProgressiveSensorDecline:
				return SimpleSessionState.Ended;
			case SensorSessionState.SessionStartedOnTransmitterFromThisDisplay:
			case SensorSessionState.JoinedSessionOnTransmitter:
			case SensorSessionState.AutoCalibrationSessionStartedOnTransmitterFromThisDisplay:
			case SensorSessionState.JoinedAutoCalibrationSessionOnTransmitter:
				return SimpleSessionState.Started;
			case SensorSessionState.NoMatchingSessionForStop:
				return SimpleSessionState.NoMatchingSessionForStop;
			default:
				throw new Exception(pztjes.bd7qy2r("", "", 4, 25));
			}
		}

		/// <summary>
		/// An empty list returns an empty result. Results are appended group by group, in order of
		/// each transmitter code's first appearance.
		/// </summary>
		internal static List<SensorSession> CreateSessions(List<InsertionTimeRecord> records)
		{
			List<SensorSession> list = new List<SensorSession>();
			if (records.Count <= 0)
			{
				return list;
			}
			IEnumerable<IGrouping<string, InsertionTimeRecord>> groups = from @record in records
			group @record by @record.TransmitterCode;
			foreach (IGrouping<string, InsertionTimeRecord> group in groups)
			{
				SensorSessionHistoryBuilder builder = new SensorSessionHistoryBuilder();
				foreach (InsertionTimeRecord item in group)
				{
					builder.AddRecord(item);
				}
				list.AddRange(builder.BuildSessions());
			}
			return list;
		}
	}
}
