/*
 * Drives the glucose trend tab: it enables the report buttons, redraws the trend charts while the
 * user drags, and builds Word reports from an embedded template. Each print or view click goes
 * through one of two handlers. For the strip report, the handler first copies the trend state into
 * a fresh strip state. The report builder merges header fields, inserts the chart as an image at a
 * merge-field placeholder and merges the event rows. It then saves the document to the temporary
 * folder, and the handler opens or prints that file.
 */
namespace Pridanor.Tools.DataManager
{
    using Aspose.Words;
    using Pridanor.Common;
    using Pridanor.Common.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows.Forms.DataVisualization.Charting;
    
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Replaces m_glucoseTrendStripState on every call. Dates, indexes, criteria and ranges
        /// come from the current trend state, but TheChart is a new chart from ChartBuilder, so the
        /// strip report never renders the on-screen trend chart.
        /// </summary>
        private void DoPrepareStripStateFromCurrentTrendState()
        {
            m_glucoseTrendStripState = new GlucoseTrendTabState
            {
                CurrentViewSize = m_glucoseTrendState.CurrentViewSize,
                IsChartUsingDisplayTime = m_glucoseTrendState.IsChartUsingDisplayTime,
                StartOfDatabase = m_glucoseTrendState.StartOfDatabase,
                EndOfDatabase = m_glucoseTrendState.EndOfDatabase,
                LastDateIndex = m_glucoseTrendState.LastDateIndex,
                CurrentDateIndex = m_glucoseTrendState.CurrentDateIndex,
                DateTimeEndCriteria = m_glucoseTrendState.DateTimeEndCriteria,
                DateTimeStartCriteria = m_glucoseTrendState.DateTimeStartCriteria,
                TargetLowHighRanges = m_glucoseTrendState.TargetLowHighRanges,
                TheChart = ChartBuilder.CreateGlucoseTrendStripChart()
            };
        }

        /// <summary>
        /// All four report buttons share one flag: they are enabled only while
        /// Program.GlobalPatientContext is non-null.
        /// </summary>
        private void DoUpdateGlucoseTrendTab()
        {
            bool isEnabled = false;
            if (Program.GlobalPatientContext != null)
            {
                isEnabled = true;
            }

            m_ctrlGlucoseTrendPrintReport.IsEnabled = isEnabled;
            m_ctrlGlucoseTrendViewReport.IsEnabled = isEnabled;
            m_ctrlGlucoseTrendStripPrintReport.IsEnabled = isEnabled;
            m_ctrlGlucoseTrendStripViewReport.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Acts only once the window is loaded, the timer exists and is enabled, and a drag index
        /// is set (zero or more).
        /// </summary>
        private void m_idleDragUpdateGlucoseTrend_Tick(object sender, EventArgs e)
        {
            try
            {
                if (m_isLoaded && m_idleDragUpdateGlucoseTrend != null && m_idleDragUpdateGlucoseTrend.IsEnabled && m_glucoseTrendState.CurrentDragIndex >= 0)
                {
                    int dateIndex = m_glucoseTrendState.CurrentDragIndex;
                    // Comparing against PreviousDragIndex skips redraws while the drag stays on
                    // the same day, because ticks keep firing during an idle drag.
                    if (dateIndex >= 0 && dateIndex != m_glucoseTrendState.PreviousDragIndex)
                    {
                        m_glucoseTrendState.PreviousDragIndex = dateIndex;

                        // The view ends at the database end date plus TimeOfDayRange.Midnight,
                        // moved back one day per index step. For example, LastDateIndex 30 and
                        // dateIndex 27 move it back 3 days.
                        DateTime viewEndDateTime = m_glucoseTrendState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_glucoseTrendState.LastDateIndex - dateIndex);

                        // Adding one tick keeps the window exactly CurrentViewSize days long
                        // without taking in the instant that ends the previous window. With a view
                        // size of 7, the start is 7 days before the end, plus one tick.
                        DateTime viewStartDateTime = viewEndDateTime - TimeSpan.FromDays(m_glucoseTrendState.CurrentViewSize) + TimeSpan.FromTicks(1);

                        // The trend chart and the event chart get the same start and end, so the
                        // two stay aligned.
                        DoUpdateGlucoseTrendChart(m_glucoseTrendState, Program.GlobalPatientContext, viewStartDateTime, viewEndDateTime);
                        DoUpdateGlucoseTrendEventChart(m_glucoseTrendState, Program.GlobalPatientContext, viewStartDateTime, viewEndDateTime);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }


        private void m_ctrlGlucoseTrendPrintReport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DoHandleGlucoseTrendPrintReport(true);
        }

        private void m_ctrlGlucoseTrendViewReport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DoHandleGlucoseTrendPrintReport(false);
        }

        private void m_ctrlGlucoseTrendStripPrintReport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DoHandleGlucoseTrendStripPrintReport(true);
        }

