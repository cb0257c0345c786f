/*
 * Holds one sensor session's time span, record-number range, transmitter identity and the EGV,
 * meter and setting records collected during it, and exposes the session as an IGenericRecord.
 * Start and finish times begin at DateTime.MinValue and DateTime.MaxValue, and those sentinels
 * drive HasSessionStarted and HasSessionFinished, which in turn gate Duration. Duration feeds
 * ExpectedCounts, which together with the EGV list count feeds PercentageCapture. ToXml reads all
 * of these at call time and writes them as attributes of one SensorSession element, so the XML
 * reflects whatever the setters last stored.
 */
using System;
using System.Collections.Generic;
using Pridanor.Common;
using System.Xml;

namespace Pridanor.Receiver.Common
{
    public class SensorSession : IGenericRecord
    {
    #region Member Data
        /// <summary>
        /// Left at DateTime.MinValue until set; any other value makes HasSessionStarted true.
        /// </summary>
        private DateTime m_StartSystemTime;
        /// <summary>
        /// Kept apart from m_StartSystemTime: neither the started check nor Duration reads it.
        /// </summary>
        private DateTime m_dtMinStartSystemTime;

        /// <summary>
        /// Left at DateTime.MaxValue until set; any other value makes HasSessionFinished true.
        /// </summary>
        private DateTime m_FinishSystemTime;
        private DateTime m_dtMaxFinishSystemTime;

        private DateTime m_StartDisplayTime;
        private DateTime m_FinishDisplayTime;

        private uint m_StartRecordNumber;
        private uint m_FinishRecordNumber;
        private SensorSessionState m_SessionState;

        private List<EGVRecord> m_SessionEgvRecords;
        private List<MeterRecord> m_SessionMeterRecords;
        private List<SettingRecord> m_SessionSettingsRecords;
        private String m_strTransmitterId;
        private uint m_uiTimeExpected;
        private Object m_Tag;
    #endregion

    #region Properties
        public DateTime StartSystemTime
        {
            get { return m_StartSystemTime; }
            set { m_StartSystemTime = value; }
        }
        public DateTime MinStartSystemTime
        {
            get { return m_dtMinStartSystemTime; }
            set { m_dtMinStartSystemTime = value; }
        }


        public DateTime FinishSystemTime
        {
            get { return m_FinishSystemTime; }
            set { m_FinishSystemTime = value; }
        }
        public DateTime MaxFinishSystemTime
        {
            get { return m_dtMaxFinishSystemTime; }
            set { m_dtMaxFinishSystemTime = value; }
        }

        public DateTime StartDisplayTime
        {
            get { return m_StartDisplayTime; }
            set { m_StartDisplayTime = value; }
        }
        public DateTime FinishDisplayTime
        {
            get { return m_FinishDisplayTime; }
            set { m_FinishDisplayTime = value; }
        }

        public uint StartRecordNumber
        {
            get { return m_StartRecordNumber; }
            set { m_StartRecordNumber = value; }

        }
        public uint FinishRecordNumber
        {
            get { return m_FinishRecordNumber; }
            set { m_FinishRecordNumber = value; }
        }
        public SensorSessionState SessionState
        {
            get { return m_SessionState; }
            set { m_SessionState = value; }
        }
        public List<EGVRecord> SessionEgvRecords
        {
            get { return m_SessionEgvRecords; }
            set { m_SessionEgvRecords = value; }
        }
        public List<MeterRecord> SessionMeterRecords
        {
            get { return m_SessionMeterRecords; }
            set { m_SessionMeterRecords = value; }
        }
        public List<SettingRecord> SessionSettingsRecords
        {
            get { return m_SessionSettingsRecords; }
            set { m_SessionSettingsRecords = value; }
        }
        public string TransmitterId
        {
            get { return m_strTransmitterId; }
            set { m_strTransmitterId = value; }
        }
        public uint TransmitterTimeSeconds
        {
            get { return m_uiTimeExpected; }
            set { m_uiTimeExpected = value; }
        }
    #endregion

        public SensorSession()
        {
            m_StartSystemTime = DateTime.MinValue;
            m_dtMinStartSystemTime = DateTime.MinValue;


            m_FinishSystemTime = DateTime.MaxValue;
            m_dtMaxFinishSystemTime = DateTime.MaxValue;

            // UInt32.MaxValue marks both record numbers as unassigned; RecordNumber and the XML
            // attributes report that value as is until the properties are set.
            m_StartRecordNumber = UInt32.MaxValue;
            m_FinishRecordNumber = UInt32.MaxValue;
            m_SessionEgvRecords = new List<EGVRecord>();
            m_SessionMeterRecords = new List<MeterRecord>();
            m_SessionSettingsRecords = new List<SettingRecord>();
            // Starts as an empty string rather than null.
            m_strTransmitterId = String.Empty;
        }

