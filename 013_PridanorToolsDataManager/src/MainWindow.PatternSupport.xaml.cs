namespace Pridanor.Tools.DataManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.DataVisualization.Charting;
    using System.Windows.Input;
    using Pridanor.Client.Common;
    using Pridanor.Common;
    using Pridanor.Common.Data;
    using Aspose.Words;
    using System.Linq;
    using System.Drawing;

    /// <summary>
    /// The main window of the application.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Change the state of the Pattern Tab buttons in response to events that make them available.
        /// </summary>
        private void DoUpdatePatternTab()
        {
            // Both report buttons need a selected patient.
            bool enableState = false;
            if (Program.GlobalPatientContext != null)
                enableState = true;

            m_ctrlPatternPrintReport.IsEnabled = enableState;
            m_ctrlPatternViewReport.IsEnabled = enableState;
        }

        /// <summary>
        /// The ui thread event handler that fires after the drag stops and changes the chart.
        /// </summary>
        /// <param name="sender">The sender param.</param>
        /// <param name="e">The e param.</param>
        private void m_idleDragUpdatePattern_Tick(object sender, EventArgs e)
        {
            try
            {
                // No need to do work if we haven't changed positions...
                if (m_isLoaded && m_idleDragUpdatePattern != null && m_idleDragUpdatePattern.IsEnabled && m_patternState.CurrentDragIndex >= 0)
                {
                    int posIndex = m_patternState.CurrentDragIndex;

                    // Only recomputes when the drag position changed since the last tick, so an
                    // idle timer does no chart work.
                    if (posIndex >= 0 && posIndex != m_patternState.PreviousDragIndex)
                    {
                        m_patternState.PreviousDragIndex = posIndex;

                        // The view ends at the end of the day posIndex refers to, counted back
                        // from the last date; e.g. LastDateIndex 30 and posIndex 27 end three days
                        // before the database end.
                        DateTime endCriteria = m_patternState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_patternState.LastDateIndex - posIndex);
                        // Adding one tick makes the range exactly CurrentViewSize days without
                        // overlapping the previous day's end.
                        DateTime startCriteria = endCriteria - TimeSpan.FromDays(m_patternState.CurrentViewSize) + TimeSpan.FromTicks(1);

                        DoUpdatePatternChart(m_patternState, Program.GlobalPatientContext, startCriteria, endCriteria);
                        DoUpdatePatternDisplayedSettings(m_patternState);
                        DoUpdatePatternDisplayedStats(m_patternState, Program.GlobalPatientContext);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", (object)ex.Message);
            }
        }

        /// <summary>
        /// Handle the print report event submitted by the user
        /// </summary>
        /// <param name="sender">The sender param.</param>
        /// <param name="e">The e param.</param>
        private void m_ctrlPatternPrintReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandlePatternPrintReport(true);
        }

        /// <summary>
        /// Handle the view report event submitted by the user
        /// </summary>
        /// <param name="sender">The sender param.</param>
        /// <param name="e">The e param.</param>
        private void m_ctrlPatternViewReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandlePatternPrintReport(false);
        }

        /// <summary>
        /// Generate the pattern report and open or print it.
        /// </summary>
        private void DoHandlePatternPrintReport(bool isDirectToPrinter)
        {
            try
            {
                // Cleared in finally so the wait cursor never stays on after a failure.
                Mouse.OverrideCursor = Cursors.Wait;

                string fullReportFilePath = DoGeneratePatternReport(m_patternState, Program.GlobalPatientContext);

                // Nothing is opened when no file was produced.
                if (!string.IsNullOrEmpty(fullReportFilePath) && File.Exists(fullReportFilePath))
                {
                    DoStartProcessOnFile(fullReportFilePath, (isDirectToPrinter ? "Print" : "Open"));
                }
            }
            catch (PridaNorException pridaNorEx)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, pridaNorEx.ToString()));
                MessageWindow.Show(this, pridaNorEx.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", (object)ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Generate a report given the current provided information...
        /// </summary>
        /// <param name="viewState">The state information to use for the report...</param>
        /// <param name="patientContext">The required patient context...</param>
        /// <returns>The path to the report on disk.</returns>
        private string DoGeneratePatternReport(PatternTabState viewState, PatientContext patientContext)
        {
            // A separate pattern state for the report, so the displayed state stays untouched...
            PatternTabState printState = new PatternTabState();

            // Create the chart...
            printState.TheChart = ChartBuilder.CreatePatternChart();

            // Copy over the view state...
            printState.CurrentDateIndex = viewState.CurrentDateIndex;
            // The settings and ranges are copied by assignment, so reference-typed values stay
            // shared with the displayed state.
            printState.CurrentDragIndex = viewState.CurrentDragIndex;
            printState.CurrentViewSize = viewState.CurrentViewSize;
            printState.DateTimeEndCriteria = viewState.DateTimeEndCriteria;
            printState.DateTimeStartCriteria = viewState.DateTimeStartCriteria;
            printState.DisplayedSettings = viewState.DisplayedSettings;
            printState.StartOfDatabase = viewState.StartOfDatabase;
            printState.EndOfDatabase = viewState.EndOfDatabase;
            printState.LastDateIndex = viewState.LastDateIndex;
            printState.CurrentPatternMapHigh = viewState.CurrentPatternMapHigh;
            printState.CurrentPatternMapLow = viewState.CurrentPatternMapLow;
            printState.DateTimeEndView = viewState.DateTimeEndView;
            printState.DateTimeStartView = viewState.DateTimeStartView;
            printState.PatternScaledMaxHigh = viewState.PatternScaledMaxHigh;
            printState.PatternScaledMaxLow = viewState.PatternScaledMaxLow;
            printState.PatternScaleHigh = viewState.PatternScaleHigh;
            printState.PatternScaleLow = viewState.PatternScaleLow;
            printState.Sensitivity = viewState.Sensitivity;
            printState.NightimeHighSensitivity = viewState.NightimeHighSensitivity;
            printState.TargetLowHighRanges = viewState.TargetLowHighRanges;

            // A fresh chart is used so that drawing for print never changes the chart shown on
            // screen.
            printState.TheChart.BorderlineWidth = 2;

            // Configure the chart to do the right thing in pure print context...
            DoAdjustPatternChartAreas(printState.TheChart, false);
            ChartBuilder.ApplyDisplayChangesToPatternChart(printState.TheChart);

            // Force updating the pattern chart for print...
            DoUpdatePatternChart(printState, patientContext, printState.DateTimeStartCriteria, printState.DateTimeEndCriteria);

            // Use some common code to create these displayed stats...
            Dictionary<string, string> patternMergeFields = DoGeneratePatternDisplayedStats(printState, patientContext);

            // Remove the title from the pattern chart...
            printState.TheChart.Titles[0].Text = string.Empty;

            // Decide where to store stuff...
            string reportFileName = string.Format("{0}_temp.doc", CommonTools.ConvertToString(Guid.NewGuid()));
            // A new GUID name per report keeps a report open in Word from blocking the next one.
            string tempReportFilePath = Path.Combine(Program.TemporaryFolderPath, reportFileName);

            // Pull the document out of the resource section...
            Stream documentStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplatePatternInsights.doc");
            if (documentStream != null)
            {
                // Create the actual Aspose implementation...
                Document reportDocument = null;
                License asposeLicense = new License();
                // Set before the template is loaded so the document is not produced in evaluation
                // mode.
                asposeLicense.SetLicense("Aspose.Words.lic");
                using (documentStream)
                {
                    reportDocument = new Document(documentStream);
                }

                // these two are added at once per report...
                List<string> columnNames = new List<string>();
                List<string> columnValues = new List<string>();

                columnNames.Add("Confidential");
                columnValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));

                columnNames.Add("ReportDateTime");
                columnValues.Add(DateTime.Now.ToString());

                columnNames.Add("PatientDisplay");
                columnValues.Add(patientContext.SystemDisplayName);

                columnNames.Add("PatternReportTitle");
                columnValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_PatternReportTitle));

                DoAddPatternReportMergeFields(columnNames, columnValues);

                foreach (KeyValuePair<string, string> mergeMap in patternMergeFields)
                {
                    columnNames.Add(mergeMap.Key);
                    columnValues.Add(mergeMap.Value);
                }

                // Merging runs before the images are placed, leaving the PatternChartLocation and
                // PieChartLocation fields for the builder to find.
                reportDocument.MailMerge.Execute(columnNames.ToArray(), columnValues.ToArray());

                // Insert the images - there are three steps:
                //  1: Turn the charts into images (bitmaps)
                //  2: Find the place in the document to insert them
                //  3: Add the images there...
                DocumentBuilder builder = new Aspose.Words.DocumentBuilder(reportDocument);
                builder.MoveToMergeField("PatternChartLocation");
                using (MemoryStream stream = new MemoryStream())
                {
                    Chart chartToPrint = printState.TheChart;
                    using (Bitmap chartImage = new Bitmap(chartToPrint.Width, chartToPrint.Height))
                    {
                        // The resolution sets the physical size used below; e.g. 770 pixels at 110
                        // dpi is 7 inches, or 504 points.
                        chartImage.SetResolution(110, 110);
                        using (Graphics g = Graphics.FromImage(chartImage))
                        {
                            chartToPrint.Printing.PrintPaint(g, new Rectangle(0, 0, chartToPrint.Width, chartToPrint.Height));

                            double scale = 1.0;
                            // Target box in points, 7.48 by 4.53 inches at 72 points per inch,
                            // about 538.6 by 326.2.
                            double desiredWidth = (7.48 * 72.0) * scale;
                            double desiredHeight = (4.53 * 72.0) * scale;

                            double expectedRatio = desiredWidth / desiredHeight;

                            double actualWidth = (double)chartImage.Width / (double)chartImage.HorizontalResolution * 72.0;
                            double actualHeight = (double)chartImage.Height / (double)chartImage.VerticalResolution * 72.0;

                            double actualRatio = actualWidth / actualHeight;

                            double scaleFactor = 1.0;
                            // The image is scaled uniformly to fit the box, keeping its aspect
                            // ratio; e.g. a 504 by 252 point chart is wider than 1.65 and becomes
                            // about 538.6 by 269.3.
                            if (actualRatio >= expectedRatio)
                            {
                                // wider than expected, so fit to the desired width...
                                scaleFactor = desiredWidth / actualWidth;
                            }
                            else
                            {
                                // taller than expected, so fit to the desired height...
                                scaleFactor = desiredHeight / actualHeight;
                            }

                            actualHeight = scaleFactor * actualHeight;
                            actualWidth = scaleFactor * actualWidth;
                            builder.InsertImage(chartImage, actualWidth, actualHeight);
                        }
                    }
                }

                // Insert the pie chart too...
                if (printState.SummaryStats.DrawingImage != null)
                {
                    builder.MoveToMergeField("PieChartLocation");
                    builder.InsertImage(printState.SummaryStats.DrawingImage);
                }

                // Each empty pattern group has its suggestions cleared; the last argument picks
                // which section.
                if (printState.NighttimeLowPatternMatches.Count == 0)
                {
                    DoEmptySuggestions(reportDocument, builder, 0, 1);
                }

                if (printState.DaytimeLowPatternMatches.Count == 0)
                {
                    DoEmptySuggestions(reportDocument, builder, 0, 2);
                }

                if (printState.NighttimeHighPatternMatches.Count == 0)
                {
                    DoEmptySuggestions(reportDocument, builder, 0, 3);
                }

                if (printState.DaytimeHighPatternMatches.Count == 0)
                {
                    DoEmptySuggestions(reportDocument, builder, 0, 4);
                }

                // Removes any merge fields left, including the image anchors, before saving.
                reportDocument.MailMerge.DeleteFields();
                reportDocument.Save(tempReportFilePath, Aspose.Words.SaveFormat.Doc);

                return tempReportFilePath;
            }

            // Reached only when the embedded template is not in the assembly.
            throw new PridaNorException("Assembly resource missing report template/doc content.");
        }
    }
}