        private void m_ctrlGlucoseTrendStripViewReport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DoHandleGlucoseTrendStripPrintReport(false);
        }

        /// <summary>
        /// The wait cursor is reset in the finally block whatever happens. The file is opened or
        /// printed only when the generated path is non-empty and exists on disk.
        /// </summary>
        private void DoHandleGlucoseTrendPrintReport(bool isDirectToPrinter)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                string reportFile = DoGenerateGlucoseTrendReport(m_glucoseTrendState, Program.GlobalPatientContext);
                if (!string.IsNullOrEmpty(reportFile) && File.Exists(reportFile))
                {
                    DoStartProcessOnFile(reportFile, isDirectToPrinter == true ? "Print" : "Open");
                }
            }
            catch (PridaNorException pridanorEx)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, pridanorEx.ToString()));
                MessageWindow.Show(this, pridanorEx.Message, this.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.None);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The strip state must be rebuilt before generating, because the strip report reads
        /// m_glucoseTrendStripState rather than the live trend state.
        /// </summary>
        private void DoHandleGlucoseTrendStripPrintReport(bool isDirectToPrinter)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                DoPrepareStripStateFromCurrentTrendState();
                string reportFile = DoGenerateGlucoseTrendStripPrintReport(m_glucoseTrendStripState, Program.GlobalPatientContext);
                if (!string.IsNullOrEmpty(reportFile) && File.Exists(reportFile))
                {
                    DoStartProcessOnFile(reportFile, isDirectToPrinter == true ? "Print" : "Open");
                }
            }
            catch (PridaNorException pridanorEx)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, pridanorEx.ToString()));
                MessageWindow.Show(this, pridanorEx.Message, this.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.None);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns the path of the saved .doc file. Throws PridaNorException when the embedded
        /// template cannot be found.
        /// </summary>
        private String DoGenerateGlucoseTrendReport(ChartDisplayViewState viewState, PatientContext patientContext)
        {
            // A new GUID per report gives each output its own name in the temporary folder, so
            // earlier reports are never overwritten.
            string outputFileName = string.Format("{0}_temp.doc", Guid.NewGuid().ConvertToString());
            string outputPathAndFile = Path.Combine(Program.TemporaryFolderPath, outputFileName);
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplateGlucoseTrend.doc");
            if (stream != null)
            {
                Aspose.Words.Document htmlDoc = null;
                Aspose.Words.License lic = new Aspose.Words.License();
                // The license is applied before the template document is loaded from the resource
                // stream.
                lic.SetLicense("Aspose.Words.lic");

                using (stream)
                {
                    htmlDoc = new Aspose.Words.Document(stream);
                }

                // The two lists are parallel: the field at index i receives the value at index i,
                // so every Add to one list needs a matching Add to the other.
                List<string> fields = new List<string>();
                List<string> values = new List<string>();

                fields.Add("Header_Date");
                values.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Date));

                fields.Add("Header_Event");
                values.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Event));

                fields.Add("Confidential");
                values.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));

                fields.Add("ReportDateTime");
                values.Add(DateTime.Now.ToString());

                fields.Add("PatientDisplay");
                values.Add(patientContext.SystemDisplayName);

                fields.Add("DisplayedSettings");
                values.Add(viewState.DisplayedSettings);

                fields.Add("GlucoseTrendReportTitle");
                values.Add(Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseTrend));

                // A criterion equal to CommonValues.EmptyDateTime prints as an empty string, so an
                // open-ended range shows only one date beside the dash. Set dates use the short
                // date format "d".
                string criteriaStartDate = viewState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeStartCriteria.ToString("d");
                string criteriaEndDate = viewState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeEndCriteria.ToString("d");
                fields.Add("GlucoseTrendDatesSelected");
                values.Add(string.Format("{0} - {1}", criteriaStartDate, criteriaEndDate));

                htmlDoc.MailMerge.Execute(fields.ToArray(), values.ToArray());

                DocumentBuilder docBuilder = new DocumentBuilder(htmlDoc);
                // The image is inserted where the builder's cursor sits, so the cursor must first
                // move to the GlucoseTrendChartLocation merge field.
                docBuilder.MoveToMergeField("GlucoseTrendChartLocation");
                using (MemoryStream ms = new MemoryStream())
                {
                    Chart tmpChart = viewState.TheChart;
                    using (Bitmap chartImage = new Bitmap(tmpChart.Width, tmpChart.Height))
                    {
                        // At 110 dpi, the pixel size converts to points below as pixels divided by
                        // 110, times 72.
                        chartImage.SetResolution(110f, 110f);
                        using (Graphics graphics = Graphics.FromImage(chartImage))
                        {
                            tmpChart.Printing.PrintPaint(graphics, new Rectangle(0, 0, tmpChart.Width, tmpChart.Height));
                            // Scales the image to fit a 705 by 460 point box while keeping its
                            // aspect ratio. For example, a 1100×500 px chart is 720×327.3 pt with
                            // a ratio of 2.2. Since 2.2 is at least 1.533, the factor is 705/720,
                            // about 0.979, giving 705×320.5 pt.
                            double assumedDocPagesWH = 705.0 / 460.0;
                            double imageWidth = (double)chartImage.Width / (double)chartImage.HorizontalResolution * 72.0;
                            double imageHeight = (double)chartImage.Height / (double)chartImage.VerticalResolution * 72.0;
                            double imageWH = imageWidth / imageHeight;
                            double adjustmentFactor = 1.0;
                            // A wider-than-box image is limited by width; otherwise height sets
                            // the scale.
                            if (imageWH >= assumedDocPagesWH)
                            {
                                adjustmentFactor = 705.0 / imageWidth;
                            }
                            else
                            {
                                adjustmentFactor = 460.0 / imageHeight;
                            }
                            imageHeight = adjustmentFactor * imageHeight;
                            imageWidth = adjustmentFactor * imageWidth;
                            docBuilder.InsertImage(chartImage, imageWidth, imageHeight); 
                        }
                    }
                }

                // Datagrid with the glucose events
                DataSet tmpSet = DoCreateDataSetForGlucoseTrendEvents(viewState as GlucoseTrendTabState);
                // The first table is renamed TrendEvents to match the region name in the template.
                // Region merging is skipped when there is no DataSet or no table.
                if (tmpSet != null && tmpSet.Tables.Count > 0)
                {
                    tmpSet.Tables[0].TableName = "TrendEvents";
                    htmlDoc.MailMerge.ExecuteWithRegions(tmpSet);
                }

                // Removes any merge fields still unfilled, so leftover placeholders do not show in
                // the saved report.
                htmlDoc.MailMerge.DeleteFields();
                htmlDoc.Save(outputPathAndFile, SaveFormat.Doc);

                return outputPathAndFile;
            }
            else
            {
                throw new PridaNorException("Assembly resource missing report template/doc content.");
            }
        }

    }
}