        public bool HasSessionStarted
        {
            get { return (m_StartSystemTime != DateTime.MinValue); }
        }

        public bool HasSessionFinished
        {
            get { return (m_FinishSystemTime != DateTime.MaxValue); }
        }

        public TimeSpan Duration
        {
            get
            {
                if (HasSessionStarted && HasSessionFinished)
                    return (m_FinishSystemTime - m_StartSystemTime);
                // Returns a zero span while either end is still at its sentinel, so ExpectedCounts
                // and PercentageCapture both come out 0 for a session that has not both started
                // and finished.
                return new TimeSpan();
            }
        }

        public int CapturedCounts
        {
            get
            {
                // Counts only EGV records; meter and setting records do not contribute. The list
                // must be non-null here, since the public setter can replace it.
                return m_SessionEgvRecords.Count;
            }
        }

        public int ExpectedCounts
        {
            get
            {
                TimeSpan timeSessionDuration = this.Duration;

                // Based on the TransmitterIntervalMinutes, calculate the number of EGV records expected.
                return (int)(timeSessionDuration.TotalMinutes / ReceiverValues.TransmitterIntervalMinutes);
            }
        }

        public double PercentageCapture
        {
            get
            {
                double dblReturnValue = 0.0;

                int intExpectedCounts = ExpectedCounts;

                // Guards the division; with an unfinished session or a duration shorter than one
                // interval, the result stays 0.0.
                if (intExpectedCounts > 0)
                {
                    dblReturnValue = (double)CapturedCounts / (double)intExpectedCounts;

                    dblReturnValue *= 100;

                    // Capturing more records than the interval predicts, for example 130 against
                    // 120 giving 108.33, is clamped to 100.
                    if (dblReturnValue > 100)
                    {
                        dblReturnValue = 100;
                    }

                    // For example 50 of 60 gives 83.333..., returned as 83.33.
                    dblReturnValue = Math.Round(dblReturnValue, 2);
                }

                return dblReturnValue;
            }
        }
        #region IGenericRecord Members

        public DateTime SystemTime
        {
            get { return StartSystemTime; }
        }

        public DateTime DisplayTime
        {
            get { return StartDisplayTime; }
        }

        public ReceiverRecordType RecordType
        {
            // A session is not a stored receiver record, so it reports NoRecord.
            get { return ReceiverRecordType.NoRecord; }
        }

        public uint RecordNumber
        {
            get { return StartRecordNumber; }
            // Ignores assignments; the value always follows StartRecordNumber.
            set { }
        }

        public uint PageNumber
        {
            get { return UInt32.MaxValue; }
            // Ignores assignments and always returns UInt32.MaxValue.
            set { }
        }

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        public XmlElement ToXml()
        {
            // Uses a fresh XmlDocument as owner; pass a document to the overload to create the
            // element within an existing document.
            return this.ToXml(new XmlDocument());
        }
        public XmlElement ToXml(XmlDocument xOwner)
        {
            XObject root = new XObject("SensorSession", xOwner);

            root.SetAttribute("RecordNumber", this.StartRecordNumber);
            root.SetAttribute("RecordPage", 1);

            root.SetAttribute("SystemTime", SystemTime);
            root.SetAttribute("DisplayTime", DisplayTime);

            // Start and finish system times are written under the WatchTime names; unset ends
            // appear as the MinValue and MaxValue sentinels.
            root.SetAttribute("StartWatchTime", StartSystemTime);
            root.SetAttribute("FinishWatchTime", FinishSystemTime);

            root.SetAttribute("StartDisplayTime", StartDisplayTime);
            root.SetAttribute("FinishDisplayTime", FinishDisplayTime);

            root.SetAttribute("StartRecordNumber", StartRecordNumber);
            root.SetAttribute("FinishRecordNumber", FinishRecordNumber);

            root.SetAttribute("SessionState", SessionState.ToString());

            root.SetAttribute("CapturedCounts", CapturedCounts);

            root.SetAttribute("HasSessionStarted", HasSessionStarted);
            root.SetAttribute("HasSessionFinished", HasSessionFinished);

            // Duration, ExpectedCounts and PercentageCapture are recomputed on each call, so they
            // reflect the start and finish times at the moment of serialization.
            root.SetAttribute("Duration", Duration);

            root.SetAttribute("ExpectedCounts", ExpectedCounts);

            root.SetAttribute("PercentageCapture", PercentageCapture);

            root.SetAttribute("TransmitterId", TransmitterId);

            return root.Element;
        }
    #endregion
    }
}
