/*
 * Builds the glucose distribution tab of the main window and its printable Word report.
 * DoUpdateDistributionCharts recomputes per-range glucose statistics, once for the whole day and
 * once per patient time-of-day block. It draws one pie per block onto selectable buttons and
 * builds a settings descriptor, then refreshes the histogram. All of this lives in a
 * GlucoseDistributionTabState that the report generator reads back.
 * DoCreateGlucoseDistributionChart stores the pie and histogram charts on that state, and an
 * update must fill the pie bitmaps, calculator and descriptor before DoGenerateDistributionReport
 * can use them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Pridanor.Common;
using System.Windows.Forms.DataVisualization.Charting;
using System.Reflection;
using System.IO;
using System.Data;
using A = Aspose.Words;
using DW = System.Drawing;
using Pridanor.Common.Data;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Glucose Distribution Tab Methods

        //Following method runs the glucose distribution report.
        string DoGenerateDistributionReport(GlucoseDistributionTabState viewState, PatientContext patientContext)
        {
            // A fresh GUID makes each run write its own file, giving a name of the form
            // "<guid>_temp.doc", so repeated reports never overwrite each other in the temporary
            // folder.
            string outputFilename = string.Format("{0}_temp.doc",
                CommonTools.ConvertToString(Guid.NewGuid()));

            // The returned path points into the program's temporary folder; the caller receives
            // this path and decides what to do with the saved document.
            string outputFilepath = System.IO.Path.Combine(Program.TemporaryFolderPath, outputFilename);

            // The template is embedded in the executing assembly; a null stream means the named
            // resource is not there, which ends in the exception at the bottom of this method.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplateDistribution.doc");
            if (stream != null)
            {
                // Assigned inside the using block below, so the document is fully loaded before
                // the resource stream is disposed.
                A.Document doc = null;

                //Load the aspose license
                A.License license = new Aspose.Words.License();
                // The license is applied before any Aspose document is created from the template.
                license.SetLicense("Aspose.Words.lic");

                // Using Aspose to create the report
                using (stream)
                {
                    // Opening template Word file declared above from resources
                    doc = new Aspose.Words.Document(stream);
                }

                // The two lists are parallel: the name at position i is merged with the value at
                // position i, so every Add to one list must be matched by an Add to the other in
                // the same order.
                List<string> mergeFieldNames = new List<string>();
                List<string> mergeFieldValues = new List<string>();

                //Name/value pair used for non-tabular section:
                mergeFieldNames.Add("Range");
                // Column labels are localized through ResourceLookup, so the template carries only
                // field names and the wording comes from the current language resources.
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Range));
                mergeFieldNames.Add("PercentReading");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_PercentReading));
                mergeFieldNames.Add("NoOfReading");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_NumberOfReadings));
                mergeFieldNames.Add("Mean");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Mean));
                mergeFieldNames.Add("Median");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Median));
                mergeFieldNames.Add("SD");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_SD));
                mergeFieldNames.Add("Confidential");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));
                mergeFieldNames.Add("ReportDateTime");
                // The report time stamp uses the current culture's default date and time format.
                mergeFieldValues.Add(DateTime.Now.ToString());
                mergeFieldNames.Add("PatientDisplay");
                mergeFieldValues.Add(patientContext.SystemDisplayName);
                mergeFieldNames.Add("DisplayedSettings");
                // DisplayedSettings is the descriptor text built by the last
                // DoUpdateDistributionCharts call on this same state, so the report describes
                // exactly the filters behind its charts.
                mergeFieldValues.Add(viewState.DisplayedSettings);

                // Fills the simple, non-region fields named above in one pass; the repeating
                // "Stats" table region is merged separately with ExecuteWithRegions further down.
                doc.MailMerge.Execute(mergeFieldNames.ToArray(), mergeFieldValues.ToArray());
                // One builder is reused for all image insertions; each MoveToMergeField call
                // repositions its cursor at a placeholder field in the template.
                Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(doc);

                //Take picture of bar graph and place in report:
                builder.MoveToMergeField("CurrentHistogramLocation");
                using (MemoryStream memStrem = new MemoryStream())
                {
                    // The histogram is the chart stored on the state by
                    // DoCreateGlucoseDistributionChart and hosted on screen, so the report shows
                    // what the tab currently displays.
                    System.Windows.Forms.DataVisualization.Charting.Chart histogramChart = viewState.TheChart;
                    // The bitmap matches the chart's pixel size so PrintPaint below can render the
                    // whole chart without cropping.
                    using (DW.Bitmap headImage = new DW.Bitmap(histogramChart.Width, histogramChart.Height))
                    {
                        // Fixing 110 DPI controls the point size computed below; for example an
                        // 800 px wide chart gives 800 / 110 * 72 ≈ 523.6 points.
                        headImage.SetResolution((float)110, (float)110);
                        using (DW.Graphics impGraphics = DW.Graphics.FromImage(headImage))
                        {
                            // Renders the Windows Forms chart into the off-screen bitmap through
                            // its printing support, because the chart is a control and not an
                            // image.
                            histogramChart.Printing.PrintPaint(impGraphics, new DW.Rectangle(0, 0, histogramChart.Width, histogramChart.Height));
                            // The target box is 532.8 by 432 points, an aspect ratio of about
                            // 1.233; the image is scaled to fit inside this box.
                            double docW = 532.8; //In 110 DPI Resolution
                            double docH = 432;
                            double aspectRatio = docW / docH;
                            //Get images Size (At 72 DPI)
                            double imgW = headImage.Width / (double)headImage.HorizontalResolution * 72.0;
                            double imgH = headImage.Height / (double)headImage.VerticalResolution * 72.0;
                            //Get Image's Acpect Ratio
                            double imgAspectRatio = imgW / imgH;
                            double resizeFactor = 1.0;
                            //If Image Aspect Ratio is greater than Doc's Aspect Ratio
                            //Modify Image Width in Respect with Doc's Height
                            if (imgAspectRatio >= aspectRatio)
                            {
                                resizeFactor = docW / imgW;
                            }
                            else
                            {
                                // A taller image is limited by height: 400x500 px at 110 DPI is
                                // 261.8x327.3 points, ratio 0.8, factor 432 / 327.3 ≈ 1.32, result
                                // 345.6x432 points.
                                resizeFactor = docH / imgH;
                            }
                            // Both sides are multiplied by the same factor, so the aspect ratio is
                            // kept and the image touches one edge of the box without overflowing
                            // the other.
                            imgH *= resizeFactor;
                            imgW *= resizeFactor;
                            //REPORTING: Chart is placed within the Document
                            builder.InsertImage(headImage, imgW, imgH);
                        }
                    }
                }

                // The second placeholder receives only the pie for the currently selected time
                // block.
                builder.MoveToMergeField("CurrentPieChartLocation");
                using (MemoryStream memStrem = new MemoryStream())
                {
                    // CurrentTimeOfTheDayIndex selects from the bitmaps filled by
                    // DoSetWedgesOnDistributionPieChartButtons; index 0 is the all-day pie. The
                    // bitmap stays owned by the state list and is not disposed here.
                    DW.Bitmap headImage = viewState.TimesOfTheDayPieBitmaps[viewState.CurrentTimeOfTheDayIndex];
                    // A 90 by 90 point square, aspect ratio 1; for example a 150x150 px bitmap at
                    // 96 DPI is 112.5 points square, factor 0.8, giving 90x90.
                    double docW = 90;
                    double docH = 90; 
                    double aspectRatio = docW / docH;
                    //Get images Size (At 72 DPI)
                    double imgW = headImage.Width / (double)headImage.HorizontalResolution * 72.0;
                    double imgH = headImage.Height / (double)headImage.VerticalResolution * 72.0;
                    //Get Image's Acpect Ratio
                    double imgAspectRatio = imgW / imgH;
                    double resizeFactor = 1.0;
                    //If Image Aspect Ratio is greater than Doc's Aspect Ratio
                    //Modify Image Width in Respect with Doc's Height
                    if (imgAspectRatio >= aspectRatio)
                    {
                        resizeFactor = docW / imgW;
                    }
                    else
                    {
                        resizeFactor = docH / imgH;
                    }
                    imgH *= resizeFactor;
                    imgW *= resizeFactor;
                    //REPORTING: Chart is placed within the Document
                    builder.InsertImage(headImage, imgW, imgH);
                }

                //Handle Data Table Section of report template file
                DataSet currentDataSet = DoCreateDataSetForDistributionStats(viewState);
                // With no data set or no tables, the "Stats" region is left unmerged and its
                // fields are removed by DeleteFields below.
                if (currentDataSet != null && currentDataSet.Tables.Count > 0)
                {
                    // ExecuteWithRegions matches each table to a template region by table name, so
                    // the table is renamed to "Stats" regardless of the element name that ToXml
                    // produced.
                    currentDataSet.Tables[0].TableName = "Stats";
                    // Repeats the "Stats" region once per row, that is once per glucose range.
                    doc.MailMerge.ExecuteWithRegions(currentDataSet);
                }

                //HANDLE PIE CHART AT END

                builder.MoveToMergeField("PieChartLocation");

                // Every time-block pie is inserted in sequence at one field, so the whole set is
                // laid out as running inline images rather than one image per field.
                using (MemoryStream memStrem = new MemoryStream())
                {

                    //All pies are combined into one drawing area to reduce page breaks in Word:
                    int piesOnLine = 0; //Number corresponds to the number of pies per line in the report

                    // Order follows the state list: the all-day pie first, then each time-of-day
                    // pie in the patient's order.
                    foreach (DW.Bitmap pieBitmap in viewState.TimesOfTheDayPieBitmaps)
                    {
                        double docW = 90; 
                        double docH = 90; 
                        double aspectRatio = docW / docH;
                        //Get images Size (At 72 DPI)
                        double imgW = pieBitmap.Width / (double)pieBitmap.HorizontalResolution * 72.0;
                        double imgH = pieBitmap.Height / (double)pieBitmap.VerticalResolution * 72.0;
                        //Get Image's Acpect Ratio
                        double imgAspectRatio = imgW / imgH;
                        double resizeFactor = 1.0;
                        //If Image Aspect Ratio is greater than Doc's Aspect Ratio
                        //Modify Image Width in Respect with Doc's Height
                        if (imgAspectRatio >= aspectRatio)
                        {
                            resizeFactor = docW / imgW;
                        }
                        else
                        {
                            resizeFactor = docH / imgH;
                        }
                        imgH *= resizeFactor;
                        imgW *= resizeFactor;
                        //REPORTING: Chart is placed within the Document
                        builder.InsertImage(pieBitmap, imgW, imgH);
                        // Two spaces keep adjacent inline pies visibly apart on the same line.
                        builder.Write("  ");

                        piesOnLine += 1;
                        // After every fifth pie two paragraphs start a new row; with 7 pies, pies
                        // 1–5 share the first row and pies 6–7 the second.
                        if (piesOnLine == 5)
                        {
                            piesOnLine = 0;
                            builder.InsertParagraph();
                            builder.InsertParagraph();
                        }
                    }
                }

                // Remove any merge fields that are not to be used.
                doc.MailMerge.DeleteFields();

                // Save the document as a Word file
                doc.Save(outputFilepath, Aspose.Words.SaveFormat.Doc);

                return outputFilepath;
            }
            else
            {
                // Reached only when the embedded template stream could not be opened, so no file
                // is written in that case.
                throw new PridaNorException("Assembly resource missing report template/doc content.");
            }
        }

        /// <summary>
        /// Builds a "Stats" XML tree with one element per glucose range, then loads it into a
        /// DataSet for the report's table region. Index 0 reads the all-day summary; index k reads
        /// time-of-day block k-1. An index past the block count leaves the root empty.
        /// </summary>
        DataSet DoCreateDataSetForDistributionStats(GlucoseDistributionTabState viewState)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // The XmlDocument is the owner that every child element created by ToXml must belong
            // to, so it is passed to each ToXml call.
            XObject statsRoot = new XObject("Stats", xmlDoc);

            XObject newX;
            if (viewState.CurrentTimeOfTheDayIndex == 0)
            {
                // The all-day rows come from SummaryStats, one per target range, in the order the
                // ranges were added in DoUpdateDistributionCharts.
                foreach (GlucoseRangeStatsPair rangeStatPair in viewState.TimesOfTheDayGlucoseCalculator.SummaryStats.GlucoseRangeStats)
                {
                    // AppendChild returns the appended node, so the new row element is wrapped and
                    // its attributes are then overwritten with display-ready values.
                    newX = new XObject(statsRoot.Element.AppendChild(rangeStatPair.Stats.ToXml(xmlDoc)) as System.Xml.XmlElement);
                    // All-day rows are labeled with the range's ShortDisplay.
                    newX.SetAttribute("StatName", rangeStatPair.Range.ShortDisplay);
                    SensorStats theStats = rangeStatPair.Stats;
                    if (Program.IsDisplayMMolUnits)
                    {
                        // Fractions become percentages: 0.4567 × 100 rounded to StatsPrecision
                        // digits gives 45.7 when that precision is 1.
                        newX.SetAttribute("PercentageOfTotal", Math.Round(theStats.PercentageOfTotal * 100, Program.StatsPrecision));
                        // In mmol mode the glucose-valued columns (mean, median, deviations, IQR,
                        // SEM) use MMolStatsPrecision, while percentage and coefficient of
                        // variation keep StatsPrecision in both unit modes.
                        newX.SetAttribute("Mean", CommonTools.FormatGlucoseValue(theStats.Mean, true, false, Program.MMolStatsPrecision));
                        newX.SetAttribute("Median", CommonTools.FormatGlucoseValue(theStats.Median, true, false, Program.MMolStatsPrecision));
                        newX.SetAttribute("StandardDeviation", Math.Round(theStats.StandardDeviation, Program.MMolStatsPrecision));
                        newX.SetAttribute("EstimatedStandardDeviation", Math.Round(theStats.EstimatedStandardDeviation, Program.MMolStatsPrecision));
                        newX.SetAttribute("InterQuartileRange", Math.Round(theStats.InterQuartileRange, Program.MMolStatsPrecision));
                        newX.SetAttribute("StandardErrorOfMean", Math.Round(theStats.StandardErrorOfMean, Program.MMolStatsPrecision));
                        newX.SetAttribute("CoefficientOfVariation", Math.Round(theStats.CoefficientOfVariation * 100, Program.StatsPrecision));
                    }
                    else
                    {
                        newX.SetAttribute("PercentageOfTotal", Math.Round(theStats.PercentageOfTotal * 100, Program.StatsPrecision));
                        newX.SetAttribute("Mean", CommonTools.FormatGlucoseValue(theStats.Mean, false, false, Program.StatsPrecision));
                        newX.SetAttribute("Median", CommonTools.FormatGlucoseValue(theStats.Median, false, false, Program.StatsPrecision));
                        newX.SetAttribute("StandardDeviation", Math.Round(theStats.StandardDeviation, Program.StatsPrecision));
                        newX.SetAttribute("EstimatedStandardDeviation", Math.Round(theStats.EstimatedStandardDeviation, Program.StatsPrecision));
                        newX.SetAttribute("InterQuartileRange", Math.Round(theStats.InterQuartileRange, Program.StatsPrecision));
                        newX.SetAttribute("StandardErrorOfMean", Math.Round(theStats.StandardErrorOfMean, Program.StatsPrecision));
                        newX.SetAttribute("CoefficientOfVariation", Math.Round(theStats.CoefficientOfVariation * 100, Program.StatsPrecision));
                    }
                }
            }
            else if (viewState.CurrentTimeOfTheDayIndex <= viewState.TimesOfTheDayGlucoseCalculator.TimesOfTheDayWithGlucoseRangesStats.Count)
            {
                foreach (GlucoseRangeStatsPair rangeStatPair in viewState.TimesOfTheDayGlucoseCalculator.TimesOfTheDayWithGlucoseRangesStats[viewState.CurrentTimeOfTheDayIndex - 1].GlucoseRangeStats)
                {
                    newX = new XObject(statsRoot.Element.AppendChild(rangeStatPair.Stats.ToXml(xmlDoc)) as System.Xml.XmlElement);
                    // Time-of-day rows are labeled with Range.ToString(), unlike the all-day rows
                    // which use ShortDisplay.
                    newX.SetAttribute("StatName", rangeStatPair.Range.ToString());
                    SensorStats theStats = rangeStatPair.Stats;
                    if (Program.IsDisplayMMolUnits)
                    {
                        newX.SetAttribute("PercentageOfTotal", Math.Round(theStats.PercentageOfTotal * 100, Program.StatsPrecision));
                        newX.SetAttribute("Mean", CommonTools.FormatGlucoseValue(theStats.Mean, true, false, Program.MMolStatsPrecision));
                        newX.SetAttribute("Median", CommonTools.FormatGlucoseValue(theStats.Median, true, false, Program.MMolStatsPrecision));
                        newX.SetAttribute("StandardDeviation", Math.Round(theStats.StandardDeviation, Program.MMolStatsPrecision));
                        newX.SetAttribute("EstimatedStandardDeviation", Math.Round(theStats.EstimatedStandardDeviation, Program.MMolStatsPrecision));
                        newX.SetAttribute("InterQuartileRange", Math.Round(theStats.InterQuartileRange, Program.MMolStatsPrecision));
                        newX.SetAttribute("StandardErrorOfMean", Math.Round(theStats.StandardErrorOfMean, Program.MMolStatsPrecision));
                        newX.SetAttribute("CoefficientOfVariation", Math.Round(theStats.CoefficientOfVariation * 100, Program.StatsPrecision));
                    }
                    else
                    {
                        newX.SetAttribute("PercentageOfTotal", Math.Round(theStats.PercentageOfTotal * 100, Program.StatsPrecision));
                        newX.SetAttribute("Mean", CommonTools.FormatGlucoseValue(theStats.Mean, false, false, Program.StatsPrecision));
                        newX.SetAttribute("Median", CommonTools.FormatGlucoseValue(theStats.Median, false, false, Program.StatsPrecision));
                        newX.SetAttribute("StandardDeviation", Math.Round(theStats.StandardDeviation, Program.StatsPrecision));
                        newX.SetAttribute("EstimatedStandardDeviation", Math.Round(theStats.EstimatedStandardDeviation, Program.StatsPrecision));
                        newX.SetAttribute("InterQuartileRange", Math.Round(theStats.InterQuartileRange, Program.StatsPrecision));
                        newX.SetAttribute("StandardErrorOfMean", Math.Round(theStats.StandardErrorOfMean, Program.StatsPrecision));
                        newX.SetAttribute("CoefficientOfVariation", Math.Round(theStats.CoefficientOfVariation * 100, Program.StatsPrecision));
                    }
                }
            }

            DataSet theDataSet = null;
            // ReadXml infers the table structure from the root's children and their attributes,
            // giving one row per range element.
            if (statsRoot != null && statsRoot.IsNotNull())
            {
                theDataSet = new DataSet("Stats");
                theDataSet.ReadXml(new System.Xml.XmlNodeReader(statsRoot.Element));
            }

            // The result may be null, which the report caller checks before merging.
            return theDataSet;

        }

        //Creates the chart titled Glucose Distribution.
        private void DoCreateGlucoseDistributionChart()
        {
            Chart pieChart = ChartBuilder.CreatePieChart(true, true);
            // All pie bitmaps are drawn from this one chart at this fixed 150x150 pixel size.
            pieChart.Size = new System.Drawing.Size(150, 150);
            m_glucoseDistributionState.PieChart = pieChart;

            Chart histogramChart = ChartBuilder.CreateHistogramChart();
            m_glucoseDistributionState.TheChart = histogramChart;
            // Placing the chart in the host and updating layout makes the histogram visible on the
            // tab.
            m_ctrlHistogramControlHost.Child = histogramChart;
            m_ctrlHistogramControlHost.UpdateLayout();
        }

        /// <summary>
        /// Resets the state's pie bitmap list to pieChartCount null slots. Only for screen updates,
        /// it also rebuilds one button per slot. A state not marked for screen update gets its
        /// slots without any change to the visible button panel.
        /// </summary>
        private void DoCreateDistributionPieChartButtons(GlucoseDistributionTabState viewState, int pieChartCount)
        {
            if (viewState.IsForScreenUpdate)
            {
                m_ctrlTimeOfDayPieButtons.Children.Clear();
            }

            // Clearing and refilling with nulls guarantees that indexes 0 to pieChartCount-1 exist
            // before DoSetWedgesOnDistributionPieChartButtons assigns into them by index.
            viewState.ResetTimesOfTheDayPieBitmaps();
            for (int i = 0; i < pieChartCount; i++)
            {
                viewState.TimesOfTheDayPieBitmaps.Add(null);
                if (viewState.IsForScreenUpdate)
                {
                    Image picture = new Image();
                    picture.Margin = new Thickness(2);
                    picture.Stretch = Stretch.Uniform;
                    picture.SnapsToDevicePixels = true;

                    Button selectThisPie = new Button();
                    selectThisPie.MinHeight = 100;
                    // The selected block's button is drawn dark and all others light gray, so the
                    // highlight follows CurrentTimeOfTheDayIndex.
                    if (viewState.CurrentTimeOfTheDayIndex == i)
                    {
                        selectThisPie.Background = Brushes.DarkSlateBlue;
                    }
                    else
                    {
                        selectThisPie.Background = Brushes.LightGray;
                    }

                    //Add this size changed only on first one.
                    //  There's a binding that automatically updates all buttons with the first ones size info.
                    //  This delay is needed to allow for bindings to get the buttons resized before drawing the pies
                    //      on the buttons.
                    if (i == 0)
                    {
                        selectThisPie.SizeChanged += new SizeChangedEventHandler(DistributionTimeOfDayImage_SizeChanged);
                    }

                    selectThisPie.Click += new RoutedEventHandler(DistributionTimeOfDayButton_Click);
                    selectThisPie.Margin = new Thickness(0);
                    // Suffixing the index makes each button name distinct within the panel.
                    selectThisPie.Name = "m_ctrlPieChoice" + i.ToString();
                    // Tag carries the pie index i for the button's click handler; buttons are
                    // added in index order, so child position and Tag agree.
                    selectThisPie.Tag = i;
                    selectThisPie.TabIndex = i;
                    selectThisPie.IsTabStop = true;
                    selectThisPie.Content = picture;
                    m_ctrlTimeOfDayPieButtons.Children.Add(selectThisPie);
                }
            }
        }

        /// <summary>
        ///  Used when blinded or no data. Changed also if needed to support drawing different types of pie charts.
        /// </summary>
        private void DoSetWedgesOnDistributionPieChartButtons(GlucoseDistributionTabState viewState, int buttonIndex, string title, List<SensorStats> pieStats)
        {
            // The single shared pie chart is redrawn with these wedges and then snapshotted, so
            // calls must be sequential: the next call overwrites the chart before it is
            // snapshotted again.
            ChartBuilder.SetWedgesOnPieChart(viewState.PieChart, title, pieStats);

            // The previous bitmap in this slot is removed from the list first and then disposed,
            // so the list never holds a disposed bitmap.
            if (viewState.TimesOfTheDayPieBitmaps[buttonIndex] != null)
            {
                DW.Bitmap oldPie = viewState.TimesOfTheDayPieBitmaps[buttonIndex];
                viewState.TimesOfTheDayPieBitmaps[buttonIndex] = null;
                oldPie.Dispose();
            }

            // The stored bitmap is what both the button image and the printed report use for this
            // time block.
            viewState.TimesOfTheDayPieBitmaps[buttonIndex] = ClientTools.ConvertChartToBitmap(viewState.PieChart);

            if (viewState.IsForScreenUpdate)
            {
                // Relies on the buttons having been created in the same index order by
                // DoCreateDistributionPieChartButtons during this screen update.
                Image buttonImage = (m_ctrlTimeOfDayPieButtons.Children[buttonIndex] as Button).Content as Image;
                buttonImage.Source = ClientTools.ConvertBitmapToBitmapSource(viewState.TimesOfTheDayPieBitmaps[buttonIndex]);
            }
        }

        /// <summary>
        /// Re-runs the update with the date range already saved on the tab state.
        /// </summary>
        private void DoUpdateDistributionCharts()
        {
            DoUpdateDistributionCharts(m_glucoseDistributionState.DateTimeStartCriteria, m_glucoseDistributionState.DateTimeEndCriteria);
        }

        /// <summary>
        /// Updates the tab's own state for the global patient, then shows the resulting descriptor
        /// in the text block under the chart.
        /// </summary>
        private void DoUpdateDistributionCharts(DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            DoUpdateDistributionCharts(m_glucoseDistributionState, Program.GlobalPatientContext, dateTimeStartCriteria, dateTimeEndCriteria);
            m_ctrlDistributionDisplayedSettings.Text = m_glucoseDistributionState.DisplayedSettings;
        }

        /// <summary>
        /// Rebuilds the calculator, pie slots, pie bitmaps and descriptor for the given patient and
        /// dates, then refreshes the histogram. The wait cursor covers the calculation and is
        /// restored in finally even on failure.
        /// </summary>
        private void DoUpdateDistributionCharts(GlucoseDistributionTabState viewState, PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The descriptor starts empty and is assembled piece by piece; sections are
                // separated by " ## ".
                string historgamDescriptor = string.Empty;
                viewState.DisplayedSettings = historgamDescriptor;

                // One cache slot per pie: index 0 for the all-day total plus one per time-of-day
                // block, so 3 blocks give 4 null slots.
                viewState.HistogramStatsCache.Clear();
                List<TimeOfDayRange> timeOfDayList = new List<TimeOfDayRange>();
                // Without a patient the list stays empty, which still leaves exactly one all-day
                // pie.
                if (patientContext != null)
                {
                    timeOfDayList = patientContext.PatientTimesOfTheDay;
                }

                for (int i = 0; i < timeOfDayList.Count + 1; i++)
                {
                    viewState.HistogramStatsCache.Add(null);
                }

                // Pie slots and buttons must exist before any wedges are set, because
                // DoSetWedgesOnDistributionPieChartButtons writes into them by index.
                DoCreateDistributionPieChartButtons(viewState, timeOfDayList.Count + 1);

                // A new calculator each run discards all earlier results, so nothing from a
                // previous patient or filter carries over.
                viewState.TimesOfTheDayGlucoseCalculator = new TimesOfTheDayWithGlucoseRangesCalculator();
                if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
                {
                    // Blinded data gets empty pies and a blinded title instead of statistics, so
                    // no readings are fed to the calculator.
                    if (Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                    {
                        historgamDescriptor += string.Format("{0} {1}",
                            Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_GlucosePercentageStatistics),
                            Program.ResourceLookup(ResourceKeyTypes.Common_BlindedChartTitleSuffix));
                        DoEmptyDistributionPieChartButtons(viewState, patientContext);
                    }
                    else
                    {
                        viewState.TimesOfTheDayGlucoseCalculator.CalculateSummaryStatsForAnyMatch = true;
                        viewState.TimesOfTheDayGlucoseCalculator.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                        viewState.TimesOfTheDayGlucoseCalculator.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;
                        //Create description of the histogram settings directly below the chart.  This text is used for the screen and printed report:

                        if (dateTimeStartCriteria != CommonValues.EmptyDateTime && dateTimeEndCriteria != CommonValues.EmptyDateTime)
                        {
                            historgamDescriptor += string.Format(
                                Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_GlucosePercentageStatistics) +
                                Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_GlucosePercentageStatisticsFormatString2),
                                    dateTimeStartCriteria.ToString("D"), dateTimeEndCriteria.ToString("D")); //D displays just the date for a DateTime value.
                        }
                        else
                        {
                            historgamDescriptor += string.Format("{0}{1}",
                                Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_GlucosePercentageStatistics),
                                Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_ForAllDates));
                        }

                        // The weekday filter is taken from the window's current weekday selection,
                        // m_currentDaysOfTheWeek.
                        viewState.TimesOfTheDayGlucoseCalculator.SensorCriteria.DaysOfTheWeek = GlobalizationUtils.GetSystemDayOfWeek(m_currentDaysOfTheWeek);
                        if (m_currentDaysOfTheWeek.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(historgamDescriptor))
                            {
                                historgamDescriptor += " ## ";
                            }
                            historgamDescriptor += string.Format("{0} ", Program.ResourceLookup(ResourceKeyTypes.Common_WithDaysOfTheWeek));
                            List<string> dayOfTheWeekNames = new List<string>();
                            foreach (DaysOfWeek dayOfTheWeek in m_currentDaysOfTheWeek)
                            {
                                // Weekday names are the current culture's abbreviations, joined
                                // below with commas, for example "Mon, Tue".
                                dayOfTheWeekNames.Add(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((DayOfWeek)dayOfTheWeek));
                            }
                            historgamDescriptor += string.Join(", ", dayOfTheWeekNames.ToArray());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(historgamDescriptor))
                            {
                                historgamDescriptor += " ## ";
                            }
                            historgamDescriptor += Program.ResourceLookup(ResourceKeyTypes.Common_WithAllDaysOfTheWeek);
                        }

                        // Every target entry gets a summary pair, with null replaced by a new
                        // GlucoseRange, but only non-null ranges become filter criteria; the pair
                        // count therefore always equals the TargetLowHighRanges count.
                        foreach (GlucoseRange targetGlucoseRange in viewState.TargetLowHighRanges)
                        {
                            if (targetGlucoseRange != null)
                            {
                                viewState.TimesOfTheDayGlucoseCalculator.SensorCriteria.GlucoseRanges.Add(targetGlucoseRange);
                            }
                            //Still add range stats pairs even if somehow no glucose ranges exist, just so the UI has at least one to show.
                            viewState.TimesOfTheDayGlucoseCalculator.SummaryStats.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(targetGlucoseRange ?? new GlucoseRange()));
                        }

                        // The descriptor names only the first target range's short display.
                        historgamDescriptor += string.Format(" {0} {1}",
                            Program.ResourceLookup(ResourceKeyTypes.DailyStatisticsChart_WithGlucose),
                            viewState.TargetLowHighRanges[0].ShortDisplay);

                        // Each block gets one pair per target range in the same order as the
                        // summary, and blocks are appended in patient order, so list position k-1
                        // matches pie index k.
                        foreach (TimeOfDayRange timeOfDayRange in patientContext.PatientTimesOfTheDay)
                        {
                            TimesOfTheDayWithGlucoseRangeStats todWithRangeStats = new TimesOfTheDayWithGlucoseRangeStats(timeOfDayRange);
                            foreach (GlucoseRange targetGlucoseRange in viewState.TargetLowHighRanges)
                            {
                                todWithRangeStats.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(targetGlucoseRange ?? new GlucoseRange()));
                            }
                            viewState.TimesOfTheDayGlucoseCalculator.TimesOfTheDayWithGlucoseRangesStats.Add(todWithRangeStats);
                        }

                        // All sorted readings are fed by display time and value before Calculate,
                        // which fills the pairs prepared above.
                        foreach (GlucoseData currentGlucoseData in patientContext.GlucoseDataListSorted)
                        {
                            viewState.TimesOfTheDayGlucoseCalculator.Add(currentGlucoseData.DisplayTime, currentGlucoseData.Value);
                        }
                        viewState.TimesOfTheDayGlucoseCalculator.Calculate();

                        historgamDescriptor += " ## ";
                        // The reading total is the summary count after calculation, so it reflects
                        // the applied filters.
                        historgamDescriptor += Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_TotalNumberOfReadingsFormatString1,
                            viewState.TimesOfTheDayGlucoseCalculator.SummaryStats.Count);

                        // Pie index 0 is the all-day total and index k is time-of-day block k-1;
                        // with 3 blocks the loop draws pies 0 to 3.
                        for (int timeBlockIndex = 0; timeBlockIndex < patientContext.PatientTimesOfTheDay.Count + 1; timeBlockIndex++) //Add 1 for total day button
                        {
                            string title = string.Empty;
                            List<SensorStats> pieStats = new List<SensorStats>();
                            if (timeBlockIndex == 0) //this button digs into a GRStats lists and not a TODwGR lists
                            {
                                title = Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_AllDayTotals);

                                foreach (GlucoseRangeStatsPair pair in viewState.TimesOfTheDayGlucoseCalculator.SummaryStats.GlucoseRangeStats)
                                {
                                    pieStats.Add(pair.Stats);
                                }
                            }
                            else
                            {
                                title = viewState.TimesOfTheDayGlucoseCalculator.TimesOfTheDayWithGlucoseRangesStats[timeBlockIndex - 1].Range.Name;

                                foreach (GlucoseRangeStatsPair pair in viewState.TimesOfTheDayGlucoseCalculator.TimesOfTheDayWithGlucoseRangesStats[timeBlockIndex - 1].GlucoseRangeStats)
                                {
                                    pieStats.Add(pair.Stats);
                                }
                            }

                            // Each call redraws the shared pie chart and snapshots it into slot
                            // timeBlockIndex.
                            DoSetWedgesOnDistributionPieChartButtons(viewState, timeBlockIndex, title, pieStats);
                        }
                    }
                }
                else
                {
                    // Distinguishes the "no patient selected" text from the "no receiver data"
                    // text for a patient whose sorted glucose list is empty.
                    if (patientContext == null)
                    {
                        historgamDescriptor += string.Format("{0}{1}",
                            Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_GlucosePercentageStatistics),
                            Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_NoPatientSelected));
                    }
                    else
                    {
                        historgamDescriptor += string.Format("{0}{1}",
                            Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_GlucosePercentageStatistics),
                            Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_NoReceiverData));
                    }
                    DoEmptyDistributionPieChartButtons(viewState, patientContext);
                }

                // The finished descriptor is stored for the text block and the Word report.
                viewState.DisplayedSettings = historgamDescriptor;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            // The histogram is refreshed after the cursor is restored, using the same patient and
            // date criteria.
            DoUpdateHistogramChart(viewState, patientContext, dateTimeStartCriteria, dateTimeEndCriteria);
        }

        /// <summary>
        /// Draws titled pies with no wedges, using the all-day title for index 0 and each block's
        /// name for the rest, so the button row keeps its layout when there is no data or data is
        /// blinded.
        /// </summary>
        private void DoEmptyDistributionPieChartButtons(GlucoseDistributionTabState viewState, PatientContext patientContext)
        {
            List<TimeOfDayRange> timeOfDayList = new List<TimeOfDayRange>();
            if (patientContext != null)
            {
                timeOfDayList = patientContext.PatientTimesOfTheDay;
            }

            // Covers the same count+1 slots that DoCreateDistributionPieChartButtons created, each
            // receiving an empty stats list.
            for (int timeBlockIndex = 0; timeBlockIndex < timeOfDayList.Count + 1; timeBlockIndex++) //Add 1 for total day button
            {
                string title = string.Empty;
                List<SensorStats> pieStats = new List<SensorStats>();
                if (timeBlockIndex == 0) //this button digs into a GRStats lists and not a TODwGR lists
                {
                    title = Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_AllDayTotals);
                }
                else if (timeBlockIndex <= timeOfDayList.Count)
                {
                    title = timeOfDayList[timeBlockIndex - 1].Name;
                }

                DoSetWedgesOnDistributionPieChartButtons(viewState, timeBlockIndex, title, pieStats);
            }
        }

        /// <summary>
        /// Resets the histogram to an empty state; the title gains the blinded suffix only when a
        /// patient is present and currently blinded.
        /// </summary>
        private void DoEmptyDistributionHistogramChart(GlucoseDistributionTabState viewState, PatientContext patientContext)
        {
            if (patientContext != null && Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
            {
                viewState.TheChart.Titles["Default"].Text = string.Format("{0} {1}",
                    Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseDistribution), Program.ResourceLookup(ResourceKeyTypes.Common_BlindedChartTitleSuffix));
            }
            else
            {
                viewState.TheChart.Titles["Default"].Text = Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseDistribution);
            }
            viewState.TheChart.Series["Glucose"].Points.Clear();
            // NaN returns the secondary Y axis maximum to automatic scaling in the charting
            // library.
            viewState.TheChart.ChartAreas["Default"].AxisY2.Maximum = Double.NaN;
            viewState.TheChart.ChartAreas["Default"].AxisX2.StripLines.Clear();
            // Recalculates axis scales so the cleared series and strip lines are reflected at
            // once.
            viewState.TheChart.ChartAreas["Default"].RecalculateAxesScale();
        }

        /// <summary>
        /// Refreshes the histogram with the tab's saved state, the global patient and the saved
        /// date range.
        /// </summary>
        private void DoUpdateHistogramChart()
        {
            DoUpdateHistogramChart(m_glucoseDistributionState, Program.GlobalPatientContext, m_glucoseDistributionState.DateTimeStartCriteria, m_glucoseDistributionState.DateTimeEndCriteria);
        }

        /// <summary>
        /// Uses the tab's state and the global patient with the given date range.
        /// </summary>
        private void DoUpdateHistogramChart(DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            DoUpdateHistogramChart(m_glucoseDistributionState, Program.GlobalPatientContext, dateTimeStartCriteria, dateTimeEndCriteria);
        }

        /// <summary>
        /// Uses the tab's state with the given patient and dates.
        /// </summary>
        private void DoUpdateHistogramChart(PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            DoUpdateHistogramChart(m_glucoseDistributionState, patientContext, dateTimeStartCriteria, dateTimeEndCriteria);
        }

        #endregion //Glucose Distribution Tab Methods
    }
}
