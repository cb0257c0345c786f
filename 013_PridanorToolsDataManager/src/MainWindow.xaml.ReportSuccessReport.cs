/*
 * Produces the printable Success Report. The on-screen report state is copied into a separate
 * SuccessReportTabState with freshly built charts, and DoUpdateSuccessReport recomputes the
 * statistics and charts into that copy. The results are then merged into an embedded Word template
 * through Aspose.Words. Simple merge fields receive titles, period headers, the patient name and
 * hour labels; three merge-field locations receive chart images scaled to fixed boxes; and a
 * DataSet from DoCreateDataSetForSuccessReportStats fills the per-row stat fields and improvement
 * arrows. Leftover merge fields are then removed and the document is saved under a unique name in
 * the temporary folder.
 */
namespace Pridanor.Tools.DataManager
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.DataVisualization.Charting;

    using Pridanor.Common;
    using Pridanor.Common.Data;
    using Pridanor.Tools.DataManager.Properties;

    using Aspose.Words;
    using Aspose.Words.Tables;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the Success Report as a Word file in the temporary folder and returns its path.
        /// Statistics and charts are recomputed on a separate state, so the charts hosted on screen
        /// are not redrawn. Throws PridaNorException when the template resource is absent. The file
        /// is left in place for the caller to open or print.
        /// </summary>
        private string DoGenerateSuccessReportReport(
            SuccessReportTabState viewState,
            PatientContext        patientContext)
        {
            //set up a "fake" (non-UI) state to use for report generation
            var      tempState = new SuccessReportTabState();
            Chart    tempKeyMetricsChart, tempGlucoseRangesPieChart, tempHourlyAveragesChart;
            string   fileName, fileNameTemp, bookmarkName;

            //use the chart templates to initialize the temporary state chart
            tempState.GlucoseRangesPieChart = ChartBuilder.CreateSuccessDualPieCharts();
            // Each chart starts from the same ChartBuilder template the screen uses, so the report
            // images match the on-screen layout.
            tempState.KeySuccessMetricsChart = ChartBuilder.CreateSuccessKeyMetricsChart();
            tempState.HourlyAveragesChart = ChartBuilder.CreateSuccessHourlyAveragesChart();

            //now copy all the state from the currently viewed Success Report
            tempState.CurrentPeriodType = viewState.CurrentPeriodType;
            // The period type, the database bounds and both period ranges are copied so that
            // DoUpdateSuccessReport computes exactly the periods being viewed. DisplayedSettings
            // is carried over because it feeds the report's DisplayedSettings merge field.
            tempState.CurrentDateIndex = viewState.CurrentDateIndex;
            tempState.CurrentDragIndex = viewState.CurrentDragIndex;
            tempState.CurrentViewSize = viewState.CurrentViewSize;
            tempState.DateTimeEndCriteria = viewState.DateTimeEndCriteria;
            tempState.DateTimeStartCriteria = viewState.DateTimeStartCriteria;
            tempState.DisplayedSettings = viewState.DisplayedSettings;
            tempState.StartOfDatabase = viewState.StartOfDatabase;
            tempState.EndOfDatabase = viewState.EndOfDatabase;
            tempState.LastDateIndex = viewState.LastDateIndex;
            tempState.Period1EndDate = viewState.Period1EndDate;
            tempState.Period1StartDate = viewState.Period1StartDate;
            tempState.Period2EndDate = viewState.Period2EndDate;
            tempState.Period2StartDate = viewState.Period2StartDate;

            //turn off the screen refresh updates
            tempState.IsForScreenUpdate = false;

            //now update the report for the current temp/fake state that we just cloned from the view state
            //  note that this will trigger all the stat calculations and charting for the report to be created in the temp state
            DoUpdateSuccessReport(tempState, patientContext);

            //now build the report doc from the template and update the fields/values/stats/graphs
            fileName = string.Format("{0}_temp.doc", CommonTools.ConvertToString(Guid.NewGuid()));
            // The new GUID in the name gives every call its own file, so a report still open from
            // an earlier run is not overwritten.
            fileNameTemp = Path.Combine(Program.TemporaryFolderPath, fileName);

            // The resource name must match the embedded template exactly. A null stream skips the
            // whole build and falls through to the exception at the end of the method.
            Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplateSuccessReport.doc");
            if (manifestResourceStream != null)
            {
                Document doc = null;
                var      asposeLicense = new Aspose.Words.License();

                asposeLicense.SetLicense("Aspose.Words.lic");

                //build the doc from values in a merge-type doc --> this path is primarily updated with the string values for the mailmerge below
                using (manifestResourceStream)
                {
                    // The using block disposes the resource stream once the Document has been
                    // loaded from it.
                    doc = new Document(manifestResourceStream);
                }

                //do the general mailmerge for the various header, title, patient name, and date/time fields
                var fields = new List<string>();
                // The fields and values lists stay parallel: each Add to one is paired with an Add
                // to the other, so index i of the names matches index i of the values passed to
                // Execute.
                var values = new List<string>();

                //first the non-stat fields
                fields.Add("ChangeColumnHeader"); values.Add(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_ChangeColumnHeader));
                fields.Add("Comment"); values.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Comment));
                fields.Add("Period1Title"); values.Add(DoGetPeriodHeader(tempState.Period1StartDate, tempState.Period1EndDate));
                fields.Add("Period2Title"); values.Add(DoGetPeriodHeader(tempState.Period2StartDate, tempState.Period2EndDate));
                fields.Add("Confidential"); values.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));
                // The timestamp uses the default ToString of the current culture, so its format
                // follows the machine's regional settings.
                fields.Add("ReportDateTime"); values.Add(DateTime.Now.ToString());
                fields.Add("PatientDisplay"); values.Add(patientContext.SystemDisplayName);
                fields.Add("DisplayedSettings"); values.Add(tempState.DisplayedSettings);

                // This fills 24 fields named Header_Hour1 through Header_Hour24. Each field gets
                // the label for the hour one less than its number, so Header_Hour1 shows hour 0.
                for (int hr = 0; hr < 24; hr++)
                {
                    fields.Add(string.Format("Header_Hour{0}", (hr + 1).ToString()));
                    values.Add(TimeOfDayRange.ConvertToHourOfTheDayString(TimeSpan.FromHours(hr)));
                }

                // When the patient context is currently blinded, the title gets the blinded
                // suffix. This matches the chart titles that DoUpdateSuccessReport sets in that
                // case.
                if (patientContext != null && Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                {
                    fields.Add("SuccessReportTitle"); values.Add(string.Format("{0} {1}", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_MySuccessReportHeader), Program.ResourceLookup(ResourceKeyTypes.Common_BlindedChartTitleSuffix)));
                }
                else
                {
                    fields.Add("SuccessReportTitle"); values.Add(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_MySuccessReportHeader));
                }

                // One call fills every simple merge field collected above by name. The chart and
                // stat fields are handled afterwards through the DocumentBuilder.
                doc.MailMerge.Execute(fields.ToArray(), values.ToArray());

                //now append the charts and populate their bookmark areas, for each bookmark set up in the report doc template placed
                //  highest in the bookmark render order, and then work our way down to the lower-level charts
                var builder = new DocumentBuilder(doc);

                //-----
                builder.MoveToMergeField("KeySuccessMetricsChartLocation");
                using (var ms = new MemoryStream())
                {
                    tempKeyMetricsChart = tempState.KeySuccessMetricsChart;
                    // The bitmap has the same pixel size as the chart control, and PrintPaint
                    // draws the whole chart into it at that size.
                    using (var bm = new Bitmap(tempKeyMetricsChart.Width, tempKeyMetricsChart.Height))
                    {
                        // The resolution cancels out of the sizing below. Both dimensions are
                        // divided by the same value, and the result is then scaled to fill the
                        // box, so the inserted size depends only on the chart's pixel proportions.
                        bm.SetResolution(110f, 110f);
                        using (Graphics graphics = Graphics.FromImage(bm))
                        {
                            tempKeyMetricsChart.Printing.PrintPaint(graphics, new System.Drawing.Rectangle(0, 0, tempKeyMetricsChart.Width, tempKeyMetricsChart.Height));

                            double _Factor_ = 1;
                            // The box is 648 by 230.4 in the same 72-per-inch units as imgWidth72
                            // and imgHeight72, giving a ratio of 2.8125. With _Factor_ at 1, it
                            // has no effect on the result.
                            double aspectRatio = (double)(648 * _Factor_) / (double)(230.4 * _Factor_);

                            // Get image dimensions at 72 ppi
                            double imgHeight72 = (double)bm.Height / (double)bm.VerticalResolution * 72;
                            double imgWidth72 = (double)bm.Width / (double)bm.HorizontalResolution * 72;
                            // For example, a 550 by 200 pixel chart at 110 gives 360 by about
                            // 130.9, a ratio of 2.75. That is below 2.8125, so the height branch
                            // applies: the resize factor is about 1.76, and the image is inserted
                            // at 633.6 by 230.4.
                            double imgRatio = imgWidth72 / imgHeight72;

                            double _Resize_ = 1;

                            //determine image re-sizing factor
                            if (imgRatio >= aspectRatio)
                            {
                                // An image proportionally wider than the box is bound by width, so
                                // it spans 648 and its height comes out at 230.4 or less. A
                                // narrower image is bound by height instead.
                                _Resize_ = (648 * _Factor_) / imgWidth72;
                            }
                            else
                            {
                                _Resize_ = (230.4 * _Factor_) / imgHeight72;
                            }

                            imgHeight72 = _Resize_ * imgHeight72;
                            imgWidth72 = _Resize_ * imgWidth72;

                            // The image is inserted at the cursor placed by MoveToMergeField,
                            // using the scaled width and height.
                            builder.InsertImage(bm, imgWidth72, imgHeight72);
                        }
                    }
                }

                //-----
                builder.MoveToMergeField("GlucoseRangeChartLocation");
                using (var ms = new MemoryStream())
                {
                    tempGlucoseRangesPieChart = tempState.GlucoseRangesPieChart;
                    // Same render-and-fit steps as the key metrics chart, with the same 648 by
                    // 230.4 box.
                    using (var bm = new Bitmap(tempGlucoseRangesPieChart.Width, tempGlucoseRangesPieChart.Height))
                    {
                        bm.SetResolution(110f, 110f);
                        using (Graphics graphics = Graphics.FromImage(bm))
                        {
                            tempGlucoseRangesPieChart.Printing.PrintPaint(graphics, new System.Drawing.Rectangle(0, 0, tempGlucoseRangesPieChart.Width, tempGlucoseRangesPieChart.Height));

                            double _Factor_ = 1;
                            double aspectRatio = (double)(648 * _Factor_) / (double)(230.4 * _Factor_);

                            // Get image dimensions at 72 ppi
                            double imgHeight72 = (double)bm.Height / (double)bm.VerticalResolution * 72;
                            double imgWidth72 = (double)bm.Width / (double)bm.HorizontalResolution * 72;
                            double imgRatio = imgWidth72 / imgHeight72;

                            double _Resize_ = 1;

                            //determine image re-sizing factor
                            if (imgRatio >= aspectRatio)
                            {
                                _Resize_ = (648 * _Factor_) / imgWidth72;
                            }
                            else
                            {
                                _Resize_ = (230.4 * _Factor_) / imgHeight72;
                            }

                            imgHeight72 = _Resize_ * imgHeight72;
                            imgWidth72 = _Resize_ * imgWidth72;

                            builder.InsertImage(bm, imgWidth72, imgHeight72);
                        }
                    }
                }

                //-----
                builder.MoveToMergeField("AverageGlucoseValuesChartLocation");
                using (var ms = new MemoryStream())
                {
                    tempHourlyAveragesChart = tempState.HourlyAveragesChart;
                    using (var bm = new Bitmap(tempHourlyAveragesChart.Width, tempHourlyAveragesChart.Height))
                    {
                        bm.SetResolution(110f, 110f);
                        using (Graphics graphics = Graphics.FromImage(bm))
                        {
                            tempHourlyAveragesChart.Printing.PrintPaint(graphics, new System.Drawing.Rectangle(0, 0, tempHourlyAveragesChart.Width, tempHourlyAveragesChart.Height));

                            double _Factor_ = 1;
                            // The hourly chart gets a larger box of 705.6 by 460.8, a ratio of
                            // 1.53125. Images with a width-to-height ratio of 1.53125 or more are
                            // fitted to the width, and all others to the height.
                            double aspectRatio = (double)(705.6 * _Factor_) / (double)(460.8 * _Factor_);

                            // Get image dimensions at 72 ppi
                            double imgHeight72 = (double)bm.Height / (double)bm.VerticalResolution * 72;
                            double imgWidth72 = (double)bm.Width / (double)bm.HorizontalResolution * 72;
                            double imgRatio = imgWidth72 / imgHeight72;

                            double _Resize_ = 1;

                            //determine image re-sizing factor
                            if (imgRatio >= aspectRatio)
                            {
                                _Resize_ = (705.6 * _Factor_) / imgWidth72;
                            }
                            else
                            {
                                _Resize_ = (460.8 * _Factor_) / imgHeight72;
                            }

                            imgHeight72 = _Resize_ * imgHeight72;
                            imgWidth72 = _Resize_ * imgWidth72;

                            builder.InsertImage(bm, imgWidth72, imgHeight72);
                        }
                    }
                }

                //now populate those stat values that have bookmarks for them.
                DataSet ds = DoCreateDataSetForSuccessReportStats(tempState);
                // If no DataSet or no tables come back, the stat fields are left unfilled here and
                // are removed later by DeleteFields.
                if (ds != null && ds.Tables.Count > 0)
                {
                    // ExecuteWithRegions fills any merge regions in the template that are named
                    // after the DataSet's tables.
                    doc.MailMerge.ExecuteWithRegions(ds);

                    // Row ctr of the SuccessStats table feeds the fields numbered ctr. Column 0
                    // holds the stat name, columns 1 and 2 the two period values, column 3 the
                    // change, and column 4 the improvement flag.
                    for (int ctr = 0; ctr < ds.Tables["SuccessStats"].Rows.Count; ctr++)
                    {
                        DataRow row = ds.Tables["SuccessStats"].Rows[ctr];

                        bookmarkName = "Stat" + ctr.ToString() + "Name";
                        builder.MoveToMergeField(bookmarkName);
                        builder.Write(row[0].ToString());

                        bookmarkName = "Period1Stat" + ctr.ToString();
                        builder.MoveToMergeField(bookmarkName);
                        builder.Write(row[1].ToString());

                        bookmarkName = "Period2Stat" + ctr.ToString();
                        builder.MoveToMergeField(bookmarkName);
                        builder.Write(row[2].ToString());

                        bookmarkName = "DeltaStat" + ctr.ToString();
                        builder.MoveToMergeField(bookmarkName);
                        // Bold is set on the builder's font before the change value is written, so
                        // that value is written in bold.
                        builder.Font.Bold = true;
                        builder.Write(row[3].ToString());

                        bookmarkName = "img" + ctr.ToString();
                        builder.MoveToMergeField(bookmarkName);
                        // No arrow is added when the change equals m_successStatNotApplicable.
                        // Otherwise, an improvement flag of exactly "1" gets the 16 by 16 positive
                        // image, and any other value gets the negative one.
                        if (!row[3].ToString().Equals(m_successStatNotApplicable))
                        {
                            if (row[4].ToString().Equals("1"))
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

                // DeleteFields removes any merge fields left in the document, so unfilled
                // placeholders do not appear in the saved file.
                doc.MailMerge.DeleteFields();

                // The file is saved in the binary Word .doc format, which matches the .doc
                // extension chosen above.
                doc.Save(fileNameTemp, SaveFormat.Doc);

                return fileNameTemp;  //return the final output file path
            }

            throw new PridaNorException("Assembly resource missing report template/doc content.");
        }
    }
}
