/*
 * Builds an in-memory view of one patient's receiver data from a patient context record and an
 * app-data record. These records are either loaded by patient id through Program or passed in
 * directly. Every constructor first runs the parameterless one, which sets empty lists and
 * sentinel first/last times (MaxValue for firsts, MinValue for lasts). DoLoadPatient then checks
 * both records and has DoProcessReceiverData copy each record collection into local lists. That
 * method also derives time bounds, the latest display offset and per-day glucose counts.
 * NighttimeRange reads and writes one entry of PatientTimesOfTheDay, falling back to a generated
 * default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    public class PatientContext
    {
        #region Private Properties

        /// <summary>
        /// Source records for this patient; DoLoadPatient sets both to null when either one fails
        /// its checks, so later code sees no partial data.
        /// </summary>
        private XPatientContext m_xPatientContext;
        private XPatientAppData m_xPatientAppData;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns null when loading failed, because DoLoadPatient clears the stored context in
        /// that case.
        /// </summary>
        public XPatientContext Patient
        {
            get { return m_xPatientContext; }
        }

        /// <summary>
        /// Stays Guid.Empty unless both source records pass the checks in DoLoadPatient.
        /// </summary>
        public Guid PatientId
        {
            get;
            private set;
        }

        public string SystemDisplayName
        {
            get;
            set;
        }

        public GlucoseRange TargetGlucoseRange
        {
            get;
            set;
        }

        public List<TimeOfDayRange> PatientTimesOfTheDay
        {
            get;
            set;
        }

        /// <summary>
        /// Difference between display time and internal time, taken from the most recent offset
        /// source found in DoProcessReceiverData; remains TimeSpan.Zero when no records exist.
        /// </summary>
        public TimeSpan LastDisplayOffset
        {
            get;
            private set;
        }

        /// <summary>
        /// Each First/Last time pair keeps its constructor sentinels (MaxValue/MinValue) when the
        /// matching list is empty, so callers can test for those values to detect missing data.
        /// </summary>
        public DateTime FirstGlucoseDisplayTime
        {
            get;
            private set;
        }

        public DateTime LastGlucoseDisplayTime
        {
            get;
            private set;
        }

        public DateTime FirstGlucoseInternalTime
        {
            get;
            private set;
        }

        public DateTime LastGlucoseInternalTime
        {
            get;
            private set;
        }

        public DateTime FirstMeterMeterTime
        {
            get;
            private set;
        }

        public DateTime LastMeterMeterTime
        {
            get;
            private set;
        }

        public DateTime FirstMeterMeterDisplayTime
        {
            get;
            private set;
        }

        public DateTime LastMeterMeterDisplayTime
        {
            get;
            private set;
        }

        public DateTime FirstEventEventTime
        {
            get;
            private set;
        }

        public DateTime LastEventEventTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Shifts the earliest internal glucose time by the latest display offset, e.g. 08:00 with
        /// an offset of +1h gives 09:00. The MaxValue sentinel is passed through unchanged, since
        /// adding a positive offset to DateTime.MaxValue would throw.
        /// </summary>
        public DateTime FirstGlucoseInternalTimePlusLastDisplayOffset
        {
            get
            {
                if (this.FirstGlucoseInternalTime != DateTime.MaxValue)
                {
                    return (this.FirstGlucoseInternalTime + this.LastDisplayOffset);
                }
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Same shift for the latest internal glucose time; the MinValue sentinel is returned as
        /// is, since adding a negative offset to DateTime.MinValue would throw.
        /// </summary>
        public DateTime LastGlucoseInternalTimePlusLastDisplayOffset
        {
            get
            {
                if (this.LastGlucoseInternalTime != DateTime.MinValue)
                {
                    return (this.LastGlucoseInternalTime + this.LastDisplayOffset);
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Meter-time counterpart of the shifted glucose bounds, keeping the MaxValue sentinel when
        /// there is no meter data.
        /// </summary>
        public DateTime FirstMeterMeterTimePlusLastDisplayOffset
        {
            get
            {
                if (this.FirstMeterMeterTime != DateTime.MaxValue)
                {
                    return (this.FirstMeterMeterTime + this.LastDisplayOffset);
                }
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Keeps the MinValue sentinel when there is no meter data; otherwise returns the latest
        /// meter time plus the display offset.
        /// </summary>
        public DateTime LastMeterMeterTimePlusLastDisplayOffset
        {
            get
            {
                if (this.LastMeterMeterTime != DateTime.MinValue)
                {
                    return (this.LastMeterMeterTime + this.LastDisplayOffset);
                }
                return DateTime.MinValue;
            }
        }

        public List<BlindTransitionData> BlindTransitionDataList
        {
            get;
            private set;
        }

        public List<DeviceInformation> DeviceInformationList
        {
            get;
            private set;
        }

        public List<SensorSessionData> SensorSessionDataList
        {
            get;
            private set;
        }

        public List<MeterData> MeterDataList
        {
            get;
            private set;
        }

        public List<EventData> EventDataList
        {
            get;
            private set;
        }

        public List<TimeOffsetData> TimeOffsetDataList
        {
            get;
            private set;
        }

        /// <summary>
        /// Keys are the calendar day (DisplayTime.Date) of each in-range glucose reading; values
        /// are the reading counts for that day.
        /// </summary>
        public Dictionary<DateTime, int> GlucoseReadingsPerDay
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds only readings whose value lies in the kept range, in source order; the Sorted list
        /// holds the same objects ordered by DisplayTime; the Raw list holds every decoded reading,
        /// including out-of-range ones.
        /// </summary>
        public List<GlucoseData> GlucoseDataList
        {
            get;
            private set;
        }

        public List<GlucoseData> GlucoseDataListSorted
        {
            get;
            private set;
        }

        public List<GlucoseData> GlucoseDataListRaw
        {
            get;
            private set;
        }

        /// <summary>
        /// Uses the last entry in list order, which is source order rather than a time sort; with
        /// no transitions the patient counts as not blinded.
        /// </summary>
        public bool IsBlinded
        {
            get
            {
                bool result = false;
                BlindTransitionData blindTransitionData = this.BlindTransitionDataList.LastOrDefault();
                if (blindTransitionData != null)
                {
                    result = blindTransitionData.IsBlinded;
                }
                return result;
            }
        }

        /// <summary>
        /// When the times-of-day list is null or has no entry with the nighttime id, returns a
        /// freshly generated default; that default is not stored in the list.
        /// </summary>
        public TimeOfDayRange NighttimeRange
        {
            get
            {
                TimeOfDayRange nighttimeRange = null;
                if (this.PatientTimesOfTheDay != null)
                {
                    nighttimeRange = this.PatientTimesOfTheDay.FirstOrDefault(item => item.Id == TimeOfDayRange.DefaultNighttimeRangeId);
                }
                if (nighttimeRange == null)
                {
                    nighttimeRange = TimeOfDayRange.GenerateDefaultNighttimeRange();
                }
                return nighttimeRange;
            }

            set
            {
                // If the patient times of the day have not been loaded yet, attempt to load them.
                if (this.PatientTimesOfTheDay == null && this.PatientId != Guid.Empty)
                {
                    // Loads the times of day lazily, only when a patient id is known. If the list
                    // is still null after this, the assigned value is dropped without being
                    // stored.
                    this.PatientTimesOfTheDay = Program.GetPatientTimesOfTheDay(this.PatientId);
                }
                // We don't want to add times of the day if they don't exist
                if (this.PatientTimesOfTheDay != null)
                {
                    // Remove any entries with the nighttime range id
                    this.PatientTimesOfTheDay.RemoveAll(range => range.Id == TimeOfDayRange.DefaultNighttimeRangeId);
                    // Add the nighttime range to the top of the list since the assumption is that it comes first
                    this.PatientTimesOfTheDay.Insert(0, value);
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the sentinels that the min/max scans in DoProcessReceiverData compare against:
        /// MaxValue so the first real time is always smaller, MinValue so it is always larger.
        /// </summary>
        public PatientContext()
        {
            this.LastDisplayOffset = TimeSpan.Zero;
            this.FirstGlucoseDisplayTime = DateTime.MaxValue;
            this.LastGlucoseDisplayTime = DateTime.MinValue;
            this.FirstGlucoseInternalTime = DateTime.MaxValue;
            this.LastGlucoseInternalTime = DateTime.MinValue;
            this.FirstMeterMeterTime = DateTime.MaxValue;
            this.LastMeterMeterTime = DateTime.MinValue;
            this.FirstMeterMeterDisplayTime = DateTime.MaxValue;
            this.LastMeterMeterDisplayTime = DateTime.MinValue;
            this.FirstEventEventTime = DateTime.MaxValue;
            this.LastEventEventTime = DateTime.MinValue;
            this.BlindTransitionDataList = new List<BlindTransitionData>();
            this.DeviceInformationList = new List<DeviceInformation>();
            this.SensorSessionDataList = new List<SensorSessionData>();
            this.MeterDataList = new List<MeterData>();
            this.GlucoseDataList = new List<GlucoseData>();
            this.GlucoseDataListSorted = new List<GlucoseData>();
            this.GlucoseDataListRaw = new List<GlucoseData>();
            this.EventDataList = new List<EventData>();
            this.TimeOffsetDataList = new List<TimeOffsetData>();
            this.GlucoseReadingsPerDay = new Dictionary<DateTime, int>();
            this.PatientTimesOfTheDay = new List<TimeOfDayRange>();

            this.PatientId = Guid.Empty;
            // Provisional value; DoLoadPatient replaces it for both loading constructors, even
            // when loading fails.
            this.TargetGlucoseRange = Program.GenerateDefaultTargetGlucoseRange();
            this.SystemDisplayName = String.Empty;
        }

        /// <summary>
        /// Fetches both records by id through Program and then runs the shared load; if either
        /// fetch gives nothing usable, the object keeps its empty defaults.
        /// </summary>
        public PatientContext(Guid patientId)
            : this()
        {
            this.m_xPatientContext = Program.LoadPatientContext(patientId);
            this.m_xPatientAppData = Program.LoadPatientAppData(patientId);
            this.DoLoadPatient();
        }

        /// <summary>
        /// Uses already-loaded records instead of fetching them; they are kept by reference and
        /// cleared if they fail the checks.
        /// </summary>
        public PatientContext(XPatientContext xPatientContext, XPatientAppData xPatientAppData)
            : this()
        {
            this.m_xPatientContext = xPatientContext;
            this.m_xPatientAppData = xPatientAppData;
            this.DoLoadPatient();
        }

        #endregion

        private void DoLoadPatient()
        {
            // Both records must be non-null and pass IsNotNull before any data is copied;
            // otherwise the lists stay empty and PatientId stays Guid.Empty.
            if (this.m_xPatientContext != null && this.m_xPatientContext.IsNotNull() &&
                this.m_xPatientAppData != null && this.m_xPatientAppData.IsNotNull())
            {
                // Receiver data is copied before PatientId and the display name are set, so those
                // two values are only assigned for valid records.
                this.DoProcessReceiverData();
                this.PatientId = this.m_xPatientContext.Id;
                this.SystemDisplayName = Program.CalculatePatientSystemDisplayName(this.m_xPatientContext.PatientInformation);
            }
            else
            {
                // Clearing both references keeps Patient from exposing a record that failed the
                // checks.
                this.m_xPatientContext = null;
                this.m_xPatientAppData = null;
            }
            // Runs on both paths, so after a failed load Program receives a null context and
            // Guid.Empty here.
            this.TargetGlucoseRange = Program.GetPatientTargetGlucoseRange(this.m_xPatientContext);
            this.PatientTimesOfTheDay = Program.GetPatientTimesOfTheDay(this.PatientId);
        }

        /// <summary>
        /// Appends each source collection into the local lists without clearing them first, then
        /// derives bounds, the display offset and day counts from those lists. It is reached only
        /// from DoLoadPatient, once per object.
        /// </summary>
        private void DoProcessReceiverData()
        {
            foreach (XSensorSessionData ssData in this.m_xPatientAppData.SensorSessionDataCollection)
            {
                SensorSessionDataList.Add(new SensorSessionData()
                {
                    DeviceId = ssData.DeviceId,
                    StartDisplayTime = ssData.StartDisplayTime,
                    StartInternalTime = ssData.StartInternalTime,
                    FinishDisplayTime = ssData.FinishDisplayTime,
                    FinishInternalTime = ssData.FinishInternalTime,
                });
            }

            foreach (XMeterData mData in this.m_xPatientAppData.MeterDataCollection)
            {
                MeterDataList.Add(new MeterData()
                {
                    DeviceId = mData.DeviceId,
                    DisplayTime = mData.DisplayTime,
                    InternalTime = mData.InternalTime,
                    MeterTime = mData.MeterTime,
                    RecordNumber = mData.RecordNumber,
                    Value = mData.Value,
                });
            }

            GlucoseData glucoseData;
            // The glucose readings arrive as a packed byte array that is decoded into structs; a
            // null array leaves all three glucose lists empty.
            byte[] glucoseDataStructBytes = this.m_xPatientAppData.GlucoseDataStructArray;
            if (glucoseDataStructBytes != null)
            {
                List<GlucoseDataStruct> glucoseDataStructCollection = DataTools.ConvertBytesToArray<GlucoseDataStruct>(glucoseDataStructBytes);
                foreach (GlucoseDataStruct glucoseDataStruct in glucoseDataStructCollection)
                {
                    glucoseData = new GlucoseData(glucoseDataStruct);
                    // Every decoded reading goes into the Raw list before filtering, so the Raw
                    // list also feeds the display-offset fallback below.
                    this.GlucoseDataListRaw.Add(glucoseData);
                    // Inclusive bounds: a value of 38 is kept only in the Raw list, while 39 and
                    // 401 go into all three lists.
                    if (glucoseData.Value >= 39 &&
                        glucoseData.Value <= 401)
                    {
                        this.GlucoseDataList.Add(glucoseData);
                        // The same GlucoseData instance is added to both lists; only the Sorted
                        // list is reordered later.
                        this.GlucoseDataListSorted.Add(glucoseData);
                    }
                }
            }

            foreach (XEventData eData in this.m_xPatientAppData.EventDataCollection)
            {
                EventDataList.Add(new EventData()
                {
                    DeviceId = eData.DeviceId,
                    DisplayTime = eData.DisplayTime,
                    InternalTime = eData.InternalTime,
                    EventTime = eData.EventTime,
                    RecordNumber = eData.RecordNumber,
                    Value = eData.Value,
                    TypeOfEvent = eData.TypeOfEvent,
                });
            }

            foreach (XBlindTransitionData blindTransition in this.m_xPatientAppData.BlindTransitionDataCollection)
            {
                this.BlindTransitionDataList.Add(new BlindTransitionData()
                {
                    DeviceId = blindTransition.DeviceId,
                    DisplayTime = blindTransition.DisplayTime,
                    InternalTime = blindTransition.InternalTime,
                    IsBlinded = blindTransition.IsBlinded,
                });
            }

            foreach (XDeviceInformation data in this.m_xPatientContext.DeviceHistory)
            {
                this.DeviceInformationList.Add(new DeviceInformation()
                {
                    Id = data.Id,
                    DatabaseVersion = data.DatabaseVersion,
                    DeviceId = data.DeviceId,
                    KindOfDevice = data.KindOfDevice,
                    ProductName = data.ProductName,
                    ProductVersion = data.ProductVersion,
                    SerialNumber = data.SerialNumber,
                    IsActive = data.IsActive,
                    DateCreated = data.DateCreated,
                    DateModified = data.DateModified,
                });
            }

            foreach (XTimeOffsetData tData in this.m_xPatientAppData.TimeOffsetDataCollection)
            {
                TimeOffsetDataList.Add(new TimeOffsetData()
                {
                    DeviceId = tData.DeviceId,
                    InternalTime = tData.InternalTime,
                    RecordNumber = tData.RecordNumber,
                    DisplayOffset = tData.DisplayOffset,
                });
            }

            // Sort the sorted list
            GlucoseDataListSorted.Sort((first, second) => { return first.DisplayTime.CompareTo(second.DisplayTime); });

            // Single pass tracking the extremes of both display and internal time; e.g. display
            // times 10:00, 08:00, 09:00 give first 08:00 and last 10:00, whatever the list order.
            GlucoseDataList.ForEach((item) =>
            {
                if (item.DisplayTime < this.FirstGlucoseDisplayTime)
                {
                    this.FirstGlucoseDisplayTime = item.DisplayTime;
                }
                if (item.DisplayTime > this.LastGlucoseDisplayTime)
                {
                    this.LastGlucoseDisplayTime = item.DisplayTime;
                }
                if (item.InternalTime < this.FirstGlucoseInternalTime)
                {
                    this.FirstGlucoseInternalTime = item.InternalTime;
                }
                if (item.InternalTime > this.LastGlucoseInternalTime)
                {
                    this.LastGlucoseInternalTime = item.InternalTime;
                }
            });

            // Meter bounds use DisplayTime and MeterTime; the meter's InternalTime is not scanned
            // here.
            MeterDataList.ForEach((item) =>
            {
                if (item.DisplayTime < this.FirstMeterMeterDisplayTime)
                {
                    this.FirstMeterMeterDisplayTime = item.DisplayTime;
                }
                if (item.DisplayTime > this.LastMeterMeterDisplayTime)
                {
                    this.LastMeterMeterDisplayTime = item.DisplayTime;
                }
                if (item.MeterTime < this.FirstMeterMeterTime)
                {
                    this.FirstMeterMeterTime = item.MeterTime;
                }
                if (item.MeterTime > this.LastMeterMeterTime)
                {
                    this.LastMeterMeterTime = item.MeterTime;
                }
            });

            // Event bounds use only EventTime, so event display and internal times have no
            // first/last values.
            EventDataList.ForEach((item) =>
            {
                if (item.EventTime < this.FirstEventEventTime)
                {
                    this.FirstEventEventTime = item.EventTime;
                }
                if (item.EventTime > this.LastEventEventTime)
                {
                    this.LastEventEventTime = item.EventTime;
                }
            });

            // Prefers the last time-offset record in list order. Without one, it derives the
            // offset as DisplayTime minus InternalTime from the last record of the first non-empty
            // list, checked in the order raw glucose, meter, event, blind transition. For example,
            // display 10:30 and internal 09:30 give +1h.
            if (this.TimeOffsetDataList.Count > 0)
            {
                this.LastDisplayOffset = this.TimeOffsetDataList.Last().DisplayOffset;
            }
            else
            {
                if (this.GlucoseDataListRaw.Count > 0)
                {
                    // Uses the Raw list, so an out-of-range final reading still supplies the
                    // offset.
                    GlucoseData glucoseDataTemp = this.GlucoseDataListRaw.Last();
                    this.LastDisplayOffset = glucoseDataTemp.DisplayTime - glucoseDataTemp.InternalTime;
                }
                else if (this.MeterDataList.Count > 0)
                {
                    MeterData meterDataTemp = this.MeterDataList.Last();
                    this.LastDisplayOffset = meterDataTemp.DisplayTime - meterDataTemp.InternalTime;
                }
                else if (this.EventDataList.Count > 0)
                {
                    EventData eventDataTemp = this.EventDataList.Last();
                    this.LastDisplayOffset = eventDataTemp.DisplayTime - eventDataTemp.InternalTime;
                }
                else if (this.BlindTransitionDataList.Count > 0)
                {
                    BlindTransitionData blindTransitionTemp = this.BlindTransitionDataList.Last();
                    this.LastDisplayOffset = blindTransitionTemp.DisplayTime - blindTransitionTemp.InternalTime;
                }
            }

            // Counts are built from the filtered, sorted list, so readings outside the kept range
            // are not counted.
            this.GlucoseReadingsPerDay = this.DoCalculateSensorCountsPerDay();
        }

        /// <summary>
        /// Groups readings by the date part of DisplayTime; e.g. three readings on one day and one
        /// early the next give two keys with counts 3 and 1. Readings with an empty sorted list
        /// give an empty dictionary.
        /// </summary>
        private Dictionary<DateTime, int> DoCalculateSensorCountsPerDay()
        {
            Dictionary<DateTime, int> result = new Dictionary<DateTime, int>();
            foreach (GlucoseData glucoseData in this.GlucoseDataListSorted)
            {
                if (result.ContainsKey(glucoseData.DisplayTime.Date))
                {
                    result[glucoseData.DisplayTime.Date]++;
                }
                else
                {
                    result.Add(glucoseData.DisplayTime.Date, 1);
                }
            }
            return result;
        }
    }
}
