/*
 * Builds a Quick Print Word report for one patient from a template embedded in the assembly, saves
 * it as a uniquely named .doc file in the temporary folder and returns its path. The demographic
 * fields are merged first. Then one block runs for each report the quick print configuration
 * enables. Each block prepares a tab state and recalculates its date range; most draw charts into
 * bitmaps scaled to fit a box and insert them at named merge fields, and data set tables fill the
 * template regions of the same name. Plain field values from every block go into two parallel
 * lists, which are merged in one pass near the end. After that, the template sections of disabled
 * reports are removed, leftover fields are deleted and the file is saved; the strip and pattern
 * blocks read window member state instead of starting only from new objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Reflection;
using Pridanor.Common;
using Pridanor.Common.Data;
using System.ServiceModel;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {
        #region Report Printing Subfunctions

        /// <summary>
        /// Performs the operations needed to create a Quick Print report from the given input parameters.
        /// </summary>
        /// <param name="reportNumber">The config number of the report</param>
        /// <param name="patientContext">The context containing the patient to use</param>
        /// <returns>Returns the filename of the temporary report</returns>
        private string DoGenerateQuickPrintReport(int reportNumber, PatientContext patientContext)
        {
            // The configuration decides which of the eight report blocks run and supplies their
            // view sizes and options. The same flags are read again at the end to remove template
            // sections, so a block and its section removal must depend on the same flag.
            XQuickPrintConfiguration quickPrintConfig = Program.GetQuickPrintConfiguration(reportNumber);
            // A new GUID on every call gives each generated file a distinct name, so repeated
            // Quick Prints into the same temporary folder do not overwrite one another.
            string reportFilename = string.Format("{0}_temp.doc", CommonTools.ConvertToString(Guid.NewGuid()));
            string reportPath = Path.Combine(Program.TemporaryFolderPath, reportFilename);

            // Load the report template
            Stream templateStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplateQuickPrint.doc");
            // The template comes from a manifest resource looked up by its full name. If the name
            // does not match an embedded resource, GetManifestResourceStream returns null and the
            // else branch throws instead of producing a report.
            if (templateStream != null)
            {
                Aspose.Words.Document theDocument = null;
                // The license is applied on every call, before the template is loaded and before
                // any merge or save runs on the document.
                Aspose.Words.License theLicense = new Aspose.Words.License();
                theLicense.SetLicense("Aspose.Words.lic");
                // The using block disposes the resource stream as soon as the Document has been
                // built from it; all later work is done on the in-memory document.
                using (templateStream)
                {
                    theDocument = new Aspose.Words.Document(templateStream);
                }

                // Add the demographic information
                List<string> mergeFieldNames = new List<string>(); 
                List<string> mergeFieldValues = new List<string>();
                // DoCreateQuickPrintMergeFields supplies both lists through out parameters. The
                // lists must stay the same length and order, because MailMerge.Execute pairs the
                // name at each index with the value at the same index; every later Add therefore
                // appends a name and a value together.
                DoCreateQuickPrintMergeFields(patientContext.Patient, out mergeFieldNames, out mergeFieldValues);
                // The demographic fields are merged now, before any report block runs. The same
                // lists keep growing in the blocks below, and the full set of collected names and
                // values is executed again at the end.
                theDocument.MailMerge.Execute(mergeFieldNames.ToArray(), mergeFieldValues.ToArray());

                // Process the individual reports
                if (quickPrintConfig.IsIncludeGlucoseTrendStrip)
                {
                    GlucoseTrendTabState tabState;

                    // Update the strip state to match the current selected trend state, but with the options from the quick print config (**AFTER**)
                    this.DoPrepareStripStateFromCurrentTrendState();
                    // DoPrepareStripStateFromCurrentTrendState has just filled
                    // m_glucoseTrendStripState from the window's current trend selection. The
                    // quick print options are written afterwards so they take precedence over what
                    // that call set. This is the only block that starts from member state instead
                    // of constructing a new tab state, so its result depends on what is selected
                    // in the window.
                    tabState = m_glucoseTrendStripState;
                    // The flag is negated: when the configuration ignores display time adjustments
                    // for strips, the strip chart does not use display time.
                    tabState.IsChartUsingDisplayTime = !quickPrintConfig.IsIgnoreDisplayTimeAdjustmentsForStrips;
                    // The view size must be set before DoRecalculateGlucoseTrendDateRanges, which
                    // stores the start and end criteria in tabState that the date text and the
                    // strip data set read below.
                    tabState.CurrentViewSize = quickPrintConfig.GlucoseTrendStripViewSize;

                    // Recalculate the date range
                    this.DoRecalculateGlucoseTrendDateRanges(tabState, patientContext);

                    mergeFieldNames.Add("StripPrintReportTitle");
                    // The title is only added to the lists here. The StripPrintReportTitle field
                    // gets its value in the final Execute call, not in a merge of its own.
                    mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.GlucoseStrip_StripReportTitle));

                    // Update the date range for the report that matches the Glucose Strip
                    string displayDateStart = tabState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeStartCriteria.ToString("d");
                    // Both dates use the short date pattern "d" of the culture that is current at
                    // this point, which is before the culture switch below. A criterion equal to
                    // CommonValues.EmptyDateTime prints as an empty string, so an unset start
                    // gives a value that begins with " - ".
                    string displayDateEnd = tabState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeEndCriteria.ToString("d");
                    mergeFieldNames.Add("StripPrintDatesSelected");
                    // Every block writes its range in the same "start - end" form, with a space on
                    // each side of the dash.
                    mergeFieldValues.Add(string.Format("{0} - {1}", displayDateStart, displayDateEnd));

                    // Add the mergefields and do the merge
                    DataSet mergeDataSet = this.DoCreateDataSetForGlucoseStripPrintEvents(tabState);

                    // A null data set, or one without tables, skips the region merge entirely. The
                    // strip section still stays in the document, because its removal at the end
                    // depends only on the configuration flag.
                    if (mergeDataSet != null && mergeDataSet.Tables.Count > 0)
                    {
                        // Records whether the culture was switched, so the restore step below only
                        // runs when a switch happened and every other culture is left as it was.
                        bool shouldRestoreCurrentCulture = false;

                        // Cloning issue prevents the thread from being set at first run.  Subsequent runs will have it already set which causes problems.
                        if (System.Windows.Forms.Application.CurrentCulture.LCID == 1055)
                        {
                            // When the application's current culture has LCID 1055, it is replaced
                            // with LCID 1033 for the duration of the strip region merge only.
                            System.Windows.Forms.Application.CurrentCulture = new System.Globalization.CultureInfo(1033);
                            shouldRestoreCurrentCulture = true;
                        }

                        // ExecuteWithRegions matches each DataTable to the template region of the
                        // same name. Renaming the first table to StripRows ties it to that region,
                        // whatever name the data set builder gave it.
                        mergeDataSet.Tables[0].TableName = "StripRows";

                        // DoHandleStripPrintMergeImage provides the data for image merge fields
                        // while the strip rows are merged.
                        theDocument.MailMerge.MergeImageField += new Aspose.Words.Reporting.MergeImageFieldEventHandler(this.DoHandleStripPrintMergeImage);
                        theDocument.MailMerge.ExecuteWithRegions(mergeDataSet);
                        // Detaching right after the merge keeps the strip handler from firing
                        // during later merges, such as the daily statistics one. Removing a newly
                        // created delegate works because delegates compare equal by target and
                        // method.
                        theDocument.MailMerge.MergeImageField -= new Aspose.Words.Reporting.MergeImageFieldEventHandler(this.DoHandleStripPrintMergeImage);

                        if (shouldRestoreCurrentCulture)
                        {
                            // Puts back the culture that was replaced above; this step is skipped
                            // when no switch was made.
                            System.Windows.Forms.Application.CurrentCulture = new System.Globalization.CultureInfo(1055);
                        }
                    }
                }
                // The glucose trend block builds its own tab state and chart instead of reusing
                // the window's trend state.
                if (quickPrintConfig.IsIncludeGlucoseTrend)
                {
                    // Configure the glucose trend to be displayed
                    GlucoseTrendTabState tabState = new MainWindow.GlucoseTrendTabState();
                    // This chart is the one later rendered with PrintPaint. The update calls below
                    // must all act on this tabState before the bitmap is taken.
                    tabState.TheChart = ChartBuilder.CreateGlucoseTrendChart();
                    // As for the strip, the ignore flag is negated. Here it is the general display
                    // time option, not the strip-specific one.
                    tabState.IsChartUsingDisplayTime = !quickPrintConfig.IsIgnoreDisplayTimeAdjustments;
                    // The view size is set before the date range is recalculated, because the
                    // recalculation reads it to compute the criteria that every update call below
                    // receives.
                    tabState.CurrentViewSize = quickPrintConfig.GlucoseTrendViewSize;

                    // Recalculate the date range
                    this.DoRecalculateGlucoseTrendDateRanges(tabState, patientContext);

                    // Update the glucose chart
                    this.DoUpdateGlucoseTrendChart(tabState, patientContext, tabState.DateTimeStartCriteria, tabState.DateTimeEndCriteria);
                    // The chart, the displayed settings and then the event chart are all updated
                    // for the same start and end criteria that the recalculation stored in
                    // tabState, so the printed chart and events cover one range.
                    this.DoUpdateGlucoseTrendDisplayedSettings(tabState);

                    // Update the event chart.
                    this.DoUpdateGlucoseTrendEventChart(tabState, patientContext, tabState.DateTimeStartCriteria, tabState.DateTimeEndCriteria);

                    // Update the date range for the report
                    string displayDateStart = tabState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeStartCriteria.ToString("d");
                    string displayDateEnd = tabState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeEndCriteria.ToString("d");
                    mergeFieldNames.Add("GlucoseTrendDatesSelected");
                    // Only queued here; GlucoseTrendDatesSelected is filled by the final Execute
                    // call.
                    mergeFieldValues.Add(string.Format("{0} - {1}", displayDateStart, displayDateEnd));

                    // Merge the chart into the document
                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(theDocument);
                    // Moves the builder's cursor to the GlucoseTrendChartLocation field, so the
                    // image inserted below lands at that spot in the trend section.
                    builder.MoveToMergeField("GlucoseTrendChartLocation");
                    using (System.IO.MemoryStream ms = new MemoryStream())
                    {
                        // Print the chart
                        Chart chart = tabState.TheChart;
                        // The bitmap takes the chart's pixel size. A chart with a zero width or
                        // height would make the Bitmap constructor throw.
                        using (Bitmap printableImage = new Bitmap(chart.Width, chart.Height))
                        {
                            // SetResolution changes only the DPI metadata, not the number of
                            // pixels. The point sizes below are derived from it.
                            printableImage.SetResolution(110, 110);
                            using (Graphics g = Graphics.FromImage(printableImage))
                            {
                                // PrintPaint draws the whole chart onto the bitmap, so the bitmap
                                // captures the chart as left by all the update calls above.
                                chart.Printing.PrintPaint(g, new Rectangle(0, 0, chart.Width, chart.Height));

                                // Calculate the dimensions of rectangle that is being used in the report page
                                double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                                // The image has to fit a box of 705 by 380 points, an aspect ratio
                                // of about 1.855. A maxScaleFactor of 1.0 leaves the box
                                // unchanged.
                                double maxImageWidth = 705 * maxScaleFactor;
                                double maxImageHeight = 380 * maxScaleFactor;
                                double maxAspectRatio = maxImageWidth / maxImageHeight;

                                // Calculate the dimensions of the image
                                double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                                // Dividing pixels by DPI gives inches, and multiplying by 72 gives
                                // points. Example: an 800 by 400 pixel chart at 110 DPI is about
                                // 523.6 by 261.8 points, an aspect ratio of 2.0.
                                double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                                double imgAspectRatio = imgWidth / imgHeight;

                                // Calculate a scaling factor for the image that the report
                                double scale_factor = 1.0;
                                // Fit to the box: an image relatively wider than the box is scaled
                                // to the box width, and any other image to the box height, so one
                                // dimension fills the box and the other stays inside it. In the
                                // example, 2.0 >= 1.855, so the scale is 705 / 523.6, about 1.346.
                                if (imgAspectRatio >= maxAspectRatio)
                                {
                                    scale_factor = maxImageWidth / imgWidth;
                                }
                                else
                                {
                                    scale_factor = maxImageHeight / imgHeight;
                                }
                                // Both dimensions use the same factor, so the aspect ratio is
                                // kept. The factor can be above 1, so small charts are enlarged.
                                // The final size depends only on the pixel aspect ratio and the
                                // box; with equal horizontal and vertical DPI, the 110 DPI value
                                // cancels out. The example ends at 705 by about 352.5 points.
                                imgHeight = scale_factor * imgHeight;
                                imgWidth = scale_factor * imgWidth;
                                // InsertImage takes a width and height in points, so the computed
                                // size is the size that appears on the page.
                                builder.InsertImage(printableImage, imgWidth, imgHeight);
                            }
                        }
                    }

                    // Add the events table
                    DataSet eventsDataSet = this.DoCreateDataSetForGlucoseTrendEvents(tabState);
                    // No image handler is attached for this merge, so the events region gets only
                    // the data set's field values.
                    if (eventsDataSet != null && eventsDataSet.Tables.Count > 0)
                    {
                        // The name TrendEvents ties the first table to the template region of that
                        // name.
                        eventsDataSet.Tables[0].TableName = "TrendEvents";
                        theDocument.MailMerge.ExecuteWithRegions(eventsDataSet);
                    }
                }
                // The hourly stats block builds a new HourlyStatsTabState and a modal day chart;
                // the window's hourly stats state is not used.
                if (quickPrintConfig.IsIncludeHourlyStats)
                {
                    // Configure the tab state object
                    HourlyStatsTabState tabState = new MainWindow.HourlyStatsTabState();
                    tabState.TheChart = ChartBuilder.CreateHourlyStatsModalDayChart();
                    // The view size is set before DoRecalculateDateRanges, which stores the
                    // criteria that DoUpdateHourlyStatsChart and the data set read.
                    tabState.CurrentViewSize = quickPrintConfig.HourlyStatsViewSize;

                    // Recalculate the date range
                    this.DoRecalculateDateRanges(tabState, patientContext);

                    // Update the chart controls.
                    this.DoUpdateHourlyStatsChart(tabState, patientContext, tabState.DateTimeStartCriteria, tabState.DateTimeEndCriteria);

                    // Update the date range for the report
                    string displayDateStart = tabState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeStartCriteria.ToString("d");
                    string displayDateEnd = tabState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeEndCriteria.ToString("d");
                    // Queued for the final merge, in the same "start - end" form as the other
                    // reports.
                    mergeFieldNames.Add("HourlyStatsDatesSelected");
                    mergeFieldValues.Add(string.Format("{0} - {1}", displayDateStart, displayDateEnd));

                    // Merge the chart into the document
                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(theDocument);
                    // The hourly stats chart is inserted at the HourlyStatsChartLocation field.
                    builder.MoveToMergeField("HourlyStatsChartLocation");
                    using (System.IO.MemoryStream ms = new MemoryStream())
                    {
                        // Print the chart
                        Chart chart = tabState.TheChart;
                        using (Bitmap printableImage = new Bitmap(chart.Width, chart.Height))
                        {
                            printableImage.SetResolution(110, 110);
                            using (Graphics g = Graphics.FromImage(printableImage))
                            {
                                chart.Printing.PrintPaint(g, new Rectangle(0, 0, chart.Width, chart.Height));

                                // Calculate the dimensions of rectangle that is being used in the report page
                                double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                                // The box is 720 by 432 points, an aspect ratio of about 1.667.
                                // Example: an 800 by 400 pixel chart (aspect 2.0) is bound by
                                // width; the scale is 720 / 523.6, about 1.375, giving 720 by 360
                                // points.
                                double maxImageWidth = 720 * maxScaleFactor;
                                double maxImageHeight = 432 * maxScaleFactor;
                                double maxAspectRatio = maxImageWidth / maxImageHeight;

                                // Calculate the dimensions of the image
                                double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                                double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                                double imgAspectRatio = imgWidth / imgHeight;

                                // Calculate a scaling factor for the image that the report
                                double scale_factor = 1.0;
                                // Example of the other branch: a 600 by 500 pixel chart at 110 DPI
                                // is about 392.7 by 327.3 points (aspect 1.2). It is bound by
                                // height, so the scale is 432 / 327.3, about 1.32, giving about
                                // 518.4 by 432 points.
                                if (imgAspectRatio >= maxAspectRatio)
                                {
                                    scale_factor = maxImageWidth / imgWidth;
                                }
                                else
                                {
                                    scale_factor = maxImageHeight / imgHeight;
                                }
                                imgHeight = scale_factor * imgHeight;
                                imgWidth = scale_factor * imgWidth;
                                builder.InsertImage(printableImage, imgWidth, imgHeight);
                            }
                        }
                    }

                    // Add the mergefields and do the merge
                    {
                        DataSet dataSet = this.DoCreateDataSetForHourlyStats(tabState);
                        if (dataSet != null && dataSet.Tables.Count > 0)
                        {
                            // The name HourlyStats ties the first table to the template region of
                            // that name.
                            dataSet.Tables[0].TableName = "HourlyStats";
                            theDocument.MailMerge.ExecuteWithRegions(dataSet);
                        }
                    }
                }
                // The hourly trend block follows the same steps as the hourly stats block, with
                // its own tab state, chart and region.
                if (quickPrintConfig.IsIncludeHourlyTrend)
                {
                    // Configure the tab state object
                    HourlyTrendTabState tabState = new MainWindow.HourlyTrendTabState();
                    tabState.TheChart = ChartBuilder.CreateHourlyTrendModalDayChart();
                    // The view size must be in place before the date range is recalculated below.
                    tabState.CurrentViewSize = quickPrintConfig.HourlyTrendViewSize;

                    // Recalculate the date range
                    this.DoRecalculateDateRanges(tabState, patientContext);

                    // Update the chart controls.
                    this.DoUpdateHourlyTrendChart(tabState, patientContext, tabState.DateTimeStartCriteria, tabState.DateTimeEndCriteria);

                    // Update the date range for the report
                    string displayDateStart = tabState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeStartCriteria.ToString("d");
                    string displayDateEnd = tabState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeEndCriteria.ToString("d");
                    mergeFieldNames.Add("HourlyTrendDatesSelected");
                    // Queued; HourlyTrendDatesSelected is filled in the final merge.
                    mergeFieldValues.Add(string.Format("{0} - {1}", displayDateStart, displayDateEnd));

                    // Merge the chart into the document
                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(theDocument);
                    // The hourly trend chart goes to the HourlyTrendChartLocation field.
                    builder.MoveToMergeField("HourlyTrendChartLocation");
                    using (System.IO.MemoryStream ms = new MemoryStream())
                    {
                        // Print the chart
                        Chart chart = tabState.TheChart;
                        using (Bitmap printableImage = new Bitmap(chart.Width, chart.Height))
                        {
                            printableImage.SetResolution(110, 110);
                            using (Graphics g = Graphics.FromImage(printableImage))
                            {
                                chart.Printing.PrintPaint(g, new Rectangle(0, 0, chart.Width, chart.Height));

                                // Calculate the dimensions of rectangle that is being used in the report page
                                double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                                // Same 720 by 432 point box as hourly stats, so a chart of the
                                // same pixel size prints at the same page size in both sections.
                                double maxImageWidth = 720 * maxScaleFactor;
                                double maxImageHeight = 432 * maxScaleFactor;
                                double maxAspectRatio = maxImageWidth / maxImageHeight;

                                // Calculate the dimensions of the image
                                double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                                double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                                double imgAspectRatio = imgWidth / imgHeight;

                                // Calculate a scaling factor for the image that the report
                                double scale_factor = 1.0;
                                if (imgAspectRatio >= maxAspectRatio)
                                {
                                    scale_factor = maxImageWidth / imgWidth;
                                }
                                else
                                {
                                    scale_factor = maxImageHeight / imgHeight;
                                }
                                imgHeight = scale_factor * imgHeight;
                                imgWidth = scale_factor * imgWidth;
                                builder.InsertImage(printableImage, imgWidth, imgHeight);
                            }
                        }
                    }

                    // Add the mergefields and do the merge
                    {
                        DataSet dataSet = this.DoCreateDataSetForHourlyTrend(tabState);
                        if (dataSet != null && dataSet.Tables.Count > 0)
                        {
                            // The name HourlyTrend ties the first table to the template region of
                            // that name.
                            dataSet.Tables[0].TableName = "HourlyTrend";
                            theDocument.MailMerge.ExecuteWithRegions(dataSet);
                        }
                    }
                }
                // The distribution block prints a histogram, the pie for the current time of day,
                // a statistics region and then every time-of-day pie.
                if (quickPrintConfig.IsIncludeDistribution)
                {
                    // Configure the distribution to be displayed
                    GlucoseDistributionTabState tabState = new MainWindow.GlucoseDistributionTabState();
                    tabState.TheChart = ChartBuilder.CreateHistogramChart();
                    tabState.PieChart = ChartBuilder.CreatePieChart(true, true);
                    // The pie chart is fixed at 150 by 150 pixels before any update draws into it.
                    tabState.PieChart.Size = new System.Drawing.Size(150, 150);
                    tabState.CurrentViewSize = quickPrintConfig.DistributionViewSize;

                    // Recalculate all dates
                    tabState.IsForScreenUpdate = false;
                    // IsForScreenUpdate is cleared before DoRecalculateDateRanges and
                    // DoUpdateDistributionCharts read this state. The success report block sets
                    // the same flag the same way.
                    this.DoRecalculateDateRanges(tabState, patientContext);

                    // Update the controls
                    this.DoUpdateDistributionCharts(tabState, patientContext, tabState.DateTimeStartCriteria, tabState.DateTimeEndCriteria);

                    // Update the date range for the report
                    string displayDateStart = tabState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeStartCriteria.ToString("d");
                    string displayDateEnd = tabState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeEndCriteria.ToString("d");
                    // Queued for the final merge.
                    mergeFieldNames.Add("DistributionDatesSelected");
                    mergeFieldValues.Add(string.Format("{0} - {1}", displayDateStart, displayDateEnd));

                    // Print the overall histogram and the overall pie chart
                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(theDocument);
                    {
                        // One chart variable is used for the histogram; the pie that follows is a
                        // bitmap taken from the state, not rendered from a chart here.
                        Chart chart = null;
                        using (System.IO.MemoryStream ms = new MemoryStream())
                        {
                            builder.MoveToMergeField("CurrentHistogramLocation");

                            // Print the chart
                            chart = tabState.TheChart;
                            using (Bitmap printableImage = new Bitmap(chart.Width, chart.Height))
                            {
                                printableImage.SetResolution(110, 110);
                                using (Graphics g = Graphics.FromImage(printableImage))
                                {
                                    chart.Printing.PrintPaint(g, new Rectangle(0, 0, chart.Width, chart.Height));

                                    // Calculate the dimensions of rectangle that is being used in the report page
                                    double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                                    // 8.6 by 4.7 inches at 72 points per inch gives a 619.2 by
                                    // 338.4 point box, an aspect ratio of about 1.83. An 800 by
                                    // 400 pixel histogram is bound by width and prints at about
                                    // 619.2 by 309.6 points.
                                    double maxImageWidth = 8.6 * 72 * maxScaleFactor;
                                    double maxImageHeight = 4.7 * 72 * maxScaleFactor;
                                    double maxAspectRatio = maxImageWidth / maxImageHeight;

                                    // Calculate the dimensions of the image
                                    double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                                    double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                                    double imgAspectRatio = imgWidth / imgHeight;

                                    // Calculate a scaling factor for the image that the report
                                    double scale_factor = 1.0;
                                    if (imgAspectRatio >= maxAspectRatio)
                                    {
                                        scale_factor = maxImageWidth / imgWidth;
                                    }
                                    else
                                    {
                                        scale_factor = maxImageHeight / imgHeight;
                                    }
                                    imgHeight = scale_factor * imgHeight;
                                    imgWidth = scale_factor * imgWidth;
                                    builder.InsertImage(printableImage, imgWidth, imgHeight);
                                }
                            }
                        }
                        // The pie for the selected time of day goes to the CurrentPieChartLocation
                        // field.
                        builder.MoveToMergeField("CurrentPieChartLocation");
                        using (System.IO.MemoryStream ms = new MemoryStream())
                        {
                            // Print the pie for the current time of the day
                            Bitmap printableImage = tabState.TimesOfTheDayPieBitmaps[tabState.CurrentTimeOfTheDayIndex];

                            // Calculate the dimensions of rectangle that is being used in the report page
                            double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                            // A square 90 by 90 point box (aspect 1.0). A square or wider bitmap
                            // is bound by width and a taller one by height. Example: a 150 by 150
                            // pixel bitmap at 96 DPI is 112.5 points square and scales by 0.8 to
                            // 90 by 90.
                            double maxImageWidth = 90 * maxScaleFactor;
                            double maxImageHeight = 90 * maxScaleFactor;
                            double maxAspectRatio = maxImageWidth / maxImageHeight;

                            // Calculate the dimensions of the image
                            double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                            double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                            double imgAspectRatio = imgWidth / imgHeight;

                            // Calculate a scaling factor for the image that the report
                            double scale_factor = 1.0;
                            if (imgAspectRatio >= maxAspectRatio)
                            {
                                scale_factor = maxImageWidth / imgWidth;
                            }
                            else
                            {
                                scale_factor = maxImageHeight / imgHeight;
                            }
                            imgHeight = scale_factor * imgHeight;
                            imgWidth = scale_factor * imgWidth;
                            // The current pie is inserted at the fitted size; the same bitmap
                            // object is also printed again in the row of all pies below.
                            builder.InsertImage(printableImage, imgWidth, imgHeight);
                        }
                    }

                    // Add the mergefields and do the merge
                    {
                        // The statistics region is merged after both distribution images have been
                        // placed.
                        DataSet dataSet = this.DoCreateDataSetForDistributionStats(tabState);
                        if (dataSet != null && dataSet.Tables.Count > 0)
                        {
                            // The name Stats ties the first table to the template region of that
                            // name.
                            dataSet.Tables[0].TableName = "Stats";
                            theDocument.MailMerge.ExecuteWithRegions(dataSet);
                        }
                    }

                    // Print the time of day charts
                    builder.MoveToMergeField("OtherPieCharts");
                    // Every time-of-day pie, including the one already placed as the current pie,
                    // is written in list order at the OtherPieCharts field.
                    using (System.IO.MemoryStream ms = new MemoryStream())
                    {
                        // Counts the pies on the current line and starts from zero again after
                        // each break.
                        int imageCounter = 0;
                        foreach (Bitmap bmp in tabState.TimesOfTheDayPieBitmaps)
                        {
                            // Calculate the dimensions of rectangle that is being used in the report page
                            double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                            double maxImageWidth = 90 * maxScaleFactor;
                            double maxImageHeight = 90 * maxScaleFactor;
                            double maxAspectRatio = maxImageWidth / maxImageHeight;

                            // Calculate the dimensions of the image
                            double imgWidth = (((double)bmp.Width) / ((double)bmp.HorizontalResolution) * 72.0);
                            // Each pie gets the same 90 point square fit as the current pie, using
                            // its own pixel size and DPI.
                            double imgHeight = (((double)bmp.Height) / ((double)bmp.VerticalResolution) * 72.0);
                            double imgAspectRatio = imgWidth / imgHeight;

                            // Calculate a scaling factor for the image that the report
                            double scale_factor = 1.0;
                            if (imgAspectRatio >= maxAspectRatio)
                            {
                                scale_factor = maxImageWidth / imgWidth;
                            }
                            else
                            {
                                scale_factor = maxImageHeight / imgHeight;
                            }
                            imgHeight = scale_factor * imgHeight;
                            imgWidth = scale_factor * imgWidth;
                            builder.InsertImage(bmp, imgWidth, imgHeight);
                            // Two spaces separate neighbouring pies on the same line.
                            builder.Write("  ");
                            imageCounter++;
                            // After every fifth pie two paragraphs are started, giving rows of
                            // five. Example: seven pies give a row of five, a break, then a row of
                            // two with no break after it.
                            if (imageCounter == 5)
                            {
                                imageCounter = 0;
                                builder.InsertParagraph();
                                builder.InsertParagraph();
                            }
                        }
                    }
                    // The reset happens only after the current pie and the full row of pies have
                    // been inserted, because both read TimesOfTheDayPieBitmaps.
                    tabState.ResetTimesOfTheDayPieBitmaps();
                }
                // The daily statistics block merges a region whose images come from a handler on
                // its own tab state; it inserts no chart bitmap itself.
                if (quickPrintConfig.IsIncludeDailyStats)
                {
                    // Create the daily statistics
                    DailyStatsTabState tabState = new MainWindow.DailyStatsTabState();
                    tabState.TheChart = ChartBuilder.CreatePieChart(false, true);
                    // The pie chart is fixed at 100 by 100 pixels, while the distribution pie is
                    // 150 by 150.
                    tabState.TheChart.Size = new System.Drawing.Size(100, 100);
                    tabState.CurrentViewSize = quickPrintConfig.DailyStatsViewSize;
                    tabState.IsDisplayEmptyDays = quickPrintConfig.IsDailyStatsDisplayEmptyDays;
                    // Both display options are copied from the configuration before the state is
                    // used by the recalculation and update calls.
                    tabState.IsDisplayPieCharts = quickPrintConfig.IsDailyStatsDisplayPieCharts;

                    // Recalculate all dates
                    this.DoRecalculateDateRanges(tabState, patientContext);

                    // Update the report    
                    this.DoUpdateDailyStatistics(tabState, patientContext, tabState.DateTimeStartCriteria, tabState.DateTimeEndCriteria);

                    // Update the date range for the report
                    string displayDateStart = tabState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeStartCriteria.ToString("d");
                    string displayDateEnd = tabState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? string.Empty : tabState.DateTimeEndCriteria.ToString("d");
                    mergeFieldNames.Add("DailyStatsDatesSelected");
                    // Queued for the final merge.
                    mergeFieldValues.Add(string.Format("{0} - {1}", displayDateStart, displayDateEnd));

                    // Add the mergefields and do the merge
                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(theDocument);
                    {
                        // Add the chart
                        builder.MoveToMergeField("DailyStatsLocation");
                        // The builder is moved to DailyStatsLocation before the data set is built,
                        // but nothing is written at that position in this block.
                        DataSet dataSet = this.DoCreateDataSetForDailyStats(tabState);
                        if (dataSet != null && dataSet.Tables.Count > 0)
                        {
                            // The name DailyStats ties the first table to the template region of
                            // that name.
                            dataSet.Tables[0].TableName = "DailyStats";
                            // HandleDailyStatsMergeImage belongs to this tabState, so the images
                            // for the DailyStats region come from the state this block filled. It
                            // is detached right after the merge so that no later merge calls it.
                            theDocument.MailMerge.MergeImageField += new Aspose.Words.Reporting.MergeImageFieldEventHandler(tabState.HandleDailyStatsMergeImage);
                            theDocument.MailMerge.ExecuteWithRegions(dataSet);
                            theDocument.MailMerge.MergeImageField -= new Aspose.Words.Reporting.MergeImageFieldEventHandler(tabState.HandleDailyStatsMergeImage);
                        }
                    }
                }
                // The success report block compares two periods. It prints three charts and then
                // writes each statistics row into numbered merge fields.
                if (quickPrintConfig.IsIncludeSuccessReport)
                {
                    // Create the success report
                    SuccessReportTabState tabState = new MainWindow.SuccessReportTabState();
                    tabState.GlucoseRangesPieChart = ChartBuilder.CreateSuccessDualPieCharts();
                    tabState.KeySuccessMetricsChart = ChartBuilder.CreateSuccessKeyMetricsChart();
                    // All three charts are assigned before DoUpdateSuccessReport runs, and that
                    // call works on this tabState.
                    tabState.HourlyAveragesChart = ChartBuilder.CreateSuccessHourlyAveragesChart();
                    // The period type is the only configuration option this block uses; unlike the
                    // other blocks, it sets no view size.
                    tabState.CurrentPeriodType = quickPrintConfig.SuccessChartPeriodOption;

                    // Recalculate all dates
                    tabState.IsForScreenUpdate = false;
                    this.DoRecalculateDateRanges(tabState, patientContext);
                    // DoCalculateAutoEndingPeriods runs between the date recalculation and
                    // DoUpdateSuccessReport. The period start and end dates read below come from
                    // tabState after these calls.
                    this.DoCalculateAutoEndingPeriods(patientContext, tabState);

                    // Update the report    
                    this.DoUpdateSuccessReport(tabState, patientContext);

                    // Update the period titles for the report
                    mergeFieldNames.Add("Period1Title");
                    // Each header comes from DoGetPeriodHeader for that period's start and end
                    // dates. Both headers fill Period1Title and Period2Title in the final merge.
                    mergeFieldValues.Add(this.DoGetPeriodHeader(tabState.Period1StartDate, tabState.Period1EndDate));
                    mergeFieldNames.Add("Period2Title");
                    mergeFieldValues.Add(this.DoGetPeriodHeader(tabState.Period2StartDate, tabState.Period2EndDate));

                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(theDocument);
                    {
                        // One chart variable is reused for all three success charts in turn.
                        Chart chart = null;

                        // Place the Key Success Metrics chart
                        builder.MoveToMergeField("KeySuccessMetricsChartLocation");
                        using (System.IO.MemoryStream ms = new MemoryStream())
                        {
                            // Print the chart
                            chart = tabState.KeySuccessMetricsChart;
                            using (Bitmap printableImage = new Bitmap(chart.Width, chart.Height))
                            {
                                printableImage.SetResolution(110, 110);
                                using (Graphics g = Graphics.FromImage(printableImage))
                                {
                                    chart.Printing.PrintPaint(g, new Rectangle(0, 0, chart.Width, chart.Height));

                                    // Calculate the dimensions of rectangle that is being used in the report page
                                    double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                                    // 9 by 3.2 inches gives a 648 by 230.4 point box, an aspect
                                    // ratio of about 2.81. An 800 by 400 pixel chart is bound by
                                    // height here: the scale is 230.4 / 261.8, about 0.88, giving
                                    // about 460.8 by 230.4 points.
                                    double maxImageWidth = 9 * 72 * maxScaleFactor;
                                    double maxImageHeight = 3.2 * 72 * maxScaleFactor;
                                    double maxAspectRatio = maxImageWidth / maxImageHeight;

                                    // Calculate the dimensions of the image
                                    double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                                    double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                                    double imgAspectRatio = imgWidth / imgHeight;

                                    // Calculate a scaling factor for the image that the report
                                    double scale_factor = 1.0;
                                    if (imgAspectRatio >= maxAspectRatio)
                                    {
                                        scale_factor = maxImageWidth / imgWidth;
                                    }
                                    else
                                    {
                                        scale_factor = maxImageHeight / imgHeight;
                                    }
                                    imgHeight = scale_factor * imgHeight;
                                    imgWidth = scale_factor * imgWidth;
                                    builder.InsertImage(printableImage, imgWidth, imgHeight);
                                }
                            }
                        }

                        // Place the Glucose Ranges chart
                        builder.MoveToMergeField("GlucoseRangeChartLocation");
                        using (System.IO.MemoryStream ms = new MemoryStream())
                        {
                            // Print the chart
                            chart = tabState.GlucoseRangesPieChart;
                            using (Bitmap printableImage = new Bitmap(chart.Width, chart.Height))
                            {
                                printableImage.SetResolution(110, 110);
                                using (Graphics g = Graphics.FromImage(printableImage))
                                {
                                    chart.Printing.PrintPaint(g, new Rectangle(0, 0, chart.Width, chart.Height));

                                    // Calculate the dimensions of rectangle that is being used in the report page
                                    double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                                    // The glucose ranges chart uses the same 648 by 230.4 point
                                    // box as the key metrics chart.
                                    double maxImageWidth = 9 * 72 * maxScaleFactor;
                                    double maxImageHeight = 3.2 * 72 * maxScaleFactor;
                                    double maxAspectRatio = maxImageWidth / maxImageHeight;

                                    // Calculate the dimensions of the image
                                    double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                                    double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                                    double imgAspectRatio = imgWidth / imgHeight;

                                    // Calculate a scaling factor for the image that the report
                                    double scale_factor = 1.0;
                                    if (imgAspectRatio >= maxAspectRatio)
                                    {
                                        scale_factor = maxImageWidth / imgWidth;
                                    }
                                    else
                                    {
                                        scale_factor = maxImageHeight / imgHeight;
                                    }
                                    imgHeight = scale_factor * imgHeight;
                                    imgWidth = scale_factor * imgWidth;
                                    builder.InsertImage(printableImage, imgWidth, imgHeight);
                                }
                            }
                        }

                        // Place the Hourly Averages chart
                        builder.MoveToMergeField("AverageGlucoseValuesChartLocation");
                        using (System.IO.MemoryStream ms = new MemoryStream())
                        {
                            // Print the chart
                            chart = tabState.HourlyAveragesChart;
                            using (Bitmap printableImage = new Bitmap(chart.Width, chart.Height))
                            {
                                printableImage.SetResolution(110, 110);
                                using (Graphics g = Graphics.FromImage(printableImage))
                                {
                                    chart.Printing.PrintPaint(g, new Rectangle(0, 0, chart.Width, chart.Height));

                                    // Calculate the dimensions of rectangle that is being used in the report page
                                    double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                                    // 9.8 by 6.4 inches gives a 705.6 by 460.8 point box, an
                                    // aspect ratio of about 1.53, the largest box in this report.
                                    double maxImageWidth = 9.8 * 72 * maxScaleFactor;
                                    double maxImageHeight = 6.4 * 72 * maxScaleFactor;
                                    double maxAspectRatio = maxImageWidth / maxImageHeight;

                                    // Calculate the dimensions of the image
                                    double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                                    double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                                    double imgAspectRatio = imgWidth / imgHeight;

                                    // Calculate a scaling factor for the image that the report
                                    double scale_factor = 1.0;
                                    if (imgAspectRatio >= maxAspectRatio)
                                    {
                                        scale_factor = maxImageWidth / imgWidth;
                                    }
                                    else
                                    {
                                        scale_factor = maxImageHeight / imgHeight;
                                    }
                                    imgHeight = scale_factor * imgHeight;
                                    imgWidth = scale_factor * imgWidth;
                                    builder.InsertImage(printableImage, imgWidth, imgHeight);
                                }
                            }
                        }

                        // Add the mergefields and do the merge
                        DataSet dataSet = this.DoCreateDataSetForSuccessReportStats(tabState);
                        // Unlike the other blocks, this one does not rename the first table. The
                        // row loop also reads the table by name, so the data set must contain a
                        // table called SuccessStats for both the region merge and the loop.
                        if (dataSet != null && dataSet.Tables.Count > 0)
                        {
                            theDocument.MailMerge.ExecuteWithRegions(dataSet);

                            // Each row fills five fields numbered by its row index. Row 0 writes
                            // Stat0Name, Period1Stat0, Period2Stat0, DeltaStat0 and img0, so row i
                            // writes into the fields numbered i.
                            for (int rowIndex = 0; rowIndex < dataSet.Tables["SuccessStats"].Rows.Count; rowIndex++)
                            {
                                DataRow currentDataRow = dataSet.Tables["SuccessStats"].Rows[rowIndex];

                                // Write out the name
                                string statName = string.Format("Stat{0}Name", rowIndex.ToString());
                                builder.MoveToMergeField(statName);
                                // The columns are read by position: 0 is the name, 1 and 2 are the
                                // two period values, 3 is the delta and 4 is the indicator.
                                builder.Write(currentDataRow[0].ToString());

                                // Period 1 - this is a number as a string so we can to the merge
                                string period1Data = string.Format("Period1Stat{0}", rowIndex.ToString());
                                builder.MoveToMergeField(period1Data);
                                builder.Write(currentDataRow[1].ToString());

                                // Period 2 - this is a number as a string so we can to the merge
                                string period2Data = string.Format("Period2Stat{0}", rowIndex.ToString());
                                builder.MoveToMergeField(period2Data);
                                builder.Write(currentDataRow[2].ToString());

                                // Delta - this is a number as a string so we can to the merge
                                string deltaData = string.Format("DeltaStat{0}", rowIndex.ToString());
                                builder.MoveToMergeField(deltaData);
                                // Bold is switched on for the delta text written just after it.
                                builder.Font.Bold = true;
                                builder.Write(currentDataRow[3].ToString());

                                // Write out the image if there is an indicator
                                string imgData = string.Format("img{0}", rowIndex.ToString());
                                builder.MoveToMergeField(imgData);
                                // No indicator is placed when the delta text equals
                                // m_successStatNotApplicable. Otherwise, column 4 equal to the
                                // string "1" selects the positive image and any other value the
                                // negative one, each inserted at 16 by 16 points.
                                if (!currentDataRow[3].ToString().Equals(m_successStatNotApplicable))
                                {
                                    if (currentDataRow[4].ToString().Equals("1"))
                                    {
                                        builder.InsertImage(Properties.Resources.positive_improvement, 16, 16);
                                    }
                                    else
                                    {
                                        builder.InsertImage(Properties.Resources.negative_improvement, 16, 16);
                                    }
                                }
                            }
                        }
                    }
                }
                // The pattern report block builds its own state and chart but takes its target
                // ranges from the window's pattern state.
                if (quickPrintConfig.IsIncludePatternReport)
                {
                    // Configure the trend pattern object
                    PatternTabState tabState = new MainWindow.PatternTabState();
                    tabState.TheChart = ChartBuilder.CreatePatternChart();
                    tabState.CurrentViewSize = quickPrintConfig.PatternReportViewSize;
                    // The target low and high ranges come from m_patternState, so the printed
                    // pattern report uses the targets held in that window state.
                    tabState.TargetLowHighRanges = m_patternState.TargetLowHighRanges;
                    // The border line width is set on the new chart before the pattern areas are
                    // adjusted and the display changes applied.
                    tabState.TheChart.BorderlineWidth = 2;

                    // Create the overall maps
                    this.DoCalculatePatternMaps(tabState);

                    // Apply the Pattern Map settings
                    this.DoAdjustPatternChartAreas(tabState.TheChart, false);
                    // The maps are calculated, the chart areas adjusted and the display changes
                    // applied before the date range is recalculated and the chart updated.
                    ChartBuilder.ApplyDisplayChangesToPatternChart(tabState.TheChart);

                    // Recalculate all dates
                    this.DoRecalculateDateRanges(tabState, patientContext);

                    // Update the report
                    this.DoUpdatePatternChart(tabState, patientContext, tabState.DateTimeStartCriteria, tabState.DateTimeEndCriteria);

                    // The chart's first title is cleared before printing, so Titles must hold at
                    // least one entry at this point.
                    tabState.TheChart.Titles[0].Text = string.Empty;
                    // DoGeneratePatternDisplayedStats returns field name and value pairs. They are
                    // appended to the shared lists and filled in the final merge; a key already in
                    // the lists is simply added a second time.
                    Dictionary<string, string> mergeInformation = this.DoGeneratePatternDisplayedStats(tabState, patientContext);
                    foreach (var mergeItem in mergeInformation)
                    {
                        mergeFieldNames.Add(mergeItem.Key);
                        mergeFieldValues.Add(mergeItem.Value);
                    }

                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(theDocument);
                    {
                        // Add the chart
                        builder.MoveToMergeField("PatternChartLocation");
                        using (System.IO.MemoryStream ms = new MemoryStream())
                        {
                            // Print the chart
                            Chart chart = tabState.TheChart;
                            using (Bitmap printableImage = new Bitmap(chart.Width, chart.Height))
                            {
                                printableImage.SetResolution(110, 110);
                                using (Graphics g = Graphics.FromImage(printableImage))
                                {
                                    chart.Printing.PrintPaint(g, new Rectangle(0, 0, chart.Width, chart.Height));

                                    // Calculate the dimensions of rectangle that is being used in the report page
                                    double maxScaleFactor = 1.0; // 1.0 means no scaling, 1.5 = 150%, and so on
                                    // 7.48 by 4.53 inches gives a 538.56 by 326.16 point box, an
                                    // aspect ratio of about 1.65.
                                    double maxImageWidth = 7.48 * 72 * maxScaleFactor;
                                    double maxImageHeight = 4.53 * 72 * maxScaleFactor;
                                    double maxAspectRatio = maxImageWidth / maxImageHeight;

                                    // Calculate the dimensions of the image
                                    double imgWidth = (((double)printableImage.Width) / ((double)printableImage.HorizontalResolution) * 72.0);
                                    double imgHeight = (((double)printableImage.Height) / ((double)printableImage.VerticalResolution) * 72.0);
                                    double imgAspectRatio = imgWidth / imgHeight;

                                    // Calculate a scaling factor for the image that the report
                                    double scale_factor = 1.0;
                                    if (imgAspectRatio >= maxAspectRatio)
                                    {
                                        scale_factor = maxImageWidth / imgWidth;
                                    }
                                    else
                                    {
                                        scale_factor = maxImageHeight / imgHeight;
                                    }
                                    imgHeight = scale_factor * imgHeight;
                                    imgWidth = scale_factor * imgWidth;
                                    builder.InsertImage(printableImage, imgWidth, imgHeight);
                                }
                            }
                        }

                        // Add the pie chart showing the summary info.
                        if (tabState.SummaryStats.DrawingImage != null)
                        {
                            // The summary pie is inserted at its own size, without the fit-to-box
                            // scaling used for the charts, and only when DrawingImage is set.
                            // Otherwise PatternPieChartLocation is left for DeleteFields to
                            // remove.
                            builder.MoveToMergeField("PatternPieChartLocation");
                            builder.InsertImage(tabState.SummaryStats.DrawingImage);
                        }

                        //Add the Suggestion text
                        if (tabState.NighttimeLowPatternMatches.Count == 0)
                        {
                            // DoEmptySuggestions is called once for each of the four pattern
                            // categories that has no matches, always with 1 as the third argument
                            // and 1 to 4 as the fourth: nighttime low, daytime low, nighttime
                            // high, daytime high.
                            DoEmptySuggestions(theDocument, builder, 1, 1);
                        }
                        if (tabState.DaytimeLowPatternMatches.Count == 0)
                        {
                            DoEmptySuggestions(theDocument, builder, 1, 2);
                        }
                        if (tabState.NighttimeHighPatternMatches.Count == 0)
                        {
                            DoEmptySuggestions(theDocument, builder, 1, 3);
                        }
                        if (tabState.DaytimeHighPatternMatches.Count == 0)
                        {
                            DoEmptySuggestions(theDocument, builder, 1, 4);
                        }
                    }
                }

                // Cleanup the document and save to the temp location
                theDocument.MailMerge.Execute(mergeFieldNames.ToArray(), mergeFieldValues.ToArray());

                // Remove unwanted reports from the file
                if (!quickPrintConfig.IsIncludeGlucoseTrendStrip)
                {
                    // Sections are removed only after every merge, including the final plain field
                    // merge. They go from the highest index down, so removing one never shifts a
                    // section still to be checked, and section 0 is never removed. Index 8 is the
                    // strip, 7 success, 6 daily stats, 5 glucose trend, 4 distribution, 3 hourly
                    // trend, 2 hourly stats and 1 pattern report.
                    theDocument.Sections[8].Remove();
                }
                if (!quickPrintConfig.IsIncludeSuccessReport)
                {
                    theDocument.Sections[7].Remove();
                }
                if (!quickPrintConfig.IsIncludeDailyStats)
                {
                    theDocument.Sections[6].Remove();
                }
                if (!quickPrintConfig.IsIncludeGlucoseTrend)
                {
                    theDocument.Sections[5].Remove();
                }
                if (!quickPrintConfig.IsIncludeDistribution)
                {
                    theDocument.Sections[4].Remove();
                }
                if (!quickPrintConfig.IsIncludeHourlyTrend)
                {
                    theDocument.Sections[3].Remove();
                }
                if (!quickPrintConfig.IsIncludeHourlyStats)
                {
                    theDocument.Sections[2].Remove();
                }
                if (!quickPrintConfig.IsIncludePatternReport)
                {
                    theDocument.Sections[1].Remove();
                }
                // DeleteFields removes the merge fields left after all merges, so placeholders
                // with no value do not appear in the saved report.
                theDocument.MailMerge.DeleteFields();

                // Save the template to the temp folder
                theDocument.Save(reportPath, Aspose.Words.SaveFormat.Doc);
                // Returns the full path of the saved .doc file. This method does not delete the
                // file.
                return reportPath;
            }
            else
            {
                // Thrown when the embedded template resource is not found; no document is built
                // and no file is written.
                throw new PridaNorException("Assembly resource missing report template/doc content.");
            }
        }
        #endregion
    }
}
