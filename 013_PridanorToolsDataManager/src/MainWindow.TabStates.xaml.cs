using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.ServiceModel.Channels;
using System.Windows.Documents;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Client.Common;
#if WINDOWS_VERSION_32
#else
#endif
using Pridanor.FileTransfer;
using Aspose.Words;
using Aspose.Words.Reporting;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        private static int CompareGlucoseDataByDisplayTime(GlucoseData first, GlucoseData second)
        {
            return first.DisplayTime.CompareTo(second.DisplayTime);
        }


        #region CustomCommands
        public static RoutedCommand QuickPrintCommand = new RoutedUICommand(
            "QuickPrint", "QuickPrint", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.Q, ModifierKeys.Control) });

        #endregion CustomCommands

        #region DisplayState Objects

        private class ChartDisplayViewState
        {
            #region Constructors

            #endregion Constructors

            #region Public Values

            // What the widest range on the chart that contains data for this patient is
            public System.DateTime StartOfDatabase = System.DateTime.Now - TimeSpan.FromHours(1);
            public DateTime EndOfDatabase = DateTime.Now + TimeSpan.FromHours(1);
            // What is the amount of time that the chart is showing
            public int CurrentViewSize = 7;
            // This is the index number of the point that was initially clicked for dragging
            public int CurrentDragIndex = -1;
            public int PreviousDragIndex = -1;
            // These are stored so they wont be recalculated from library calls every time they are needed
            public DateTime DateTimeStartCriteria = DateTime.Now - TimeSpan.FromHours(1);
            public DateTime DateTimeEndCriteria = DateTime.Now + TimeSpan.FromHours(1);
            // Default placed at zero, set by the chart itself
            public int CurrentDateIndex = 0;
            public int LastDateIndex = 0;
            public List<GlucoseRange> TargetLowHighRanges = new List<GlucoseRange>();
            public string DisplayedSettings = string.Empty;
            public Chart TheChart = null;
            #endregion Public Values
        }

        // This is instantiated for each patient tab
        private class PatternTabState : ChartDisplayViewState
        {
            #region Constructors

            public PatternTabState()
            {
                InitializeStatsCalculator();
            }

            #endregion Constructors

            #region Funcions

            public void InitializeStatsCalculator()
            {
                if (SummaryStats != null)
                {
                    SummaryStats.Dispose();
                    SummaryStats = null;
                }

                Chart unused = ChartBuilder.CreatePieChart(false, true);
                unused.Size = new System.Drawing.Size(100, 100);

                SummaryStats = new DailyStatistics(unused);
            }

            #endregion Functions

            #region Public Values

            public DailyStatistics SummaryStats = null;
            public double DaysWithGlucose = 0;
            public double MetersPerDay = 0;
            public DateTime DateTimeStartView = CommonValues.EmptyDateTime;
            public DateTime DateTimeEndView = CommonValues.EmptyDateTime;

            // Pattern Recognition Algorithm
            public double Sensitivity = 1.0;

            public double NightimeHighSensitivity = 0.75;

            // These values are used to fully scale the matching behaviors
            public double PatternScaleHigh = 1.0;
            public double PatternScaleLow = 1.0;
            public double PatternScaledMaxHigh = 1.18;
            public double PatternScaledMaxLow = 1.18;

            public List<double?> CurrentPatternMapHigh = new List<double?>();
            public List<double?> CurrentPatternMapLow = new List<double?>();

            // This is the pattern recognition, the times recognized by the sensitivity level
            public List<PatternMatch> NighttimeLowPatternMatches = new List<PatternMatch>();
            public List<PatternMatch> DaytimeLowPatternMatches = new List<PatternMatch>();
            public List<PatternMatch> NighttimeHighPatternMatches = new List<PatternMatch>();
            public List<PatternMatch> DaytimeHighPatternMatches = new List<PatternMatch>();

            #endregion Public Values
        }

        private class SuccessStat
        {
            public bool IsRangeStat { get; set; }
            public string StatName { get; set; }
            public double Value { get; set; }
            public bool IsDisplayAsPercent { get; set; }
        }

        /// <summary>
        /// The tab state for the success report tab.  This tab has a single patient image, but it contains two other
        /// charts which are the pie chart and a hourly average range of data chart.  Each patient has one of these,
        /// storing it's individual state on the tab
        /// </summary>
        private class SuccessReportTabState : ChartDisplayViewState
        {
            #region Direct Member Access Variables

            public bool IsForScreenUpdate = true;

            //# DateTime's representing the beginning and end of the period1 dates (rather than just the end)
            public DateTime Period1StartDate = DateTime.MinValue;
            //# DateTime's representing the beginning and end of the period1 dates (rather than just the end)
            public DateTime Period1EndDate = DateTime.MinValue;

            //# DateTime's representing the beginning and end of the period2 dates (rather than just the end)
            public DateTime Period2StartDate = DateTime.MinValue;
            //# DateTime's representing the beginning and end of the period2 dates (rather than just the end)
            public DateTime Period2EndDate = DateTime.MinValue;

            public Program.SuccessChartPeriodOptions CurrentPeriodType = Program.SuccessChartPeriodOptions.Monthly;
            public List<SuccessStat> SuccessStatsPeriod1 = new List<SuccessStat>();
            public List<SuccessStat> SuccessStatsPeriod2 = new List<SuccessStat>();
            #endregion

            // Each tab has their own charts, each of which are held in their tab state
            public Chart KeySuccessMetricsChart = null;
            public Chart GlucoseRangesPieChart = null;
            public Chart HourlyAveragesChart = null;

            public XObject XSuccessStats = null;
            public XObject XHourlyStats = null;
        }

        // Tracked on a per-patient basis
        private class GlucoseTrendTabState : ChartDisplayViewState
        {
            #region Constructors

            #endregion Constructors

            #region Functions

            #endregion Functions

            #region Public Values

            // Keep track of whether or not we should re-render this chart with new parameters
            public bool IsChartUsingDisplayTime = false;
            public XObject XEventsList = null;

            public DateTime CursorPosition = CommonValues.EmptyDateTime;
            public DateTime DateTimeStartView = CommonValues.EmptyDateTime;
            public DateTime DateTimeEndView = CommonValues.EmptyDateTime;

            #endregion Public Values
        }

        private class HourlyStatsTabState : ChartDisplayViewState
        {
            public XObject XHourlyStats = null;
            public List<GlucoseRange> CurrentGlucoseRanges = new List<GlucoseRange>();
        }
        private class HourlyTrendTabState : ChartDisplayViewState
        {
            public XObject XHourlyStats = null;
            public List<GlucoseRange> CurrentGlucoseRanges = new List<GlucoseRange>();
        }
        private class GlucoseDistributionTabState : ChartDisplayViewState
        {
            #region Constructors

            public GlucoseDistributionTabState()
            {
            }

            #endregion Constructors

            #region Functions

            public void ResetTimesOfTheDayPieBitmaps()
            {
                List<System.Drawing.Bitmap> victims = TimesOfTheDayPieBitmaps;
                TimesOfTheDayPieBitmaps = new List<System.Drawing.Bitmap>();
                foreach (System.Drawing.Bitmap bitmap in victims)
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                }
            }
            #endregion Functions

            #region Public Values
            public bool IsForScreenUpdate = true;
            public int CurrentTimeOfTheDayIndex = 0;
            public Chart PieChart = null;
            public List<GlucoseRangesCalculator> HistogramStatsCache = new List<GlucoseRangesCalculator>();
            public List<GlucoseRange> HistogramRanges = GlucoseRange.GenerateFineHistogramGlucoseRangeList();
            public TimesOfTheDayWithGlucoseRangesCalculator TimesOfTheDayGlucoseCalculator = new TimesOfTheDayWithGlucoseRangesCalculator();
            public List<System.Drawing.Bitmap> TimesOfTheDayPieBitmaps = new List<System.Drawing.Bitmap>();
            #endregion Public Values
        }
        private class DailyStatsTabState : ChartDisplayViewState
        {
            public void HandleDailyStatsMergeImage(object sender, MergeImageFieldEventArgs e)
            {
                if (e.FieldName == "TargetChart")
                {
                    e.Image = (System.Drawing.Image)DailyStatistics[e.RecordIndex].DrawingImage;
                }
            }
            public bool IsDisplayEmptyDays = true;           // By default we will display empty days
            public bool IsDisplayPieCharts = true;         // By default we will display pie charts
            public List<DailyStatistics> DailyStatistics = new List<DailyStatistics>();
        }

        private class DailyStatistics : IDisposable
        {
            private System.Windows.Media.Imaging.BitmapSource m_bitmapSource;
            private System.Drawing.Bitmap m_drawingBitmap;
            private Chart m_pieChart;

            public int Index { get; set; }
            public GlucoseRangesCalculator Calculator { get; set; }

            public DailyStatistics(Chart pieChart)
            {
                m_pieChart = pieChart;
                Date = CommonValues.EmptyDateTime;
                Calculator = new GlucoseRangesCalculator();
            }

            private void DoCheckCalculator()
            {
                if (!Calculator.IsCalculated)
                {
                    if (Program.GlobalPatientContext != null)
                    {
                        foreach (GlucoseData glucoseData in Program.GlobalPatientContext.GlucoseDataListSorted)
                        {
                            // Process glucose event
                            if (glucoseData.DisplayTime >= Calculator.SensorCriteria.StartDateCriteria && glucoseData.DisplayTime <= Calculator.SensorCriteria.EndDateCriteria)
                            {
                                Calculator.Add(glucoseData.DisplayTime, glucoseData.Value);
                            }
                        }
                    }

                    Calculator.Calculate();
                }
            }

            public System.Windows.Media.Imaging.BitmapSource MediaImage
            {
                get
                {
                    DoCheckCalculator();
                    if (m_bitmapSource == null && m_pieChart != null)
                    {
                        List<double> wedgeRatios = new List<double>();
                        if (Calculator.GlucoseRangeStats.Count == 3)
                        {
                            wedgeRatios.Add(Calculator.GlucoseRangeStats[0].Stats.PercentageOfTotal);
                            wedgeRatios.Add(Calculator.GlucoseRangeStats[1].Stats.PercentageOfTotal);
                            wedgeRatios.Add(Calculator.GlucoseRangeStats[2].Stats.PercentageOfTotal);
                        }
                        ChartBuilder.SetWedgesOnPieChart(m_pieChart, string.Empty, wedgeRatios);
                        m_bitmapSource = ClientTools.ConvertChartToBitmapSource(m_pieChart);
                    }

                    return m_bitmapSource;
                }
            }

            public System.Drawing.Bitmap DrawingImage
            {
                get
                {
                    DoCheckCalculator();
                    if (m_drawingBitmap == null && m_pieChart != null)
                    {
                        List<double> wedgeRatios = new List<double>();
                        if (Calculator.GlucoseRangeStats.Count == 3)
                        {
                            wedgeRatios.Add(Calculator.GlucoseRangeStats[0].Stats.PercentageOfTotal);
                            wedgeRatios.Add(Calculator.GlucoseRangeStats[1].Stats.PercentageOfTotal);
                            wedgeRatios.Add(Calculator.GlucoseRangeStats[2].Stats.PercentageOfTotal);
                        }
                        ChartBuilder.SetWedgesOnPieChart(m_pieChart, string.Empty, wedgeRatios);
                        m_drawingBitmap = ClientTools.ConvertChartToBitmap(m_pieChart);
                    }

                    return m_drawingBitmap;
                }
            }

            public DateTime Date { get; set; }

            public int Count
            {
                get { DoCheckCalculator(); return Calculator.SummaryStats.Count; }
            }
            public double Mean
            {
                get { DoCheckCalculator(); return Calculator.SummaryStats.Mean; }
            }
            public double MinValue
            {
                get { DoCheckCalculator(); return Calculator.SummaryStats.MinValue; }
            }
            public double MaxValue
            {
                get { DoCheckCalculator(); return Calculator.SummaryStats.MaxValue; }
            }
            public double StandardDeviation
            {
                get { DoCheckCalculator(); return Calculator.SummaryStats.StandardDeviation; }
            }
            public double PercentageTarget
            {
                get { DoCheckCalculator(); return (Calculator.GlucoseRangeStats.Count == 3) ? Calculator.GlucoseRangeStats[0].Stats.PercentageOfTotal : 0; }
            }
            public double PercentageLow
            {
                get { DoCheckCalculator(); return (Calculator.GlucoseRangeStats.Count == 3) ? Calculator.GlucoseRangeStats[1].Stats.PercentageOfTotal : 0; }
            }
            public double PercentageHigh
            {
                get { DoCheckCalculator(); return (Calculator.GlucoseRangeStats.Count == 3) ? Calculator.GlucoseRangeStats[2].Stats.PercentageOfTotal : 0; }
            }
            public double Quartile25
            {
                get { DoCheckCalculator();return Calculator.SummaryStats.Quartile25; }
            }
            public double Median
            {
                get { DoCheckCalculator();return Calculator.SummaryStats.Median; }
            }
            public double Quartile75
            {
                get { DoCheckCalculator();return Calculator.SummaryStats.Quartile75; }
            }
            public double EstimatedStandardDeviation
            {
                get { DoCheckCalculator();return Calculator.SummaryStats.EstimatedStandardDeviation; }
            }
            public double StandardErrorOfMean
            {
                get { DoCheckCalculator();return Calculator.SummaryStats.StandardErrorOfMean; }
            }
            public double InterQuartileRange
            {
                get { DoCheckCalculator();return Calculator.SummaryStats.InterQuartileRange; }
            }
            public double CoefficientOfVariation
            {
                get { DoCheckCalculator();return Calculator.SummaryStats.CoefficientOfVariation; }
            }

            public string DisplayableDate
            {
                get { return Date.ToString("ddd, " + DateTimeFormatInfo.CurrentInfo.ShortDatePattern); }
            }
            public string DisplayableMean
            {
                get { return CommonTools.FormatGlucoseValue(Mean, Program.IsDisplayMMolUnits, false, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision); }
            }
            public string DisplayableMinValue
            {
                get { return CommonTools.FormatGlucoseValue(MinValue, Program.IsDisplayMMolUnits, false, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision); }
            }
            public string DisplayableMaxValue
            {
                get { return CommonTools.FormatGlucoseValue(MaxValue, Program.IsDisplayMMolUnits, false, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision); }
            }
            public string DisplayableStandardDeviation
            {
                get { var dtemp = StandardDeviation; return dtemp.ToString(Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn); }
            }
            public string DisplayablePercentageTarget
            {
                get { var dtemp = PercentageTarget; return dtemp.ToString("P" + Program.StatsPrecision.ToString()); }
            }
            public string DisplayablePercentageLow
            {
                get { var dtemp = PercentageLow; return dtemp.ToString("P" + Program.StatsPrecision.ToString()); }
            }
            public string DisplayablePercentageHigh
            {
                get { var dtemp = PercentageHigh; return dtemp.ToString("P" + Program.StatsPrecision.ToString()); }
            }
            public string DisplayableQuartile25
            {
                get { return CommonTools.FormatGlucoseValue(Quartile25, Program.IsDisplayMMolUnits, false, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision); }
            }
            public string DisplayableMedian
            {
                get { return CommonTools.FormatGlucoseValue(Median, Program.IsDisplayMMolUnits, false, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision); }
            }
            public string DisplayableQuartile75
            {
                get { return CommonTools.FormatGlucoseValue(Quartile75, Program.IsDisplayMMolUnits, false, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision); }
            }
            public string DisplayableEstimatedStandardDeviation
            {
                get { var dtemp = EstimatedStandardDeviation; return dtemp.ToString(Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn); }
            }
            public string DisplayableStandardErrorOfMean
            {
                get { var dtemp = StandardErrorOfMean; return dtemp.ToString(Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn); }
            }
            public string DisplayableInterQuartileRange
            {
                get { var dtemp = InterQuartileRange; return dtemp.ToString(Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn); }
            }
            public string DisplayableCoefficientOfVariation
            {
                get { var dtemp = CoefficientOfVariation; return dtemp.ToString("P" + Program.StatsPrecision.ToString()); }
            }

            public System.Xml.XmlElement GetXml()
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                return GetXml(xDoc);
            }

            public System.Xml.XmlElement GetDisplayableXml()
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                return GetDisplayableXml(xDoc);
            }

            public System.Xml.XmlElement GetXml(System.Xml.XmlDocument xDoc)
            {
                XObject xElement = new XObject("DailyStatistics", xDoc);

                xElement.SetAttribute("Index", Index);
                xElement.SetAttribute("Count", Count);
                xElement.SetAttribute("Date", Date);
                xElement.SetAttribute("Mean", Mean);
                xElement.SetAttribute("MinValue", MinValue);
                xElement.SetAttribute("MaxValue", MaxValue);
                xElement.SetAttribute("StandardDeviation", StandardDeviation);
                xElement.SetAttribute("PercentageTarget", PercentageTarget);
                xElement.SetAttribute("PercentageLow", PercentageLow);
                xElement.SetAttribute("PercentageHigh", PercentageHigh);
                xElement.SetAttribute("Quartile25", Quartile25);
                xElement.SetAttribute("Median", Median);
                xElement.SetAttribute("Quartile75", Quartile75);
                xElement.SetAttribute("EstimatedStandardDeviation", EstimatedStandardDeviation);
                xElement.SetAttribute("StandardErrorOfMean", StandardErrorOfMean);
                xElement.SetAttribute("InterQuartileRange", InterQuartileRange);
                xElement.SetAttribute("CoefficientOfVariation", CoefficientOfVariation);

                // Add regular stats
                System.Xml.XmlElement elementCalculator = Calculator.ToXml(xDoc);
                xElement.Element.AppendChild(elementCalculator);

                return xElement.Element;
            }

            public System.Xml.XmlElement GetDisplayableXml(System.Xml.XmlDocument xDoc)
            {
                XObject xElement = new XObject("DailyStatistics", xDoc);

                xElement.SetAttribute("Index", Index);
                xElement.SetAttribute("Count", Count);
                xElement.SetAttribute("Date", DisplayableDate);
                xElement.SetAttribute("Mean", DisplayableMean);
                xElement.SetAttribute("MinValue", DisplayableMinValue);
                xElement.SetAttribute("MaxValue", DisplayableMaxValue);
                xElement.SetAttribute("StandardDeviation", DisplayableStandardDeviation);
                xElement.SetAttribute("PercentageTarget", DisplayablePercentageTarget);
                xElement.SetAttribute("PercentageLow", DisplayablePercentageLow);
                xElement.SetAttribute("PercentageHigh", DisplayablePercentageHigh);
                xElement.SetAttribute("Quartile25", DisplayableQuartile25);
                xElement.SetAttribute("Median", DisplayableMedian);
                xElement.SetAttribute("Quartile75", DisplayableQuartile75);
                xElement.SetAttribute("EstimatedStandardDeviation", DisplayableEstimatedStandardDeviation);
                xElement.SetAttribute("StandardErrorOfMean", DisplayableStandardErrorOfMean);
                xElement.SetAttribute("InterQuartileRange", DisplayableInterQuartileRange);
                xElement.SetAttribute("CoefficientOfVariation", DisplayableCoefficientOfVariation);

                return xElement.Element;
            }

            #region Dispose
            protected bool IsDisposed
            {
                get
                {
                    lock (this)
                    {
                        return m_isDisposed;
                    }
                }
            }

            [System.Diagnostics.Conditional("DEBUG")]
            protected void CheckDisposed()
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().FullName, "Object is already disposed!");
                }
            }

            ~DailyStatistics()
            {
                Cleanup();
            }

            public void Dispose()
            {
                lock (this)
                {
                    if (!m_isDisposed)
                    {
                        m_isDisposed = true;
                        Cleanup();
                        GC.SuppressFinalize(this);
                    }
                }
            }
            protected virtual void Cleanup()
            {
                if (IsDisposed && m_drawingBitmap != null)
                {
                    m_drawingBitmap.Dispose();
                    m_drawingBitmap = null;
                }
            }
            private bool m_isDisposed = false;
            #endregion Dispose
        }
        #endregion DisplayState Objects

        #region R2Status
        private enum R2ReceiverState
        {
            None = 0,
            IncompatibleReceiver = 1,
            WaitingForReceiver = 2,
            AttachedReady = 3,
            DownloadingDataFromReceiver = 4
        }
        #endregion R2Status
    }
}
