/*
 * Builds and restyles the program's Windows Forms charts. They are a glucose trend chart and a
 * compact strip variant, each with a linked events pane, three hour-of-day charts, a glucose
 * histogram, single and dual pie charts, a key metrics column chart and a three-pane pattern
 * chart. Each Create method fills a new Chart between BeginInit and EndInit, then calls its
 * matching ApplyDisplayChanges method. That method can also be run alone on an existing chart to
 * reapply unit-dependent axis ranges, number formats and localized text read from Program. The
 * Apply methods find areas, series, titles and legend items by the names or positions the Create
 * methods gave them, so both sides have to change together. The remaining public methods fill pie
 * wedges and lay time-of-day shading strips onto a chart built by CreatePatternChart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Holds no state of its own. Each method works only on the Chart passed in or the one it
    /// creates, plus static settings such as units, precision, colours and resource strings, read
    /// from Program at the moment of the call.
    /// </summary>
    internal static class ChartBuilder
    {
        /// <summary>
        /// Font family for every Font built in this class: axis titles, labels, legends, titles and
        /// series fonts. Changing it restyles all charts together.
        /// </summary>
        public const string ChartFontName = "Segoe UI";

        /// <summary>
        /// Reapplies unit-dependent Y axis settings, tooltips and localized legend and axis text to
        /// a chart from CreateGlucoseTrendChart. A null chart is ignored. Area 0 is taken as the
        /// Trend area and the sensor and meter series are fetched by name, so the chart must keep
        /// the layout CreateGlucoseTrendChart gives it. The Events area text is refreshed only when
        /// a second area exists.
        /// </summary>
        public static void ApplyDisplayChangesToGlucoseTrendChart(Chart chart)
        {
            if (chart != null)
            {
                ChartArea chartArea1 = chart.ChartAreas[0];
                Series sensorSeries = chart.Series["Sensor"];
                Series meterSeries = chart.Series["Meter"];

                // Localized series names are fetched once and reused in both tooltip branches
                // below.
                string meter = Program.ResourceLookup(ResourceKeyTypes.Common_Meter);
                string sensor = Program.ResourceLookup(ResourceKeyTypes.Common_Sensor);

                // IntervalOffset counts from the axis minimum. In mmol/L the axis runs 1.8 to
                // 22.5, and labels and gridlines fall at 1.8 + 1.2 = 3.0 and then every 3: 3, 6, 9
                // up to 21. In mg/dL the axis runs 35 to 405, with labels at 35 + 15 = 50 and then
                // 100, 150 up to 400. N1 shows one decimal and N0 none.
                if (Program.IsDisplayMMolUnits)
                {
                    chartArea1.AxisY.Minimum = 1.8;
                    chartArea1.AxisY.Maximum = 22.5;
                    chartArea1.AxisY.Interval = 3;
                    chartArea1.AxisY.IntervalOffset = 1.2;
                    chartArea1.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);
                    chartArea1.AxisY.LabelStyle.Format = "N1";
                }
                else
                {
                    chartArea1.AxisY.Minimum = 35;
                    chartArea1.AxisY.Maximum = 405;
                    chartArea1.AxisY.Interval = 50;
                    chartArea1.AxisY.IntervalOffset = 15;
                    chartArea1.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
                    chartArea1.AxisY.LabelStyle.Format = "N0";
                }

                // The chart expands these keywords for each point under the mouse. #VAL is the Y
                // value and #VALX{g} is the X date and time in general format, placed on a second
                // line. Only mmol/L values get N2, so 5.5 shows as 5.50; mg/dL values keep the
                // default number format.
                if (Program.IsDisplayMMolUnits)
                {
                    sensorSeries.ToolTip = sensor + " #VAL{N2}" + Environment.NewLine + "#VALX{g}";
                    meterSeries.ToolTip = meter + " #VAL{N2}" + Environment.NewLine + "#VALX{g}";
                }
                else
                {
                    sensorSeries.ToolTip = sensor + " #VAL" + Environment.NewLine + "#VALX{g}";
                    meterSeries.ToolTip = meter + " #VAL" + Environment.NewLine + "#VALX{g}";
                }

                // Set here as well as in CreateGlucoseTrendChart, so that running this method
                // again after Program's resources change carries the new names into the legend.
                sensorSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Sensor);
                meterSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Meter);

                // A second area exists only after DoAddGlucoseTrendEventChartArea has run.
                // ChartAreas[1] is assumed to be that Events area, and the four event series are
                // looked up by the names that method gives them.
                if (chart.ChartAreas.Count > 1)
                {
                    ChartArea chartArea2 = chart.ChartAreas[1];
                    chartArea2.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_Event);
                    // The label format is rebuilt from the current culture on every call: short
                    // date pattern, a line break, then short time pattern. A culture change made
                    // after creation therefore shows up in the time labels on the next call.
                    chartArea2.AxisX.LabelStyle.Format = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern + Environment.NewLine + DateTimeFormatInfo.CurrentInfo.ShortTimePattern;

                    // legend names don't support dynamic resource switching, so handle them here
                    chart.Series["Carbs"].LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Carbs);
                    chart.Series["Insulin"].LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Insulin);
                    chart.Series["Exercise"].LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Exercise);
                    chart.Series["Health"].LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health);
                }
            }
        }

        /// <summary>
        /// Builds the glucose trend chart: a Trend area holding a hidden dummy series plus Sensor
        /// and Meter point series, a bottom legend and an empty title. It then adds the Events area
        /// underneath and applies the unit settings. The closing order matters.
        /// DoAddGlucoseTrendEventChartArea reads the Trend area by name, so Trend must already be
        /// in the collection. The Events area must exist before
        /// ApplyDisplayChangesToGlucoseTrendChart runs, so that its Count &gt; 1 branch also sets
        /// the event labels and axis title.
        /// </summary>
        public static Chart CreateGlucoseTrendChart()
        {
            Chart chartControl = new Chart();

            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Title title1 = new Title();
            Series sensorSeries = new Series();
            Series meterSeries = new Series();
            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            // Registers marker icons under names that the event series in
            // DoAddGlucoseTrendEventChartArea reference through MarkerImage. The strings on both
            // sides must match exactly for the icons to be used.
            chartControl.Images.Add(new NamedImage("Carbs2", Properties.Resources.Carbs2));
            chartControl.Images.Add(new NamedImage("needle3", Properties.Resources.needle3));
            chartControl.Images.Add(new NamedImage("Exercise3", Properties.Resources.Exercise3));
            chartControl.Images.Add(new NamedImage("Health3", Properties.Resources.Health3));

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            // Any existing legend is removed, so legend1, added later under the name Default, is
            // the only legend this chart has.
            chartControl.Legends.Clear();
            // Design-time size. Dock = Fill makes the chart take its parent's client size once it
            // is placed in a container.
            chartControl.Size = new System.Drawing.Size(940, 507);
            chartControl.TabStop = false;
            chartControl.Text = "Glucose Trend Chart";

            //
            // chart1
            //
            chartControl.Location = new System.Drawing.Point(24, 196);
            // The same control name is used by CreateGlucoseTrendStripChart, so the name alone
            // does not tell the two charts apart.
            chartControl.Name = "m_trendChart";
            chartControl.IsSoftShadows = false;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.EarthTones;
            // Background is a diagonal gradient from a mostly transparent light gray (alpha 32 of
            // 255) to a half-transparent steel blue (alpha 128). Most builders below repeat this
            // chrome with the same values.
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            //
            // Primary chart area
            //
            chartArea1.AxisY.IsStartedFromZero = false;
            // The name Trend is a key. The Events area aligns with it and reads its position by
            // this name, and the dummy series attaches to it by name.
            chartArea1.Name = "Trend";
            // Manual position in percent of the chart: X from 1 to 99 and Y from 7 to 62. The
            // title band at 1 to 6 sits above, and the Events area and docked legend use the space
            // below.
            chartArea1.Position.Auto = false;
            chartArea1.Position.Height = 55f;
            chartArea1.Position.Width = 98f;
            chartArea1.Position.X = 1f;
            chartArea1.Position.Y = 7f;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.InnerPlotPosition.Auto = true;
            // Major ticks every 6 hours. VariableCount lets the chart vary how many intervals it
            // draws as the visible range changes. X labels stay off on this area because the
            // Events area underneath draws the shared time labels.
            chartArea1.AxisX.Interval = 6;
            chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea1.AxisX.IsStartedFromZero = true;
            chartArea1.AxisX.LabelStyle.Enabled = false;
            chartArea1.AxisX.MajorTickMark.Enabled = true;
            chartArea1.AxisX.MajorGrid.Enabled = false;
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightSteelBlue);
            chartArea1.AxisY.MajorGrid.Enabled = true;
            // The user can click or drag a time cursor and selection across the plot. Both snap to
            // 5 minute steps, and AutoScroll lets the view scroll when the cursor is moved past
            // the visible edge.
            chartArea1.CursorX.AutoScroll = true;
            chartArea1.CursorX.IsUserEnabled = true;
            chartArea1.CursorX.IsUserSelectionEnabled = true;
            chartArea1.CursorX.Interval = 5;
            chartArea1.CursorX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;
            chartArea1.AxisX.ScrollBar.BackColor = System.Drawing.Color.Transparent;
            chartArea1.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            chartArea1.AxisX.ScrollBar.Size = 15;
            chartArea1.AxisX.ScaleView.SmallScrollSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;
            chartArea1.AxisX.ScaleView.SmallScrollMinSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;
            chartArea1.AxisX.ScaleView.SmallScrollSize = 30;
            chartArea1.AxisX.ScaleView.SmallScrollMinSize = 30;
            chartArea1.AxisX.ScaleView.Zoomable = true;
            // Small scroll steps are 30 minutes. Zooming cannot narrow the visible range below 3,
            // counted in the MinSizeType unit of hours, so the closest zoom shows 3 hours.
            chartArea1.AxisX.ScaleView.MinSize = 3;
            chartArea1.AxisX.ScaleView.MinSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            // ScrollBar.Size was already set to 15 above; this later 14 is the value the area
            // keeps. The button colour is set twice to the same value.
            chartArea1.AxisX.ScrollBar.Size = 14;
            chartArea1.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            chartArea1.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // Y labels shrink their font instead of being dropped when they don't fit. The 8 point
            // label and 11 point title sizes are the starting sizes.
            chartArea1.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea1.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // A recurring shaded band behind the data. There is one strip per day (Interval 1 in
            // Days), moved 6 hours earlier than each day mark and 12 hours wide. With day marks at
            // midnight each band runs from 18:00 to 06:00 the next morning. The Events area adds
            // an identical strip, so the bands continue across both panes.
            StripLine sl1 = new StripLine();
            sl1.Interval = 1;
            sl1.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Days;
            sl1.IntervalOffset = -6;
            sl1.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            sl1.StripWidth = 12;
            sl1.StripWidthType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            sl1.BackColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightGray);
            chartArea1.AxisX.StripLines.Add(sl1);
            // Added before any other area, so it is ChartAreas[0], the index
            // ApplyDisplayChangesToGlucoseTrendChart uses for the Trend axis.
            chartControl.ChartAreas.Add(chartArea1);

            //
            // Title - No title
            //
            title1.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
            title1.Font = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            // Title text stays empty. ApplyDisplayChangesToGlucoseTrendChart does not set it, but
            // its fixed band at Y 1 to 6 percent still sits above the Trend area, which starts at
            // 7.
            string title = String.Empty;
            title1.Text = title;
            title1.Position.Auto = false;
            title1.Position.Height = 5f;
            title1.Position.Width = 94f;
            title1.Position.X = 1f;
            title1.Position.Y = 1f;
            chartControl.Titles.Add(title1);

            // Dummy series - used for keeping status strip time range labels in synch with actual start/end of chart
            Series dummySeries = new Series();
            // Attached to Trend by name and hidden from the legend. Its X values are DateTime like
            // the sensor and meter series, so its points share their time scale.
            dummySeries.ChartArea = "Trend";
            dummySeries.Name = "DummyTrend";
            dummySeries.MarkerColor = System.Drawing.Color.Red;
            dummySeries.MarkerSize = 5;
            dummySeries.IsVisibleInLegend = false;
            dummySeries.ChartType = SeriesChartType.FastPoint;
            dummySeries.XValueType = ChartValueType.DateTime;
            dummySeries.YValueType = ChartValueType.Double;
            chartControl.Series.Add(dummySeries);

            //
            // seriesSensor
            //
            sensorSeries.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            // FastPoint draws markers only and is the library's faster point type for large point
            // counts. Sensor readings show as light blue circles with a blue border, size 7.
            sensorSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastPoint;
            sensorSeries.MarkerBorderColor = System.Drawing.Color.Blue;
            sensorSeries.MarkerColor = System.Drawing.Color.FromArgb(192, 192, 255);
            sensorSeries.MarkerSize = 7;
            sensorSeries.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
            // Sensor is the lookup key ApplyDisplayChangesToGlucoseTrendChart uses for tooltip and
            // legend text. Renaming it here means renaming it there.
            sensorSeries.Name = "Sensor";
            sensorSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Sensor);
            sensorSeries.ShadowOffset = 0;
            sensorSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            sensorSeries.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            chartControl.Series.Add(sensorSeries);

            //
            // seriesMeter
            //
            meterSeries.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            meterSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastPoint;
            // Meter readings use larger red four-point stars, size 10 against the sensor's 7. The
            // meter series is added after the sensor series, so its markers are drawn over sensor
            // markers where they overlap.
            meterSeries.MarkerColor = System.Drawing.Color.Red;
            meterSeries.MarkerSize = 10;
            meterSeries.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Star4;
            // Meter is the lookup key ApplyDisplayChangesToGlucoseTrendChart uses. The same goes
            // for the strip chart's Apply method, which fetches both series by name.
            meterSeries.Name = "Meter";
            meterSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Meter);
            meterSeries.ShadowOffset = 0;
            meterSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            meterSeries.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            chartControl.Series.Add(meterSeries);

            //
            // legend1
            //
            legend1.Alignment = System.Drawing.StringAlignment.Near;
            // The legend is docked under the areas as a single row. IsTextAutoFit off keeps its 9
            // point font fixed instead of shrinking it. Both dummy series set IsVisibleInLegend
            // false, so the entries come from Sensor, Meter and the four event series.
            legend1.IsTextAutoFit = false;
            legend1.BackColor = System.Drawing.Color.Transparent;
            legend1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            legend1.BorderColor = System.Drawing.Color.Black;
            legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend1.Font = new Font(ChartFontName, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            legend1.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend1.Name = "Default";
            chartControl.Legends.Add(legend1);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            // Runs after EndInit and opens its own BeginInit/EndInit pair on the same chart, so
            // the Events area is added in a second initialization block.
            DoAddGlucoseTrendEventChartArea(chartControl);

            // Applied last, with both areas present. It sets the unit-dependent Trend axis and
            // tooltips, and through the Count > 1 branch the Events axis title, time label format
            // and event legend texts.
            ApplyDisplayChangesToGlucoseTrendChart(chartControl);

            return chartControl;
        }

        /// <summary>
        /// Adds the Events area under Trend, together with a hidden dummy series and one point
        /// series per event type whose markers are the images registered by
        /// CreateGlucoseTrendChart. It reads chart.ChartAreas["Trend"] for its position, so it must
        /// run after that area has been added.
        /// </summary>
        private static void DoAddGlucoseTrendEventChartArea(Chart chart)
        {
            ChartArea chartArea = new ChartArea();
            ((System.ComponentModel.ISupportInitialize)(chart)).BeginInit();

            //
            // Events chart area
            //
            chartArea.AxisY.IsStartedFromZero = false;
            chartArea.Name = "Events";
            // Vertical alignment with Trend using AreaAlignmentStyles.All ties position, inner
            // plot, cursor and axis view. Both plots share the same left and right edges, and
            // selecting, scrolling or zooming in one moves the other to match.
            chartArea.AlignmentOrientation = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.Vertical;
            chartArea.AlignWithChartArea = "Trend";
            chartArea.AlignmentStyle = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentStyles.All;
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;

            chartArea.InnerPlotPosition.Auto = true;
            chartArea.Position.Auto = false;
            // Height 18 percent. Placed by the calculation below, the area ends at 81.5 percent of
            // the chart height, and the legend docked at the bottom uses the space under it.
            chartArea.Position.Height = 18;
            chartArea.Position.Width = 98;
            // X is copied from Trend instead of repeating the literal 1, so the left edges stay
            // matched if Trend's X changes.
            chartArea.Position.X = chart.ChartAreas["Trend"].Position.X;
            // Places this area 1.5% below the bottom of "Trend". For example, a Trend Y of 7 and
            // height of 55 give an Events Y of 63.5.
            chartArea.Position.Y = chart.ChartAreas["Trend"].Position.Y + chart.ChartAreas["Trend"].Position.Height + 1.5F;
            chartArea.AxisX.Interval = 6;
            chartArea.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea.AxisX.IsStartedFromZero = true;
            chartArea.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisX.LabelStyle.Interval = 0;
            chartArea.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            // This area shows the visible time axis. Its labels omit the end label, truncate when
            // crowded and shrink their font when space runs out.
            chartArea.AxisX.LabelStyle.IsEndLabelVisible = false;
            chartArea.AxisX.LabelStyle.TruncatedLabels = true;
            chartArea.AxisX.LabelStyle.IsStaggered = false;
            chartArea.AxisX.LabelStyle.Font = new Font(ChartFontName, 8.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // ApplyDisplayChangesToGlucoseTrendChart writes this same date-over-time pattern
            // again. The two expressions must stay identical, or the labels change format after
            // the first reapply.
            chartArea.AxisX.LabelStyle.Format = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern + Environment.NewLine + DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
            chartArea.AxisX.MajorGrid.Enabled = false;
            // Same cursor settings as Trend. With cursor alignment set to All, a selection made in
            // either pane shows in both.
            chartArea.CursorX.AutoScroll = true;
            chartArea.CursorX.IsUserEnabled = true;
            chartArea.CursorX.IsUserSelectionEnabled = true;
            chartArea.CursorX.Interval = 5;
            chartArea.CursorX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;
            chartArea.AxisX.ScrollBar.BackColor = System.Drawing.Color.Transparent;
            chartArea.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            chartArea.AxisX.ScrollBar.Size = 15;
            chartArea.AxisX.ScaleView.SmallScrollSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;
            chartArea.AxisX.ScaleView.SmallScrollMinSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;
            chartArea.AxisX.ScaleView.SmallScrollSize = 30;
            chartArea.AxisX.ScaleView.SmallScrollMinSize = 30;
            chartArea.AxisX.ScaleView.Zoomable = true;
            chartArea.AxisX.ScaleView.MinSize = 3;
            chartArea.AxisX.ScaleView.MinSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            // As in the Trend area, the earlier size of 15 is overwritten here, so the scroll bar
            // is 14 high.
            chartArea.AxisX.ScrollBar.Size = 14;
            chartArea.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            // The same daily 12 hour band as the Trend area, so shading lines up across the two
            // panes.
            StripLine sl2 = new StripLine();
            sl2.Interval = 1;
            sl2.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Days;
            sl2.IntervalOffset = -6;
            sl2.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            sl2.StripWidth = 12;
            sl2.StripWidthType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            sl2.BackColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightGray);
            chartArea.AxisX.StripLines.Add(sl2);
            // Y runs 0 to 35 with Interval equal to Maximum, so the only interval marks fall at 0
            // and 35. IsEndLabelVisible false hides the labels at those ends, and the tick marks
            // are transparent, so the Y axis shows only its title.
            chartArea.AxisY.Minimum = 0;
            chartArea.AxisY.Maximum = 35;
            chartArea.AxisY.Interval = chartArea.AxisY.Maximum;
            chartArea.AxisY.IntervalOffset = 0;
            chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_Event);
            chartArea.AxisY.LabelStyle.IsEndLabelVisible = false;
            chartArea.AxisY.IsLabelAutoFit = true;
            chartArea.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisY.MajorGrid.Enabled = false;
            chartArea.AxisY.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.OutsideArea;
            chartArea.AxisY.MajorTickMark.LineColor = Color.Transparent;
            // Added after Trend, so it becomes ChartAreas[1], the index
            // ApplyDisplayChangesToGlucoseTrendChart reads when Count is above 1.
            chart.ChartAreas.Add(chartArea);

            // Dummy series - used for keeping status strip time range labels in synch with actual start/end of chart
            Series dummySeries = new Series();
            dummySeries.ChartArea = "Events";
            dummySeries.Name = "DummyEvents";
            dummySeries.MarkerColor = System.Drawing.Color.Cyan;
            dummySeries.MarkerSize = 5;
            dummySeries.IsVisibleInLegend = false;
            dummySeries.ChartType = SeriesChartType.FastPoint;
            dummySeries.XValueType = ChartValueType.DateTime;
            dummySeries.YValueType = ChartValueType.Double;
            chart.Series.Add(dummySeries);

            //
            // Carbs series
            //
            Series seriesCarb = new Series();
            // Each event series is a Point series on the Events area drawn with an image marker in
            // place of a shape, and white pixels in the image are drawn transparent. The names
            // Carbs, Insulin, Exercise and Health are the keys both Apply methods use to refresh
            // legend text.
            seriesCarb.Name = "Carbs";
            seriesCarb.LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Carbs);
            seriesCarb.ChartArea = "Events";
            seriesCarb.ChartType = SeriesChartType.Point;
            seriesCarb.ShadowOffset = 0;
            seriesCarb.XValueType = ChartValueType.DateTime;
            seriesCarb.YValueType = ChartValueType.Double;
            seriesCarb.MarkerImage = "Carbs2";
            seriesCarb.MarkerImageTransparentColor = Color.White;
            chart.Series.Add(seriesCarb);

            //
            // Insulin series
            //
            Series seriesInsulin = new Series();
            // Marker image needle3 must match the NamedImage registered in
            // CreateGlucoseTrendChart.
            seriesInsulin.Name = "Insulin";
            seriesInsulin.LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Insulin);
            seriesInsulin.ChartArea = "Events";
            seriesInsulin.ChartType = SeriesChartType.Point;
            seriesInsulin.ShadowOffset = 0;
            seriesInsulin.XValueType = ChartValueType.DateTime;
            seriesInsulin.YValueType = ChartValueType.Double;
            seriesInsulin.MarkerImage = "needle3";
            seriesInsulin.MarkerImageTransparentColor = Color.White;
            chart.Series.Add(seriesInsulin);

            //
            // Exercise series
            //
            Series seriesExercise = new Series();
            // Exercise events use the Exercise3 image registered on the chart, drawn in the Events
            // area like the other event series.
            seriesExercise.Name = "Exercise";
            seriesExercise.LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Exercise);
            seriesExercise.ChartArea = "Events";
            seriesExercise.ChartType = SeriesChartType.Point;
            seriesExercise.ShadowOffset = 0;
            seriesExercise.XValueType = ChartValueType.DateTime;
            seriesExercise.YValueType = ChartValueType.Double;
            seriesExercise.MarkerImage = "Exercise3";
            seriesExercise.MarkerImageTransparentColor = Color.White;
            chart.Series.Add(seriesExercise);

            //
            // Health series
            //
            Series seriesHealth = new Series();
            // Last of the four event series. Health3 is the marker image name registered on the
            // chart.
            seriesHealth.Name = "Health";
            seriesHealth.LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health);
            seriesHealth.ChartArea = "Events";
            seriesHealth.ChartType = SeriesChartType.Point;
            seriesHealth.ShadowOffset = 0;
            seriesHealth.XValueType = ChartValueType.DateTime;
            seriesHealth.YValueType = ChartValueType.Double;
            seriesHealth.MarkerImage = "Health3";
            seriesHealth.MarkerImageTransparentColor = Color.White;
            chart.Series.Add(seriesHealth);

            ((System.ComponentModel.ISupportInitialize)(chart)).EndInit();
        }

        /// <summary>
        /// really just legends will be customized for Strip
        /// </summary>
        /// <param name="chart"></param>
        public static void ApplyDisplayChangesToGlucoseTrendStripChart(Chart chart)
        {
            // Same Trend axis handling as ApplyDisplayChangesToGlucoseTrendChart, minus several
            // steps: it sets no tooltips, no Sensor or Meter legend text and no Events label
            // format. Those stay as CreateGlucoseTrendStripChart and
            // DoAddGlucoseTrendStripEventChartArea set them. A null chart is ignored.
            if (chart != null)
            {
                ChartArea chartArea1 = chart.ChartAreas[0];
                Series sensorSeries = chart.Series["Sensor"];
                Series meterSeries = chart.Series["Meter"];

                // Same values as the full trend chart: labels at 3, 6 up to 21 mmol/L, or at 50,
                // 100 up to 400 mg/dL.
                if (Program.IsDisplayMMolUnits)
                {
                    chartArea1.AxisY.Minimum = 1.8;
                    chartArea1.AxisY.Maximum = 22.5;
                    chartArea1.AxisY.Interval = 3;
                    chartArea1.AxisY.IntervalOffset = 1.2;
                    chartArea1.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);
                    chartArea1.AxisY.LabelStyle.Format = "N1";
                }
                else
                {
                    chartArea1.AxisY.Minimum = 35;
                    chartArea1.AxisY.Maximum = 405;
                    chartArea1.AxisY.Interval = 50;
                    chartArea1.AxisY.IntervalOffset = 15;
                    chartArea1.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
                    chartArea1.AxisY.LabelStyle.Format = "N0";
                }

                // The Events area is present only after DoAddGlucoseTrendStripEventChartArea. Its
                // axis title and the event legend texts are refreshed here, but its short-time
                // label format is left as created.
                if (chart.ChartAreas.Count > 1)
                {
                    ChartArea chartArea2 = chart.ChartAreas[1];
                    chartArea2.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_Event);

                    // legend names don't support dynamic resource switching, so handle them here
                    chart.Series["Carbs"].LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Carbs);
                    chart.Series["Insulin"].LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Insulin);
                    chart.Series["Exercise"].LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Exercise);
                    chart.Series["Health"].LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health);
                }
            }
        }

        /// <summary>
        /// Builds a compact trend chart with the same series names, marker images and daily band as
        /// CreateGlucoseTrendChart. It uses a taller Trend area, a 2 hour tick spacing, no title
        /// and no cursor or zoom options. The closing order is the same: Trend first, EndInit, then
        /// the Events area, then the display changes, which need both areas present.
        /// </summary>
        public static Chart CreateGlucoseTrendStripChart()
        {
            Chart chartControl = new Chart();

            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series sensorSeries = new Series();
            Series meterSeries = new Series();

            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            chartControl.Images.Add(new NamedImage("Carbs2", Properties.Resources.Carbs2));
            chartControl.Images.Add(new NamedImage("needle3", Properties.Resources.needle3));
            chartControl.Images.Add(new NamedImage("Exercise3", Properties.Resources.Exercise3));
            chartControl.Images.Add(new NamedImage("Health3", Properties.Resources.Health3));

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            chartControl.Legends.Clear();
            // Convert.ToInt32 of these whole numbers leaves the size at 748 by 341. Dock = Fill
            // replaces it once the chart is placed in a container.
            chartControl.Size = new System.Drawing.Size(Convert.ToInt32(748), Convert.ToInt32(341));
            chartControl.TabStop = false;
            chartControl.Text = "Glucose Trend Chart";

            //
            // chart1
            //
            chartControl.Location = new System.Drawing.Point(24, 196);
            chartControl.Name = "m_trendChart";
            chartControl.IsSoftShadows = false;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.EarthTones;
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            //
            // chartArea1
            //
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.Name = "Trend";
            chartArea1.Position.Auto = false;
            // With no title band, Trend starts near the top: Y runs from 1 to 71 percent, full
            // width but for a 1 percent margin on each side.
            chartArea1.Position.Height = 70;
            chartArea1.Position.Width = 98;
            chartArea1.Position.X = 1;
            chartArea1.Position.Y = 1;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.InnerPlotPosition.Auto = true;
            // Ticks every 2 hours instead of 6. X labels stay off because the Events area
            // underneath draws the time labels.
            chartArea1.AxisX.Interval = 2;
            chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea1.AxisX.IsStartedFromZero = true;
            chartArea1.AxisX.LabelStyle.Enabled = false;
            chartArea1.AxisX.MajorTickMark.Enabled = true;
            chartArea1.AxisX.MajorGrid.Enabled = false;
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightSteelBlue);
            chartArea1.AxisY.MajorGrid.Enabled = true;
            chartArea1.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea1.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // The same daily band as the full trend chart: 12 hours wide, starting 6 hours before
            // each day mark, so 18:00 to 06:00 when the marks fall at midnight.
            StripLine s1 = new StripLine();
            s1.Interval = 1;
            s1.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Days;
            s1.IntervalOffset = -6;
            s1.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            s1.StripWidth = 12;
            s1.StripWidthType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            s1.BackColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightGray);
            chartArea1.AxisX.StripLines.Add(s1);

            // First area added, so ApplyDisplayChangesToGlucoseTrendStripChart finds it as
            // ChartAreas[0].
            chartControl.ChartAreas.Add(chartArea1);

            //
            // Dummy Series
            //
            Series dummySeriesTrend = new Series();
            // Bound to Trend by name and hidden from the legend. Its DateTime X values match the
            // sensor and meter series.
            dummySeriesTrend.ChartArea = "Trend";
            dummySeriesTrend.Name = "DummyTrend";
            dummySeriesTrend.MarkerColor = System.Drawing.Color.Red;
            dummySeriesTrend.MarkerSize = 5;
            dummySeriesTrend.IsVisibleInLegend = false;
            dummySeriesTrend.ChartType = SeriesChartType.FastPoint;
            dummySeriesTrend.XValueType = ChartValueType.DateTime;
            dummySeriesTrend.YValueType = ChartValueType.Double;
            chartControl.Series.Add(dummySeriesTrend);

            //
            // seriesSensor
            //
            sensorSeries.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            sensorSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastPoint;
            sensorSeries.MarkerBorderColor = System.Drawing.Color.Blue;
            sensorSeries.MarkerColor = System.Drawing.Color.FromArgb(192, 192, 255);
            sensorSeries.MarkerSize = 7;
            sensorSeries.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
            // Sensor and Meter keep the same names as in the full chart, so the strip Apply method
            // can fetch them by name.
            sensorSeries.Name = "Sensor";
            sensorSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Sensor);
            sensorSeries.ShadowOffset = 0;
            sensorSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            sensorSeries.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            chartControl.Series.Add(sensorSeries);

            //
            // seriesMeter
            //
            meterSeries.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            meterSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastPoint;
            meterSeries.MarkerColor = System.Drawing.Color.Red;
            meterSeries.MarkerSize = 10;
            meterSeries.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Star4;
            meterSeries.Name = "Meter";
            meterSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Meter);
            meterSeries.ShadowOffset = 0;
            meterSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            meterSeries.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            chartControl.Series.Add(meterSeries);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            // Adds the Events area in its own initialization block after EndInit. It reads the
            // Trend position by name, so Trend must already be added.
            DoAddGlucoseTrendStripEventChartArea(chartControl);

            // Runs last, so the Count > 1 branch finds the Events area and sets its axis title and
            // event legend texts.
            ApplyDisplayChangesToGlucoseTrendStripChart(chartControl);

            return chartControl;
        }

        /// <summary>
        /// Adds the strip chart's Events area aligned under Trend, with the same dummy and event
        /// series as the full chart. It is taller, labels time only every 2 hours, and sets no
        /// cursor or zoom options. It reads the Trend area by name, so it must run after that area
        /// has been added.
        /// </summary>
        private static void DoAddGlucoseTrendStripEventChartArea(Chart chart)
        {
            ChartArea chartArea = new ChartArea();
            ((System.ComponentModel.ISupportInitialize)(chart)).BeginInit();

            //
            // Events chart area
            //
            chartArea.AxisY.IsStartedFromZero = false;
            chartArea.Name = "Events";
            chartArea.AlignmentOrientation = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.Vertical;
            chartArea.AlignWithChartArea = "Trend";
            chartArea.AlignmentStyle = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentStyles.All;
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea.InnerPlotPosition.Auto = true;
            chartArea.Position.Auto = false;
            // Height 25. Starting at 1 + 70 + 1.5 = 72.5, the area ends at 97.5 percent, so little
            // room is left below it.
            chartArea.Position.Height = 25;
            chartArea.Position.Width = 98;
            chartArea.Position.X = chart.ChartAreas["Trend"].Position.X;
            chartArea.Position.Y = chart.ChartAreas["Trend"].Position.Y + chart.ChartAreas["Trend"].Position.Height + 1.5F;
            chartArea.AxisX.Interval = 2;
            chartArea.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea.AxisX.IsStartedFromZero = true;
            chartArea.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            // Labels every 2 hours, including the end label and not truncated, in the culture's
            // short time pattern only. The strip Apply method does not rewrite this format, so a
            // culture change after creation is not picked up.
            chartArea.AxisX.LabelStyle.Interval = 2;
            chartArea.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea.AxisX.LabelStyle.IsEndLabelVisible = true;
            chartArea.AxisX.LabelStyle.TruncatedLabels = false;
            chartArea.AxisX.LabelStyle.IsStaggered = false;
            chartArea.AxisX.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisX.LabelStyle.Format = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
            chartArea.AxisX.MajorGrid.Enabled = false;
            // The same daily 12 hour band as the strip Trend area, so shading is continuous across
            // both panes.
            StripLine s2 = new StripLine();
            s2.Interval = 1;
            s2.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Days;
            s2.IntervalOffset = -6;
            s2.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            s2.StripWidth = 12;
            s2.StripWidthType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            s2.BackColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightGray);
            chartArea.AxisX.StripLines.Add(s2);
            // Y runs 0 to 35 with one interval spanning it. End labels are hidden and ticks are
            // transparent, leaving only the Event axis title.
            chartArea.AxisY.Minimum = 0;
            chartArea.AxisY.Maximum = 35;
            chartArea.AxisY.Interval = chartArea.AxisY.Maximum;
            chartArea.AxisY.IntervalOffset = 0;
            chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_Event);
            chartArea.AxisY.LabelStyle.IsEndLabelVisible = false;
            chartArea.AxisY.IsLabelAutoFit = true;
            chartArea.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisY.MajorGrid.Enabled = false;
            chartArea.AxisY.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.OutsideArea;
            chartArea.AxisY.MajorTickMark.LineColor = Color.Transparent;
            // Becomes ChartAreas[1], the area the strip Apply method updates when Count is above
            // 1.
            chart.ChartAreas.Add(chartArea);

            // Dummy series - used for keeping status strip time range labels in synch with actual start/end of chart
            Series dummySeries = new Series();
            dummySeries.ChartArea = "Events";
            dummySeries.Name = "DummyEvents";
            dummySeries.MarkerColor = System.Drawing.Color.Cyan;
            dummySeries.MarkerSize = 5;
            dummySeries.IsVisibleInLegend = false;
            dummySeries.ChartType = SeriesChartType.FastPoint;
            dummySeries.XValueType = ChartValueType.DateTime;
            dummySeries.YValueType = ChartValueType.Double;
            chart.Series.Add(dummySeries);

            //
            // Carbs series
            //
            Series seriesCarb = new Series();
            // Series names and marker image names match the full chart. The images come from the
            // NamedImages CreateGlucoseTrendStripChart registered before calling this method.
            seriesCarb.Name = "Carbs";
            seriesCarb.LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Carbs);
            seriesCarb.ChartArea = "Events";
            seriesCarb.ChartType = SeriesChartType.Point;
            seriesCarb.ShadowOffset = 0;
            seriesCarb.XValueType = ChartValueType.DateTime;
            seriesCarb.YValueType = ChartValueType.Double;
            seriesCarb.MarkerImage = "Carbs2";
            seriesCarb.MarkerImageTransparentColor = Color.White;
            chart.Series.Add(seriesCarb);

            //
            // Insulin series
            //
            Series seriesInsulin = new Series();
            seriesInsulin.Name = "Insulin";
            seriesInsulin.LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Insulin);
            seriesInsulin.ChartArea = "Events";
            seriesInsulin.ChartType = SeriesChartType.Point;
            seriesInsulin.ShadowOffset = 0;
            seriesInsulin.XValueType = ChartValueType.DateTime;
            seriesInsulin.YValueType = ChartValueType.Double;
            seriesInsulin.MarkerImage = "needle3";
            seriesInsulin.MarkerImageTransparentColor = Color.White;
            chart.Series.Add(seriesInsulin);

            //
            // Exercise series
            //
            Series seriesExercise = new Series();
            seriesExercise.Name = "Exercise";
            seriesExercise.LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Exercise);
            seriesExercise.ChartArea = "Events";
            seriesExercise.ChartType = SeriesChartType.Point;
            seriesExercise.ShadowOffset = 0;
            seriesExercise.XValueType = ChartValueType.DateTime;
            seriesExercise.YValueType = ChartValueType.Double;
            seriesExercise.MarkerImage = "Exercise3";
            seriesExercise.MarkerImageTransparentColor = Color.White;
            chart.Series.Add(seriesExercise);

            //
            // Health series
            //
            Series seriesHealth = new Series();
            seriesHealth.Name = "Health";
            seriesHealth.LegendText = Program.ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health);
            seriesHealth.ChartArea = "Events";
            seriesHealth.ChartType = SeriesChartType.Point;
            seriesHealth.ShadowOffset = 0;
            seriesHealth.XValueType = ChartValueType.DateTime;
            seriesHealth.YValueType = ChartValueType.Double;
            seriesHealth.MarkerImage = "Health3";
            seriesHealth.MarkerImageTransparentColor = Color.White;
            chart.Series.Add(seriesHealth);

            ((System.ComponentModel.ISupportInitialize)(chart)).EndInit();
        }

        /// <summary>
        /// Reapplies unit-dependent Y axis settings to area 0 of a chart from
        /// CreateHourlyTrendModalDayChart and thins its hour labels. A null chart is ignored. The
        /// axis values match the trend chart: labels at 3, 6 up to 21 mmol/L, or 50, 100 up to 400
        /// mg/dL.
        /// </summary>
        public static void ApplyDisplayChangesToHourlyTrendChart(Chart chart)
        {
            if (chart != null)
            {
                ChartArea chartArea = chart.ChartAreas[0];

                if (Program.IsDisplayMMolUnits)
                {
                    chartArea.AxisY.Minimum = 1.8;
                    chartArea.AxisY.Maximum = 22.5;
                    chartArea.AxisY.Interval = 3;
                    chartArea.AxisY.IntervalOffset = 1.2;
                    chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);
                    chartArea.AxisY.LabelStyle.Format = "N1";
                }
                else
                {
                    chartArea.AxisY.Minimum = 35;
                    chartArea.AxisY.Maximum = 405;
                    chartArea.AxisY.Interval = 50;
                    chartArea.AxisY.IntervalOffset = 15;
                    chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
                    chartArea.AxisY.LabelStyle.Format = "N0";
                }

                // Keeps the text of every third custom label and blanks the rest. Each label's
                // position in the collection is taken as its hour, so the labels must stay in the
                // order they were added. With the 25 labels for hours 0 to 24, hours 0, 3, 6 up to
                // 24 keep text, which is 9 labels. The text is rebuilt from the index, not read
                // back, so blanked labels are never needed later.
                int i = 0;
                foreach (CustomLabel label in chartArea.AxisX.CustomLabels)
                {
                    if (i % 3 == 0)
                    {
                        // Any space in the time string becomes a line break, so its parts stack
                        // under the tick instead of running side by side.
                        label.Text = Pridanor.Common.Data.TimeOfDayRange.ConvertToTimeString(TimeSpan.FromHours(i)).Replace(" ", Environment.NewLine);
                    }
                    else
                    {
                        label.Text = String.Empty;
                    }

                    ++i;
                }
            }
        }

        /// <summary>
        /// Builds a one-day modal chart: one area whose X axis spans a fixed reference day as OLE
        /// Automation dates, with hourly ticks, dashed hourly gridlines and 25 custom hour labels,
        /// plus a bottom legend and an empty title. It adds no series. The display changes are
        /// applied before EndInit, which the trend charts do only afterwards.
        /// </summary>
        public static Chart CreateHourlyTrendModalDayChart()
        {
            Chart chartControl = new Chart();

            ChartArea chartArea = new ChartArea();
            Legend legend = new Legend();
            Title title1 = new Title();

            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            chartControl.Size = new System.Drawing.Size(1100, 600);
            chartControl.TabIndex = 3;
            //
            // Chart
            //
            chartControl.Location = new System.Drawing.Point(24, 196);
            chartControl.Name = "m_modalChart";
            chartControl.IsSoftShadows = false;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.EarthTones;
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            //
            // chartArea
            //
            chartArea.AxisY.IsStartedFromZero = false;
            // Named Default, but ApplyDisplayChangesToHourlyTrendChart reaches it by index 0, so
            // the name is not what the Apply method depends on.
            chartArea.Name = "Default";
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea.InnerPlotPosition.Auto = true;
            // The axis interval is one hour, giving a tick and a dashed gridline for each hour of
            // the day-long axis.
            chartArea.AxisX.Interval = 1;
            chartArea.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea.AxisX.IsStartedFromZero = true;
            // Crowded X labels may shrink their font or be staggered onto alternate rows instead
            // of being dropped.
            chartArea.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.StaggeredLabels;
            chartArea.AxisX.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisX.LabelStyle.IsEndLabelVisible = true;
            chartArea.AxisX.LabelStyle.TruncatedLabels = true;
            chartArea.AxisX.LabelStyle.IsStaggered = false;
            chartArea.AxisX.LabelStyle.Interval = 1;
            chartArea.AxisX.LabelStyle.IntervalOffset = 0;
            chartArea.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.LineColor = System.Drawing.Color.Black;
            chartArea.AxisX.MajorTickMark.LineWidth = 2;
            chartArea.AxisX.MajorTickMark.Interval = 1;
            chartArea.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea.AxisX.MajorTickMark.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.Size = 1f;
            chartArea.AxisX.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.AcrossAxis;
            chartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea.AxisX.MajorGrid.Interval = 1;
            chartArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightSteelBlue);
            chartArea.AxisY.MajorGrid.Enabled = true;
            chartArea.AxisX.ScrollBar.BackColor = System.Drawing.Color.Transparent;
            chartArea.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            chartArea.AxisX.ScrollBar.Size = 15;
            chartArea.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // The area fills Y 7 to 87 percent, under the 1 to 6 percent title band. The legend is
            // docked at the bottom.
            chartArea.Position.Auto = false;
            chartArea.Position.Height = 80;
            chartArea.Position.Width = 98;
            chartArea.Position.X = 1;
            chartArea.Position.Y = 7;
            chartControl.ChartAreas.Add(chartArea);

            //
            // legend
            //
            legend.Alignment = System.Drawing.StringAlignment.Near;
            // The legend keeps a fixed 10 point font, slightly larger than the trend chart's 9
            // point legend.
            legend.IsTextAutoFit = false;
            legend.BackColor = System.Drawing.Color.Transparent;
            legend.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            legend.BorderColor = System.Drawing.Color.Black;
            legend.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend.Font = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            legend.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend.Name = "Default";
            chartControl.Legends.Add(legend);

            //
            // title
            //
            title1.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
            title1.Font = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            string title = String.Empty;
            title1.Text = title;
            title1.Position.Auto = false;
            title1.Position.Height = 5;
            title1.Position.Width = 94;
            title1.Position.X = 1;
            title1.Position.Y = 1;
            chartControl.Titles.Add(title1);

            // Set up x-axis
            DateTime startTime = new DateTime(2010, 1, 1);
            // The axis runs from midnight of a fixed reference day to midnight of the next, a span
            // of 1.0 in OADate units. Any points plotted on this chart must be placed on this same
            // day to fall inside the axis.
            DateTime endTime = new DateTime(2010, 1, 1) + TimeSpan.FromDays(1);
            chartArea.AxisX.Minimum = startTime.ToOADate();
            chartArea.AxisX.Maximum = endTime.ToOADate();

            // Creates 25 labels, hour 0 through hour 24, each spanning half an hour either side of
            // its hour so the text centres under the tick. For i = 3 the label runs from 02:30 to
            // 03:30 of the reference day and carries the time string for 3 hours. The first and
            // last labels reach half an hour past the axis ends.
            for (int i = 0; i < 25; ++i)
            {
                DateTime center = new DateTime(2010, 1, 1) + TimeSpan.FromHours(i - .5);
                DateTime next = new DateTime(2010, 1, 1) + TimeSpan.FromHours(i + 1 - .5);
                // Row 0 places the label in the first label row next to the axis. LineSideMark
                // draws a line with side marks across the label's span.
                CustomLabel label = new CustomLabel(center.ToOADate(), next.ToOADate(), Pridanor.Common.Data.TimeOfDayRange.ConvertToTimeString(TimeSpan.FromHours(i)).Replace(" ", Environment.NewLine), 0, LabelMarkStyle.LineSideMark);
                chartArea.AxisX.CustomLabels.Add(label);
            }

            // Applied before EndInit. It blanks all but every third label at once, so only hours
            // 0, 3 up to 24 show text.
            ApplyDisplayChangesToHourlyTrendChart(chartControl);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// Reapplies unit settings, legend texts, tooltips and label thinning to a chart from
        /// CreateHourlyStatsModalDayChart. A null chart is ignored. Series are taken by position: 0
        /// is the candlestick, 1 the mean and 2 the median, matching the order they are added.
        /// Inserting a series earlier would hand each series the wrong text.
        /// </summary>
        public static void ApplyDisplayChangesToHourlyStatsChart(Chart chart)
        {
            if (chart != null)
            {
                ChartArea chartArea = chart.ChartAreas[0];

                Series lqSeries = chart.Series[0];
                Series mSeries = chart.Series[1];
                Series mdSeries = chart.Series[2];

                if (Program.IsDisplayMMolUnits)
                {
                    chartArea.AxisY.Minimum = 1.8;
                    chartArea.AxisY.Maximum = 22.5;
                    chartArea.AxisY.Interval = 3;
                    chartArea.AxisY.IntervalOffset = 1.2;
                    chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);
                    chartArea.AxisY.LabelStyle.Format = "N1";
                }
                else
                {
                    chartArea.AxisY.Minimum = 35;
                    chartArea.AxisY.Maximum = 405;
                    chartArea.AxisY.Interval = 50;
                    chartArea.AxisY.IntervalOffset = 15;
                    chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
                    chartArea.AxisY.LabelStyle.Format = "N0";
                }

                lqSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.HourlyStatisticsChart_SeriesLegend);
                mSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Average);
                mdSeries.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Median);

                // Tooltips show the point's Y value after the localized name, with two decimals in
                // mmol/L and one in mg/dL. A mean of 7.456 shows as 7.46, and one of 134.24 as
                // 134.2. The candlestick series gets no tooltip here.
                mSeries.ToolTip = Program.IsDisplayMMolUnits ? Program.ResourceLookup(ResourceKeyTypes.Common_Average) + " #VAL{0.00}" : Program.ResourceLookup(ResourceKeyTypes.Common_Average) + " #VAL{0.0}";
                mdSeries.ToolTip = Program.IsDisplayMMolUnits ? Program.ResourceLookup(ResourceKeyTypes.Common_Median) + " #VAL{0.00}" : Program.ResourceLookup(ResourceKeyTypes.Common_Median) + " #VAL{0.0}";

                // The same every-third rule as the hourly trend chart. Here the 25 labels sit on a
                // plain numeric hour axis.
                int i = 0;
                foreach (CustomLabel label in chartArea.AxisX.CustomLabels)
                {
                    if (i % 3 == 0)
                    {
                        label.Text = Pridanor.Common.Data.TimeOfDayRange.ConvertToTimeString(TimeSpan.FromHours(i)).Replace(" ", Environment.NewLine);
                    }
                    else
                    {
                        label.Text = String.Empty;
                    }

                    ++i;
                }
            }
        }

        /// <summary>
        /// Builds the hourly statistics chart: one numeric X axis from 0 to 24 hours, a four-value
        /// candlestick series, a mean line and median points, plus a bottom legend and an empty
        /// title. The series are added in the order ApplyDisplayChangesToHourlyStatsChart indexes
        /// them, and that method runs before EndInit.
        /// </summary>
        public static Chart CreateHourlyStatsModalDayChart()
        {
            Chart chartControl = new Chart();

            ChartArea chartArea = new ChartArea();
            Legend legend = new Legend();
            Title title1 = new Title();

            Series lqSeries = new Series();
            Series mSeries = new Series();
            Series mdSeries = new Series();

            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            chartControl.Size = new System.Drawing.Size(1000, 600);
            chartControl.TabIndex = 3;
            //
            // Chart
            //
            chartControl.Location = new System.Drawing.Point(24, 196);
            chartControl.Name = "m_hourlyChart";
            chartControl.IsSoftShadows = false;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.EarthTones;
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            //
            // chartArea
            //
            chartArea.AxisY.IsStartedFromZero = false;
            chartArea.Name = "Default";
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea.InnerPlotPosition.Auto = true;
            chartArea.AxisX.Interval = 1;
            // IntervalType is Auto because X is a plain number of hours here, not a date. Interval
            // 1 gives one tick and one dashed gridline per hour.
            chartArea.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.IsStartedFromZero = true;
            chartArea.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.StaggeredLabels;
            chartArea.AxisX.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisX.LabelStyle.IsEndLabelVisible = true;
            chartArea.AxisX.LabelStyle.TruncatedLabels = true;
            chartArea.AxisX.LabelStyle.IsStaggered = false;
            chartArea.AxisX.LabelStyle.Interval = 1;
            chartArea.AxisX.LabelStyle.IntervalOffset = 0;
            chartArea.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.LineColor = System.Drawing.Color.Black;
            chartArea.AxisX.MajorTickMark.LineWidth = 2;
            chartArea.AxisX.MajorTickMark.Interval = 1;
            chartArea.AxisX.MajorTickMark.IntervalOffset = 0;
            chartArea.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.Size = 1;
            chartArea.AxisX.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.AcrossAxis;
            chartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea.AxisX.MajorGrid.Interval = 1;
            chartArea.AxisX.MajorGrid.IntervalOffset = 0;
            chartArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightSteelBlue);
            chartArea.AxisY.MajorGrid.Enabled = true;
            chartArea.AxisX.ScrollBar.BackColor = System.Drawing.Color.Transparent;
            chartArea.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            chartArea.AxisX.ScrollBar.Size = 15;
            chartArea.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.Position.Auto = false;
            chartArea.Position.Height = 80;
            chartArea.Position.Width = 98;
            chartArea.Position.X = 1;
            chartArea.Position.Y = 7;
            chartControl.ChartAreas.Add(chartArea);

            //
            // legend
            //
            legend.Alignment = System.Drawing.StringAlignment.Near;
            legend.IsTextAutoFit = false;
            legend.BackColor = System.Drawing.Color.Transparent;
            legend.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            legend.BorderColor = System.Drawing.Color.Black;
            legend.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend.Font = new Font(ChartFontName, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            legend.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend.Name = "Default";
            chartControl.Legends.Add(legend);

            //
            // title
            //
            title1.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
            title1.Font = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            string title = String.Empty;
            title1.Text = title;
            title1.Position.Auto = false;
            title1.Position.Height = 5;
            title1.Position.Width = 94;
            title1.Position.X = 1;
            title1.Position.Y = 1;
            chartControl.Titles.Add(title1);

            //
            // Low and High series
            //
            lqSeries.BorderColor = System.Drawing.Color.Black;
            lqSeries.BorderWidth = 1;
            lqSeries.ChartType = SeriesChartType.Candlestick;
            lqSeries.Color = System.Drawing.Color.Blue;
            // Caps each candle at 8 pixels wide, draws open and close as a candlestick body,
            // labels points with their High value and fills rising candles with a pale blue.
            // PointWidth 1 lets a candle use a full interval before the pixel cap applies.
            lqSeries.CustomProperties = "MaxPixelPointWidth=8, OpenCloseStyle=CandleStick, LabelValueType=High, PointWidth=1, PriceUpColor=#C0C0FF";
            lqSeries.Name = "Min/Max/Quartiles";
            // Each point needs four Y values, which the candlestick type reads in the order high,
            // low, open, close. Data added to this series must supply all four in that order.
            lqSeries.YValuesPerPoint = 4;
            chartControl.Series.Add(lqSeries);

            //
            // Mean series
            //
            mSeries.BorderColor = System.Drawing.Color.Black;
            mSeries.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            mSeries.BorderWidth = 1;
            // The mean is drawn as a dark cyan line through the hourly points, with large diamond
            // markers in a light red. The median, added next, shows only small yellow diamonds.
            mSeries.ChartType = SeriesChartType.Line;
            mSeries.Color = System.Drawing.Color.DarkCyan;
            mSeries.MarkerColor = System.Drawing.Color.FromArgb(255, 128, 128);
            mSeries.MarkerSize = 14;
            mSeries.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Diamond;
            mSeries.Name = "Mean";
            // Empty points get no border width, so a missing hour leaves a gap in the mean line
            // rather than a joining segment.
            mSeries.EmptyPointStyle.BorderWidth = 0;
            mSeries.EmptyPointStyle.BorderDashStyle = ChartDashStyle.NotSet;
            chartControl.Series.Add(mSeries);

            //
            // Median series
            //
            mdSeries.ChartType = SeriesChartType.FastPoint;
            mdSeries.MarkerBorderColor = System.Drawing.Color.Black;
            mdSeries.MarkerColor = System.Drawing.Color.Yellow;
            mdSeries.MarkerSize = 6;
            mdSeries.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Diamond;
            mdSeries.Name = "Median";
            mdSeries.EmptyPointStyle.BorderWidth = 0;
            mdSeries.EmptyPointStyle.BorderDashStyle = ChartDashStyle.NotSet;
            mdSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            chartControl.Series.Add(mdSeries);

            // Set up x-axis
            chartArea.AxisX.Minimum = (double)0;
            chartArea.AxisX.Maximum = (double)24;
            // X runs 0 to 24 as plain hours, and label i spans i - 0.5 to i + 0.5. The label for
            // hour 5 covers 4.5 to 5.5 and centres on tick 5. Hour 0's label begins at -0.5 and
            // hour 24's ends at 24.5, each half outside the axis.
            for (int i = 0; i < 25; ++i)
            {
                CustomLabel label = new CustomLabel(i - .5, i + 1 - .5, Pridanor.Common.Data.TimeOfDayRange.ConvertToTimeString(TimeSpan.FromHours(i)).Replace(" ", Environment.NewLine), 0, LabelMarkStyle.LineSideMark);
                chartArea.AxisX.CustomLabels.Add(label);
            }

            // Runs before EndInit with the three series in place, so indexes 0, 1 and 2 exist when
            // the Apply method reads them.
            ApplyDisplayChangesToHourlyStatsChart(chartControl);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// The parameterless form always builds the 3D histogram.
        /// </summary>
        public static Chart CreateHistogramChart()
        {
            return CreateHistogramChart(true);
        }

        /// <summary>
        /// Reapplies localized and unit-dependent text to a chart from CreateHistogramChart and
        /// rebuilds one X axis label per entry in histogramRanges. A null chart is ignored.
        /// histogramRanges is read without a check, so it must not be null whenever chart is not.
        /// </summary>
        public static void ApplyDisplayChangesToHistogramChart(Chart chart, List<GlucoseRange> histogramRanges)
        {
            if (chart != null)
            {
                // Legends[0] is the only legend. Its title names the glucose ranges followed by
                // the unit in brackets.
                Legend legend = chart.Legends[0];

                if (Program.IsDisplayMMolUnits)
                {
                    legend.Title = String.Format("{0} ({1})", Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseRanges), Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter));
                }
                else
                {
                    legend.Title = String.Format("{0} ({1})", Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseRanges), Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter));
                }

                // The histogram series is plotted on the secondary Y axis, so the percentage title
                // goes on AxisY2.
                chart.ChartAreas[0].AxisY2.Title = Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_PercentageGlucoseRanges);

                // legend customitems don't support dynamic resource switching, so handle them here
                chart.Legends[0].CustomItems[0].Name = Program.ResourceLookup(ResourceKeyTypes.Common_Low);
                // Custom items 0, 1 and 2 follow the order CreateHistogramChart adds the low,
                // target and high swatches. Each item's Name is the text the legend shows beside
                // its colour.
                chart.Legends[0].CustomItems[1].Name = Program.ResourceLookup(ResourceKeyTypes.Common_Target);
                chart.Legends[0].CustomItems[2].Name = Program.ResourceLookup(ResourceKeyTypes.Common_High);
                // Titles[0] is the chart's only title. CreateHistogramChart gives it the same
                // text.
                chart.Titles[0].Text = Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_GlucoseStatistics);

                // Cleared first, so repeated calls, or a range list of a different length, leave
                // no labels from an earlier call.
                chart.ChartAreas["Default"].AxisX.CustomLabels.Clear();

                // Label i spans i to i + 1, one axis unit per range. The range text gets a line
                // break after its dash: 70 - 80 would show as 70 - above 80. An empty list leaves
                // the axis with no custom labels.
                for (int i = 0; i < histogramRanges.Count; ++i)
                {
                    CustomLabel label = new CustomLabel(i, i + 1, histogramRanges[i].ShortDisplay.Replace("- ", "-" + Environment.NewLine), 0, LabelMarkStyle.LineSideMark);
                    chart.ChartAreas["Default"].AxisX.CustomLabels.Add(label);
                }
            }
        }

        /// <summary>
        /// Builds the glucose histogram: one area with 3D optional, a single value-labelled series
        /// on the secondary Y axis hidden from the legend, and a legend whose entries are three
        /// custom colour swatches for low, target and high. Custom X labels are filled from
        /// GlucoseRange.GenerateFineHistogramGlucoseRangeList through
        /// ApplyDisplayChangesToHistogramChart before EndInit.
        /// </summary>
        public static Chart CreateHistogramChart(bool is3D)
        {
            Chart chartControl = new Chart();

            ChartArea chartArea = new ChartArea();
            Legend chartLegend = new Legend();
            Title title1 = new Title();
            Series seriesResultHist = new Series();

            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            chartControl.Size = new System.Drawing.Size(940, 507);
            chartControl.TabIndex = 3;
            chartControl.Text = "MicrosoftChart";
            //
            // Chart
            //
            chartControl.Location = new System.Drawing.Point(24, 196);
            chartControl.Name = "Chart";
            chartControl.IsSoftShadows = true;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Pastel;
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            //
            // Primary chart area
            //
            chartArea.BackColor = System.Drawing.Color.Lavender;
            // Area border and axis lines use a dark gray at alpha 120, so they show as soft
            // translucent lines over the lavender background.
            chartArea.BorderColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea.Name = "Default";
            chartArea.ShadowOffset = 2;
            chartArea.Area3DStyle.IsClustered = true;
            // is3D switches 3D rendering here and, further down, whether the legend swatches are
            // hatched. The rest of the layout is the same either way.
            chartArea.Area3DStyle.Enable3D = is3D;
            chartArea.Area3DStyle.LightStyle = System.Windows.Forms.DataVisualization.Charting.LightStyle.Realistic;
            chartArea.Area3DStyle.WallWidth = 4;
            chartArea.Area3DStyle.Inclination = 8;
            chartArea.Area3DStyle.Rotation = 10;
            chartArea.AxisX.Interval = 1;
            chartArea.AxisX.LabelStyle.Interval = 1;
            // X labels and the major grid are both offset by half a unit. With Interval 1 they
            // fall half an interval away from the whole-number positions, between neighbouring
            // bars.
            chartArea.AxisX.LabelStyle.IntervalOffset = 0.5D;
            chartArea.AxisX.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Number;
            chartArea.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Number;
            chartArea.AxisX.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea.AxisX.MajorGrid.Interval = 1;
            chartArea.AxisX.MajorGrid.IntervalOffset = 0.5D;
            chartArea.AxisX.MajorGrid.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorGrid.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            chartArea.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea.AxisX.MajorTickMark.Interval = 1;
            chartArea.AxisX.MajorTickMark.IntervalOffset = 0;
            chartArea.AxisX.MajorTickMark.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.TitleFont = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisX.TitleAlignment = System.Drawing.StringAlignment.Near;
            chartArea.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.IncreaseFont | LabelAutoFitStyles.DecreaseFont | LabelAutoFitStyles.WordWrap;
            // A secondary X axis is switched on with a fixed 25 to 415 scale but no labels, grid
            // lines or ticks.
            chartArea.AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            chartArea.AxisX2.LabelStyle.Enabled = false;
            chartArea.AxisX2.MajorGrid.Enabled = false;
            chartArea.AxisX2.MajorTickMark.Enabled = false;
            chartArea.AxisX2.Maximum = 415;
            chartArea.AxisX2.Minimum = 25;
            // The secondary Y axis, which the series uses, labels every 5 units, with major grid
            // lines every 10 and minor grid lines every 5 in a lighter blue.
            chartArea.AxisY2.Interval = 5;
            chartArea.AxisY2.LabelStyle.IntervalOffset = 0;
            chartArea.AxisY2.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisY2.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisY2.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea.AxisY2.MajorGrid.Interval = 10;
            chartArea.AxisY2.MajorGrid.IntervalOffset = 0;
            chartArea.AxisY2.MajorGrid.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisY2.MajorGrid.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisY2.MajorGrid.LineColor = System.Drawing.Color.SteelBlue;
            chartArea.AxisY2.MajorTickMark.Interval = 0;
            chartArea.AxisY2.MajorTickMark.IntervalOffset = 0;
            chartArea.AxisY2.MajorTickMark.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisY2.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisY2.MinorGrid.Enabled = true;
            chartArea.AxisY2.MinorGrid.Interval = 5;
            chartArea.AxisY2.MinorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea.AxisY2.TitleFont = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartControl.ChartAreas.Add(chartArea);

            //
            // Legend
            //
            chartLegend.Alignment = System.Drawing.StringAlignment.Near;
            chartLegend.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            chartLegend.BackColor = System.Drawing.Color.Transparent;
            chartLegend.BorderColor = System.Drawing.Color.Transparent;
            chartLegend.Enabled = true;
            chartLegend.Name = "Default";
            chartLegend.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            chartLegend.TitleAlignment = System.Drawing.StringAlignment.Near;
            chartLegend.TitleSeparator = System.Windows.Forms.DataVisualization.Charting.LegendSeparatorStyle.Line;
            chartLegend.TitleFont = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartLegend.Font = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartControl.Legends.Add(chartLegend);

            // Three custom items, low, target and high in that order, are the legend's only
            // entries, since the data series is hidden from it.
            // ApplyDisplayChangesToHistogramChart names them by these indexes. Their colours come
            // from Program, the same ones SetWedgesOnPieChart gives the pie wedges.
            LegendItem lowItem = new LegendItem();
            lowItem.Color = Program.ColorGlucoseTargetLow;
            lowItem.ImageStyle = LegendImageStyle.Rectangle;
            chartLegend.CustomItems.Add(lowItem);

            LegendItem targetItem = new LegendItem();
            targetItem.Color = Program.ColorGlucoseTargetLight;
            targetItem.ImageStyle = LegendImageStyle.Rectangle;
            chartLegend.CustomItems.Add(targetItem);

            LegendItem highItem = new LegendItem();
            highItem.Color = Program.ColorGlucoseTargetHigh;
            highItem.ImageStyle = LegendImageStyle.Rectangle;
            chartLegend.CustomItems.Add(highItem);

            // Hatching is added only in 2D, using the same patterns SetWedgesOnPieChart gives the
            // low (Trellis) and high (LightUpwardDiagonal) wedges, so swatches and wedges look
            // alike.
            if (!is3D)
            {
                lowItem.BackHatchStyle = ChartHatchStyle.Trellis;
                highItem.BackHatchStyle = ChartHatchStyle.LightUpwardDiagonal;
            }

            //
            // seriesResultHist
            //
            seriesResultHist.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            // Value labels go above each bar and bars are drawn as cylinders. EmptyPointValue=Zero
            // treats empty points as zero, and the empty point style keeps its value label, so a
            // range with no data still shows a 0.
            seriesResultHist.CustomProperties = "LabelStyle=Top, DrawingStyle=Cylinder, EmptyPointValue=Zero";
            seriesResultHist.EmptyPointStyle.MarkerColor = System.Drawing.Color.FromArgb(0, 192, 192);
            seriesResultHist.EmptyPointStyle.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
            seriesResultHist.EmptyPointStyle.IsValueShownAsLabel = true;
            seriesResultHist.Name = "Glucose";
            seriesResultHist.IsValueShownAsLabel = true;
            // Plotted against AxisY2, the axis whose interval, grids and title are configured here
            // and in ApplyDisplayChangesToHistogramChart.
            seriesResultHist.YAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Secondary;
            seriesResultHist.IsVisibleInLegend = false;
            chartControl.Series.Add(seriesResultHist);

            title1.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
            title1.Font = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            // ApplyDisplayChangesToHistogramChart sets this same text again, so a language change
            // only reaches the title through that method.
            string title = Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_GlucoseStatistics);
            title1.Text = title;
            chartControl.Titles.Add(title1);

            // Ranges are generated here, so a new chart always starts with the fine range list.
            // Any later call to ApplyDisplayChangesToHistogramChart can rebuild the labels from
            // another list.
            ApplyDisplayChangesToHistogramChart(chartControl, GlucoseRange.GenerateFineHistogramGlucoseRangeList());

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// Builds a single 3D pie with one Wedges series, a placeholder title and a disabled
        /// legend. SetWedgesOnPieChart later fills the wedges and title through the names Wedges
        /// and Default. withBorder takes precedence: when it is true, withTransparentBackground is
        /// ignored. Otherwise the background is either transparent or plain light gray.
        /// </summary>
        public static Chart CreatePieChart(bool withBorder, bool withTransparentBackground)
        {
            Chart chartControl = new Chart();
            ChartArea chartArea1 = new ChartArea();
            Title title1 = new Title();
            Series wedgesSeries = new Series();
            Legend legend = new Legend();

            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            //
            // Chart Pie Chart
            //

            if (withBorder)
            {
                chartControl.BackSecondaryColor = System.Drawing.Color.LightSteelBlue;
                chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
                chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
                chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
                // The Emboss border skin frames the chart in steel blue. PageColor, at alpha 32,
                // colours the page area around that frame.
                chartControl.BorderSkin.BackColor = System.Drawing.Color.SteelBlue;
                chartControl.BorderSkin.BackSecondaryColor = System.Drawing.Color.Red;
                chartControl.BorderSkin.PageColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightSteelBlue);
                chartControl.BorderSkin.SkinStyle = System.Windows.Forms.DataVisualization.Charting.BorderSkinStyle.Emboss;
                chartControl.BorderSkin.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.Center;
            }
            else if (withTransparentBackground)
            {
                chartControl.BackColor = System.Drawing.Color.Transparent;
            }
            else
            {
                chartControl.BackColor = System.Drawing.Color.LightGray;
            }

            // Fixed 305 by 271 pixels. No Dock is set, so this size stays unless the control is
            // resized afterwards.
            chartControl.Size = new System.Drawing.Size(305, 271);
            chartControl.Name = "PieChart";
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Pastel;

            //
            // Primary chart area
            //
            chartArea1.Area3DStyle.Enable3D = true;
            // Tilts the 3D pie by 40 degrees with no rotation.
            chartArea1.Area3DStyle.Inclination = 40;
            chartArea1.Area3DStyle.Rotation = 0;
            chartArea1.AxisX.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea1.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea1.AxisX2.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea1.AxisY.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea1.AxisY.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea1.AxisY2.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea1.BackColor = System.Drawing.Color.Transparent;
            chartArea1.BorderColor = System.Drawing.Color.Transparent;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.Name = "Default";
            // The inner plot fills the whole area, and the area covers 4 to 96 percent on both
            // axes, so the pie takes almost the full chart.
            chartArea1.InnerPlotPosition.Auto = false;
            chartArea1.InnerPlotPosition.Height = 100;
            chartArea1.InnerPlotPosition.Width = 100;
            chartArea1.Position.Auto = false;
            chartArea1.Position.Height = 92;
            chartArea1.Position.Width = 92;
            chartArea1.Position.X = 4;
            chartArea1.Position.Y = 4;
            chartControl.ChartAreas.Add(chartArea1);

            //
            // Series - Wedges
            //
            wedgesSeries.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            wedgesSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;
            // The first wedge starts at 20 degrees. SetWedgesOnPieChart makes that first point the
            // exploded target wedge.
            wedgesSeries.CustomProperties = "PieStartAngle=20";
            wedgesSeries.Name = "Wedges";
            wedgesSeries.ShadowOffset = 2;
            wedgesSeries.IsValueShownAsLabel = true;
            chartControl.Series.Add(wedgesSeries);

            //
            // Title1
            //
            chartControl.TabIndex = 4;
            chartControl.Text = "chart2";
            title1.Font = new Font(ChartFontName, 8.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            // Placeholder text, shown until SetWedgesOnPieChart is called with a non-null title.
            title1.Text = "---";
            title1.Position.Auto = false;
            title1.Position.Height = 23;
            title1.Position.Width = 94;
            title1.Position.X = 3;
            title1.Position.Y = 1;
            chartControl.Titles.Add(title1);

            //
            // Legend
            //
            legend.Alignment = System.Drawing.StringAlignment.Center;
            legend.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Table;
            legend.BackColor = System.Drawing.Color.Transparent;
            legend.Name = "Default";
            // A legend exists but is disabled, so wedges are identified only by their value labels
            // and colours.
            legend.Enabled = false;
            chartControl.Legends.Add(legend);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// Uses the same names as CreatePieChart, the Wedges series and the Default title, so
        /// SetWedgesOnPieChart works on either. This pie is 2D, with a SoftEdge drawing style and
        /// no shadow. Without a border the background is always transparent, and the area keeps
        /// automatic positioning instead of the fixed 4 to 96 percent frame.
        /// </summary>
        public static Chart CreatePieChartNo3D(bool withBorder)
        {
            Chart chartControl = new Chart();
            ChartArea chartArea1 = new ChartArea();
            Title title1 = new Title();
            Series wedgesSeries = new Series();
            Legend legend = new Legend();

            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            //
            // Chart Pie Chart
            //

            if (withBorder)
            {
                chartControl.BackSecondaryColor = System.Drawing.Color.LightSteelBlue;
                chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
                chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
                chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
                chartControl.BorderSkin.BackColor = System.Drawing.Color.SteelBlue;
                chartControl.BorderSkin.BackSecondaryColor = System.Drawing.Color.Red;
                // The page colour here is opaque light steel blue, where CreatePieChart uses the
                // same colour at alpha 32.
                chartControl.BorderSkin.PageColor = System.Drawing.Color.LightSteelBlue;
                chartControl.BorderSkin.SkinStyle = System.Windows.Forms.DataVisualization.Charting.BorderSkinStyle.Emboss;
                chartControl.BorderSkin.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.Center;
            }
            else
            {
                chartControl.BackColor = System.Drawing.Color.Transparent;
            }

            chartControl.Size = new System.Drawing.Size(305, 271);
            chartControl.Name = "PieChart";
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Pastel;

            //
            // Primary chart area
            //
            chartArea1.Area3DStyle.Enable3D = false;
            chartArea1.Area3DStyle.Inclination = 40;
            chartArea1.Area3DStyle.Rotation = 0;
            chartArea1.AxisX.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea1.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea1.AxisX2.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea1.AxisY.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea1.AxisY.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea1.AxisY2.LineColor = System.Drawing.Color.FromArgb(120, 64, 64, 64);
            chartArea1.BackColor = System.Drawing.Color.Transparent;
            chartArea1.BorderColor = System.Drawing.Color.Transparent;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.Name = "Default";
            chartControl.ChartAreas.Add(chartArea1);

            //
            // Series
            //
            wedgesSeries.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            wedgesSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;
            wedgesSeries.CustomProperties = "PieStartAngle=20";
            // Set through the indexer after CustomProperties has been assigned, so PieDrawingStyle
            // is added alongside the PieStartAngle entry from the line before.
            wedgesSeries["PieDrawingStyle"] = "SoftEdge";
            wedgesSeries.Name = "Wedges";
            wedgesSeries.ShadowOffset = 0;
            wedgesSeries.IsValueShownAsLabel = true;
            chartControl.Series.Add(wedgesSeries);

            //
            // Title1
            //
            chartControl.TabIndex = 4;
            chartControl.Text = "chart2";
            title1.Font = new Font(ChartFontName, 8.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            title1.Text = "---";
            title1.Position.Auto = false;
            title1.Position.Height = 23;
            title1.Position.Width = 94;
            title1.Position.X = 3;
            title1.Position.Y = 1;
            chartControl.Titles.Add(title1);

            //
            // Legend
            //
            legend.Alignment = System.Drawing.StringAlignment.Center;
            legend.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Table;
            legend.BackColor = System.Drawing.Color.Transparent;
            legend.Name = "Default";
            legend.Enabled = false;
            chartControl.Legends.Add(legend);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// The two areas and the "Default" title are looked up by name, since Titles[0] is the first
        /// title added, "Period1".
        /// </summary>
        public static void ApplyDisplayChangesToSuccessDualPieChart(Chart chart)
        {
            if (chart != null)
            {
                // The Y label format follows the units: N1, one decimal, in mmol/L, otherwise
                // Program.FormatColumn. Both pie areas get the same format.
                chart.ChartAreas["glucoserange1"].AxisY.LabelStyle.Format = Program.IsDisplayMMolUnits ? "N1" : Program.FormatColumn;
                chart.ChartAreas["glucoserange2"].AxisY.LabelStyle.Format = Program.IsDisplayMMolUnits ? "N1" : Program.FormatColumn;
                chart.Titles["Default"].Text = Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseRange);
            }
        }

        /// <summary>
        /// Builds two 2D pies side by side in one chart, each with its own area, series and caption
        /// above it, plus a centred main title and a bottom table legend.
        /// ApplyDisplayChangesToSuccessDualPieChart depends on the area names glucoserange1 and
        /// glucoserange2 and on the title name Default.
        /// </summary>
        public static Chart CreateSuccessDualPieCharts()
        {
            Chart chartControl = new Chart();
            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            chartControl.Legends.Clear();
            chartControl.Size = new System.Drawing.Size(550, 300);
            chartControl.TabStop = false;
            chartControl.Name = "glucoserangechart";

            chartControl.IsSoftShadows = false;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.EarthTones;
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            ChartArea chartArea1 = new ChartArea();
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.Name = "glucoserange1";
            chartArea1.Position.Auto = false;
            // The left pie area covers X 3 to 43 and Y 13 to 73 percent. The right area mirrors it
            // at X 57 to 97, leaving a 14 percent gap in the middle.
            chartArea1.Position.Width = 40;
            chartArea1.Position.Height = 60;
            chartArea1.Position.X = 3;
            chartArea1.Position.Y = 13;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.InnerPlotPosition.Auto = true;
            chartArea1.Area3DStyle.Enable3D = false;
            chartArea1.BackColor = System.Drawing.Color.Transparent;
            chartArea1.BorderColor = System.Drawing.Color.Transparent;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont | LabelAutoFitStyles.StaggeredLabels;
            chartArea1.AxisX.MajorTickMark.Enabled = false;
            chartArea1.AxisX.MajorGrid.Enabled = false;
            chartArea1.AxisX.LabelStyle.Enabled = true;
            chartArea1.CursorX.IsUserEnabled = false;
            chartArea1.CursorX.IsUserSelectionEnabled = false;
            chartArea1.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea1.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.MajorGrid.Enabled = false;
            chartControl.ChartAreas.Add(chartArea1);

            ChartArea chartArea2 = new ChartArea();
            chartArea2.AxisY.IsStartedFromZero = false;
            chartArea2.Name = "glucoserange2";
            chartArea2.Position.Auto = false;
            chartArea2.Position.Width = 40;
            chartArea2.Position.Height = 60;
            chartArea2.Position.X = 57;
            chartArea2.Position.Y = 13;
            chartArea2.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea2.InnerPlotPosition.Auto = true;
            chartArea2.Area3DStyle.Enable3D = false;
            chartArea2.BackColor = System.Drawing.Color.Transparent;
            chartArea2.BorderColor = System.Drawing.Color.Transparent;
            chartArea2.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea2.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont | LabelAutoFitStyles.StaggeredLabels;
            chartArea2.AxisX.MajorTickMark.Enabled = false;
            chartArea2.AxisX.MajorGrid.Enabled = false;
            chartArea2.AxisX.LabelStyle.Enabled = true;
            chartArea2.CursorX.IsUserEnabled = false;
            chartArea2.CursorX.IsUserSelectionEnabled = false;
            chartArea2.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea2.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea2.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea2.AxisY.MajorGrid.Enabled = false;
            // Horizontal alignment with the left area keeps both plots at the same height and
            // size. Cursors are off on both areas, so only the layout part of the alignment has
            // any visible effect.
            chartArea2.AlignmentOrientation = AreaAlignmentOrientations.Horizontal;
            chartArea2.AlignWithChartArea = chartArea1.Name;
            chartArea2.AlignmentStyle = AreaAlignmentStyles.All;

            chartControl.ChartAreas.Add(chartArea2);

            Title title1 = new Title();
            title1.Font = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Period1";
            title1.Text = String.Empty;
            title1.Position.Auto = true;
            // Docked above its own area and outside it, so each period's caption sits over its
            // pie. The text starts empty.
            title1.DockedToChartArea = chartArea1.Name;
            title1.IsDockedInsideChartArea = false;
            title1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Top;
            chartControl.Titles.Add(title1);

            Title title2 = new Title();
            title2.Font = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title2.Name = "Period2";
            title2.Position.Auto = true;
            title2.DockedToChartArea = chartArea2.Name;
            title2.IsDockedInsideChartArea = false;
            title2.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Top;
            title2.Text = String.Empty;
            chartControl.Titles.Add(title2);

            Title ctitle1 = new Title();
            // Added third, after Period1 and Period2, so it is Titles[2]. It is centred at the top
            // above the two captions.
            ctitle1.Name = "Default";
            ctitle1.Font = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            ctitle1.Position.Auto = true;
            ctitle1.Text = Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseRange);
            ctitle1.Alignment = System.Drawing.ContentAlignment.TopCenter;
            chartControl.Titles.Add(ctitle1);

            Series series1 = new Series();
            series1.BorderColor = Color.FromArgb(64, 64, 64);
            series1.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            series1.Name = "period1";
            series1.ShadowOffset = 0;
            // X values are strings, one category per wedge. Y values are the wedge sizes, each
            // shown as a value label on its wedge.
            series1.XValueType = ChartValueType.String;
            series1.YValueType = ChartValueType.Double;
            series1.ChartArea = chartArea1.Name;
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;
            series1.IsValueShownAsLabel = true;
            series1["PieDrawingStyle"] = "SoftEdge";
            chartControl.Series.Add(series1);

            Series series2 = new Series();
            series2.BorderColor = Color.FromArgb(64, 64, 64);
            series2.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            series2.Name = "period2";
            series2.ShadowOffset = 0;
            series2.XValueType = ChartValueType.String;
            series2.YValueType = ChartValueType.Double;
            series2.ChartArea = chartArea2.Name;
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;
            series2.IsValueShownAsLabel = true;
            series2["PieDrawingStyle"] = "SoftEdge";
            // Only period1 feeds the legend. A pie adds one legend entry per point, so listing
            // both series would repeat every category.
            series2.IsVisibleInLegend = false;
            chartControl.Series.Add(series2);

            Legend legend1 = new Legend();
            legend1.Alignment = System.Drawing.StringAlignment.Center;
            legend1.IsTextAutoFit = false;
            legend1.BackColor = Color.Transparent;
            legend1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.NotSet; // don't show border
            legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend1.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            legend1.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Table;
            legend1.Name = "Default";
            chartControl.Legends.Add(legend1);

            ApplyDisplayChangesToSuccessDualPieChart(chartControl);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// Refreshes only the chart title. Titles[0] is the single title
        /// CreateSuccessKeyMetricsChart adds. A null chart is ignored.
        /// </summary>
        public static void ApplyDisplayChangesToSuccessKeyMetricsChart(Chart chart)
        {
            if (chart != null)
            {
                chart.Titles[0].Text = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_KeySuccessMetricsChartTitle);
            }
        }

        /// <summary>
        /// Builds a column chart with two series drawn side by side in one auto-positioned area,
        /// with hidden Y labels and ticks, category labels on X and a centred title. Both series
        /// are kept out of the legend, so the legend added at the end lists no series.
        /// </summary>
        public static Chart CreateSuccessKeyMetricsChart()
        {
            Chart chartControl = new Chart();
            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            chartControl.Legends.Clear();
            chartControl.Size = new System.Drawing.Size(550, 300);
            chartControl.TabStop = false;

            //
            // Chart
            //
            chartControl.Location = new System.Drawing.Point(24, 196);
            chartControl.Name = "m_engineeringChart";
            chartControl.IsSoftShadows = false;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.EarthTones;
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            ChartArea chartArea = new ChartArea();
            chartArea.AxisY.IsStartedFromZero = false;
            chartArea.Name = "KeySuccessMetrics";
            chartArea.Position.Auto = true;
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea.InnerPlotPosition.Auto = true;
            chartArea.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.StaggeredLabels;
            chartArea.AxisX.MajorTickMark.Enabled = false;
            chartArea.AxisX.MajorGrid.Enabled = false;
            chartArea.AxisX.LabelStyle.Enabled = true;
            chartArea.AxisX.LabelStyle.Font = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.CursorX.IsUserEnabled = false;
            chartArea.CursorX.IsUserSelectionEnabled = false;
            // IsStartedFromZero was set false a few lines above. This later true is the value that
            // holds, so columns rise from zero.
            chartArea.AxisY.IsStartedFromZero = true;
            chartArea.AxisY.LabelStyle.Enabled = false;
            chartArea.AxisY.MajorTickMark.Enabled = false;
            chartArea.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisY.IsLabelAutoFit = true;
            chartArea.AxisY.TitleFont = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisY.MajorGrid.Enabled = false;
            chartControl.ChartAreas.Add(chartArea);

            Title title1 = new Title();
            title1.Alignment = System.Drawing.ContentAlignment.TopCenter;
            title1.Font = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            title1.Text = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_KeySuccessMetricsChartTitle);
            chartControl.Titles.Add(title1);

            Series series1 = new Series();
            // Translucent fills, red at alpha 90 for the first series and medium slate blue at
            // alpha 80 for the second, keep overlapping gridlines and labels visible.
            // LabelStyle=Bottom sets where each point's label is placed.
            series1.Color = Color.FromArgb(90, Color.Red);
            series1.CustomProperties = "LabelStyle=Bottom";
            series1.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            series1.Name = "KeySuccessPeriod1";
            series1.ShadowOffset = 0;
            series1.XValueType = ChartValueType.String;
            series1.YValueType = ChartValueType.Double;
            series1.ChartArea = chartArea.Name;
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column;
            series1.IsVisibleInLegend = false;
            chartControl.Series.Add(series1);

            Series series2 = new Series();
            series2.Color = Color.FromArgb(80, Color.MediumSlateBlue);
            series2.CustomProperties = "LabelStyle=Bottom";
            series2.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            series2.Name = "KeySuccessPeriod2";
            series2.ShadowOffset = 0;
            series2.XValueType = ChartValueType.String;
            series2.YValueType = ChartValueType.Double;
            series2.ChartArea = chartArea.Name;
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column;
            series2.IsVisibleInLegend = false;
            chartControl.Series.Add(series2);

            Legend legend1 = new Legend();
            legend1.Alignment = System.Drawing.StringAlignment.Near;
            legend1.IsTextAutoFit = false;
            legend1.BackColor = System.Drawing.Color.Transparent;
            legend1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend1.Font = new Font(ChartFontName, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            legend1.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend1.Name = "Default";
            chartControl.Legends.Add(legend1);

            ApplyDisplayChangesToSuccessKeyMetricsChart(chartControl);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// Reapplies the unit-dependent Y axis, tooltips, label formats, title and hour-label
        /// thinning to a chart from CreateSuccessHourlyAveragesChart. A null chart is ignored. The
        /// area is taken as index 0 and the two series by the names Mean and Mean2.
        /// </summary>
        public static void ApplyDisplayChangesToSuccessAverageHourlyChart(Chart chart)
        {
            if (chart != null)
            {
                ChartArea chartArea = chart.ChartAreas[0];

                // A wider range than the other glucose charts. In mmol/L the axis runs 1 to 23,
                // with labels from 1 + 2 = 3 and then every 3 up to 21. In mg/dL it runs 20 to
                // 421, with labels from 20 + 30 = 50 and then every 50 up to 400.
                if (Program.IsDisplayMMolUnits)
                {
                    chartArea.AxisY.Minimum = 1;
                    chartArea.AxisY.Maximum = 23;
                    chartArea.AxisY.Interval = 3;
                    chartArea.AxisY.IntervalOffset = 2;
                    chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);
                    chartArea.AxisY.LabelStyle.Format = "N1";
                }
                else
                {
                    chartArea.AxisY.Minimum = 20;
                    chartArea.AxisY.Maximum = 421;
                    chartArea.AxisY.Interval = 50;
                    chartArea.AxisY.IntervalOffset = 30;
                    chartArea.AxisY.Title = chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
                    chartArea.AxisY.LabelStyle.Format = Program.FormatColumn;
                }

                Series series1 = chart.Series["Mean"];
                Series series2 = chart.Series["Mean2"];

                // The tooltip format is built from the precision setting for the current units.
                // With a precision of 1 it ends #VAL{N1}, and a value of 6.24 shows as 6.2. Point
                // labels use the matching column format.
                series1.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_Average) + " #VAL{N" + (Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision.ToString() : Program.StatsPrecision.ToString()) + "}";
                series1.LabelFormat = Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn;

                series2.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_Average) + " #VAL{N" + (Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision.ToString() : Program.StatsPrecision.ToString()) + "}";
                series2.LabelFormat = Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn;

                // Titles[0] is the only title. It is created with no text and gets its text here.
                chart.Titles[0].Text = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_AverageGlucoseValuesChartTitle);
                int i = 0;
                // The same every-third rule over the 25 hour labels: hours 0, 3 up to 24 keep
                // text, and the other 16 are blanked.
                foreach (var label in chartArea.AxisX.CustomLabels)
                {
                    if (i % 3 == 0)
                    {
                        label.Text = Pridanor.Common.Data.TimeOfDayRange.ConvertToTimeString(TimeSpan.FromHours(i)).Replace(" ", Environment.NewLine);
                    }
                    else
                    {
                        label.Text = String.Empty;
                    }

                    ++i;
                }
            }
        }

        /// <summary>
        /// Builds the hourly averages chart: one auto-positioned area with X from 0 to 24 hours,
        /// two line series named Mean and Mean2, a bottom legend and a top title.
        /// ApplyDisplayChangesToSuccessAverageHourlyChart fills in the title text before EndInit.
        /// </summary>
        public static Chart CreateSuccessHourlyAveragesChart()
        {
            Chart chartControl = new Chart();

            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            chartControl.Size = new System.Drawing.Size(940, 400);
            chartControl.TabIndex = 3;
            chartControl.Text = "Hourly Chart";

            //
            // Chart
            //
            chartControl.Location = new System.Drawing.Point(24, 196);
            chartControl.Name = "m_hourlyChart";
            chartControl.IsSoftShadows = false;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.EarthTones;
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            // No name is set on this area. The Apply method reaches it by index 0.
            ChartArea chartArea = new ChartArea();
            chartArea.AxisY.IsStartedFromZero = false;
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea.InnerPlotPosition.Auto = true;
            chartArea.AxisX.Interval = 1;
            chartArea.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.IsStartedFromZero = true;
            chartArea.AxisX.LabelStyle.Enabled = true;
            chartArea.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont | LabelAutoFitStyles.StaggeredLabels;
            chartArea.AxisX.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisX.LabelStyle.IsEndLabelVisible = true;
            chartArea.AxisX.LabelStyle.TruncatedLabels = true;
            chartArea.AxisX.LabelStyle.IsStaggered = false;
            chartArea.AxisX.LabelStyle.Interval = 1;
            chartArea.AxisX.LabelStyle.IntervalOffset = 0;
            chartArea.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.LineColor = System.Drawing.Color.Black;
            chartArea.AxisX.MajorTickMark.LineWidth = 2;
            chartArea.AxisX.MajorTickMark.Interval = 1;
            chartArea.AxisX.MajorTickMark.IntervalOffset = 0;
            chartArea.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea.AxisX.MajorTickMark.Size = 1;
            chartArea.AxisX.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.AcrossAxis;
            chartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea.AxisX.MajorGrid.Interval = 1;
            chartArea.AxisX.MajorGrid.IntervalOffset = 0;
            chartArea.AxisX.ScrollBar.BackColor = System.Drawing.Color.Transparent;
            chartArea.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            chartArea.AxisX.ScrollBar.Size = 15;
            chartArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea.AxisY.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea.AxisY.MajorGrid.Enabled = false;
            // FixedCount keeps the number of Y intervals fixed as the chart is resized.
            chartArea.AxisY.IntervalAutoMode = IntervalAutoMode.FixedCount;
            chartArea.Position.Auto = true;
            chartControl.ChartAreas.Add(chartArea);

            Legend legend1 = new Legend();
            legend1.Alignment = System.Drawing.StringAlignment.Near;
            legend1.IsTextAutoFit = false;
            legend1.BackColor = System.Drawing.Color.Transparent;
            legend1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            legend1.BorderColor = System.Drawing.Color.Black;
            legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend1.Font = new Font(ChartFontName, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            legend1.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend1.Name = "Default";
            chartControl.Legends.Add(legend1);

            Title title1 = new Title();
            title1.Alignment = System.Drawing.ContentAlignment.TopCenter;
            title1.Font = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            title1.Position.Auto = true;
            chartControl.Titles.Add(title1);

            Series series1 = new Series();
            series1.BorderColor = Color.DarkRed;
            series1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            series1.BorderWidth = 1;
            series1.ChartType = SeriesChartType.Line;
            series1.Color = Color.DarkRed;
            series1.MarkerColor = Color.Red;
            series1.MarkerBorderColor = Color.DarkRed;
            series1.MarkerSize = 7;
            series1.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
            series1.Name = "Mean";
            series1.EmptyPointStyle.BorderWidth = 0;
            series1.EmptyPointStyle.BorderDashStyle = ChartDashStyle.NotSet;
            // Point labels are drawn in the line's own dark red.
            series1.LabelForeColor = series1.Color;
            // Legend text is left empty here, and ApplyDisplayChangesToSuccessAverageHourlyChart
            // does not set it.
            series1.LegendText = string.Empty;
            series1.IsVisibleInLegend = true;
            chartControl.Series.Add(series1);

            Series series2 = new Series();
            series2.BorderColor = Color.DarkSlateBlue;
            series2.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            series2.BorderWidth = 1;
            series2.ChartType = SeriesChartType.Line;
            series2.Color = Color.DarkSlateBlue;
            series2.MarkerColor = Color.LightSteelBlue;
            series2.MarkerBorderColor = Color.DarkSlateBlue;
            series2.MarkerSize = 7;
            series2.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Triangle;
            series2.Name = "Mean2";
            series2.EmptyPointStyle.BorderWidth = 0;
            series2.EmptyPointStyle.BorderDashStyle = ChartDashStyle.NotSet;
            series2.LegendText = string.Empty;
            series2.IsVisibleInLegend = true;
            chartControl.Series.Add(series2);

            // Set up x-axis
            chartArea.AxisX.Minimum = (double)0;
            // The same numeric hour axis and half-hour label spans as
            // CreateHourlyStatsModalDayChart. The label for hour 12 covers 11.5 to 12.5.
            chartArea.AxisX.Maximum = (double)24;
            for (int i = 0; i < 25; ++i)
            {
                CustomLabel label = new CustomLabel(i - .5, i + 1 - .5, Pridanor.Common.Data.TimeOfDayRange.ConvertToTimeString(TimeSpan.FromHours(i)).Replace(" ", Environment.NewLine), 0, LabelMarkStyle.LineSideMark);
                chartArea.AxisX.CustomLabels.Add(label);
            }

            ApplyDisplayChangesToSuccessAverageHourlyChart(chartControl);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// Replaces the wedges of a pie from CreatePieChart or CreatePieChartNo3D with three
        /// fractions, given in the order target, low, high. A null title leaves the current title
        /// alone. Points are always cleared first, so a list without exactly three values leaves an
        /// empty pie. pieStats itself must not be null.
        /// </summary>
        public static void SetWedgesOnPieChart(Chart pieChart, string title, List<double> pieStats)
        {
            if (title != null)
            {
                pieChart.Titles["Default"].Text = title;
            }

            Series wedges = pieChart.Series["Wedges"];
            wedges.Points.Clear();

            if (pieStats.Count == 3)
            {
                foreach (double d in pieStats)
                {
                    double d2 = d;
                    // Each fraction becomes a percentage rounded to Program.StatsPrecision
                    // decimals. With a precision of 1, 0.4567 becomes 45.67 and rounds to 45.7.
                    double val = Math.Round(d2 * 100.0, Program.StatsPrecision);
                    // X is 0 for every point. A pie sizes its wedges from Y alone and keeps them
                    // in the order they are added.
                    DataPoint point = new DataPoint(0.0, (double)val);
                    wedges.Points.Add(point);
                }

                if (wedges.Points.Count == 3)
                {
                    // Point 0, the exploded wedge, takes the light target colour with no hatch.
                    // Points 1 and 2 take the low and high colours with Trellis and
                    // LightUpwardDiagonal hatches, matching the 2D histogram swatches.
                    // FromArgb(255, ...) makes each colour fully opaque, whatever alpha the
                    // Program colour has.
                    wedges.Points[0].CustomProperties = "Exploded=True";
                    wedges.Points[0].Color = Color.FromArgb(255, Program.ColorGlucoseTargetLight);
                    wedges.Points[0].BackHatchStyle = ChartHatchStyle.None;

                    wedges.Points[1].Color = Color.FromArgb(255, Program.ColorGlucoseTargetLow);
                    wedges.Points[1].BackHatchStyle = ChartHatchStyle.Trellis;

                    wedges.Points[2].Color = Color.FromArgb(255, Program.ColorGlucoseTargetHigh);
                    wedges.Points[2].BackHatchStyle = ChartHatchStyle.LightUpwardDiagonal;
                }
            }
        }

        /// <summary>
        /// Projects each SensorStats to its PercentageOfTotal in list order, so the list must be
        /// ordered target, low, high. Select throws ArgumentNullException if pieStats is null.
        /// </summary>
        public static void SetWedgesOnPieChart(Chart pieChart, string title, List<SensorStats> pieStats)
        {
            var pieStats2 = pieStats.Select(stat => stat.PercentageOfTotal).ToList();

            SetWedgesOnPieChart(pieChart, title, pieStats2);
        }

        /// <summary>
        /// Reapplies the unit-dependent Y axis to the main area (index 0, named Default), localized
        /// titles on the PatternHigh and PatternLow areas found by name, and the every-third label
        /// rule to the main area's 25 hour labels. A null chart is ignored.
        /// </summary>
        public static void ApplyDisplayChangesToPatternChart(Chart chart)
        {
            if (chart != null)
            {
                ChartArea chartArea = chart.ChartAreas[0];

                if (Program.IsDisplayMMolUnits)
                {
                    chartArea.AxisY.Minimum = 1.8;
                    chartArea.AxisY.Maximum = 22.5;
                    chartArea.AxisY.Interval = 3;
                    chartArea.AxisY.IntervalOffset = 1.2;
                    chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);
                    chartArea.AxisY.LabelStyle.Format = "N1";
                }
                else
                {
                    chartArea.AxisY.Minimum = 35;
                    chartArea.AxisY.Maximum = 405;
                    chartArea.AxisY.Interval = 50;
                    chartArea.AxisY.IntervalOffset = 15;
                    chartArea.AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
                    chartArea.AxisY.LabelStyle.Format = "N0";
                }

                // axis titles don't support dynamic resource switching, so handle them here
                chart.ChartAreas["PatternHigh"].AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_High);
                // Replaces the literal High and Low titles that CreatePatternChart gives these
                // areas.
                chart.ChartAreas["PatternLow"].AxisY.Title = Program.ResourceLookup(ResourceKeyTypes.Common_Low);

                int i = 0;
                // Thins only the main area's labels. The side areas carry no custom labels.
                foreach (var label in chartArea.AxisX.CustomLabels)
                {
                    if (i % 3 == 0)
                    {
                        label.Text = Pridanor.Common.Data.TimeOfDayRange.ConvertToTimeString(TimeSpan.FromHours(i)).Replace(" ", Environment.NewLine);
                    }
                    else
                    {
                        label.Text = String.Empty;
                    }

                    ++i;
                }
            }
        }

        /// <summary>
        /// Builds the pattern chart: a main glucose area above two narrow areas, PatternHigh and
        /// PatternLow, stacked to the same width, with a legend at the top. Primary X axes hold the
        /// strips from ApplyNighttimeRangeToPatternChart, and secondary X axes hold those from
        /// ApplyPatternMatchTimeRange, so each kind can be cleared without touching the other.
        /// Display changes run before EndInit.
        /// </summary>
        public static Chart CreatePatternChart()
        {
            Chart chartControl = new Chart();

            ((System.ComponentModel.ISupportInitialize)(chartControl)).BeginInit();

            // SuppressExceptions makes the chart suppress non-critical exceptions instead of
            // throwing them.
            chartControl.SuppressExceptions = true;

            chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            // Convert.ToInt32 rounds to the nearest integer, so the size is 823 by 498 pixels.
            // Dock = Fill replaces it once the chart is placed.
            chartControl.Size = new System.Drawing.Size(Convert.ToInt32(822.8), Convert.ToInt32(498.3));
            chartControl.TabIndex = 3;

            //
            // Chart
            //
            chartControl.Location = new System.Drawing.Point(24, 196);
            chartControl.Name = "m_patternChart";
            chartControl.IsSoftShadows = false;
            chartControl.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            chartControl.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
            chartControl.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.EarthTones;
            chartControl.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            chartControl.BackColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.LightGray);
            chartControl.BackSecondaryColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSteelBlue);
            chartControl.BorderlineColor = System.Drawing.Color.LightSlateGray;
            chartControl.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartControl.BorderlineWidth = 1;

            ChartArea chartArea1 = new ChartArea();
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.Name = "Default";
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.AxisX.Interval = 1;
            chartArea1.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea1.AxisX.IsStartedFromZero = true;
            // AxisX2 is enabled with an hourly interval but no labels, ticks or grid.
            // DoApplyPatternMatchTimeRange puts its strips on this axis.
            chartArea1.AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            chartArea1.AxisX2.Interval = 1;
            chartArea1.AxisX2.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea1.AxisX2.IsStartedFromZero = true;
            chartArea1.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea1.AxisX.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisX.LabelStyle.IsEndLabelVisible = true;
            chartArea1.AxisX.LabelStyle.TruncatedLabels = true;
            chartArea1.AxisX.LabelStyle.IsStaggered = false;
            chartArea1.AxisX.LabelStyle.Interval = 1;
            chartArea1.AxisX.LabelStyle.IntervalOffset = 0.5;
            chartArea1.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea1.AxisX.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea1.AxisX2.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea1.AxisX2.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisX2.LabelStyle.IsEndLabelVisible = true;
            chartArea1.AxisX2.LabelStyle.TruncatedLabels = true;
            chartArea1.AxisX2.LabelStyle.IsStaggered = false;
            chartArea1.AxisX2.LabelStyle.Interval = 1;
            chartArea1.AxisX2.LabelStyle.IntervalOffset = 0.5;
            chartArea1.AxisX2.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea1.AxisX2.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea1.AxisX2.LabelStyle.Enabled = false;
            chartArea1.AxisX2.MajorTickMark.Enabled = false;
            chartArea1.AxisX2.MajorGrid.Enabled = false;
            chartArea1.AxisX.MajorTickMark.LineColor = System.Drawing.Color.Black;
            chartArea1.AxisX.MajorTickMark.LineWidth = 2;
            chartArea1.AxisX.MajorTickMark.Interval = 1;
            chartArea1.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea1.AxisX.MajorTickMark.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea1.AxisX.MajorTickMark.Size = .75f;
            chartArea1.AxisX.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.AcrossAxis;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea1.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea1.AxisX.MajorGrid.Interval = 1;
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightSteelBlue);
            chartArea1.AxisY.MajorGrid.Enabled = true;
            chartArea1.AxisX.ScrollBar.BackColor = System.Drawing.Color.Transparent;
            chartArea1.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            chartArea1.AxisX.ScrollBar.Size = 15;
            chartArea1.AxisY.TitleFont = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea1.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // The main area covers Y 10 to 68 percent and nearly the full width. The High area is
            // placed directly below it, starting at 68.
            chartArea1.Position.Auto = false;
            chartArea1.Position.Height = 58;
            chartArea1.Position.Width = 99;
            chartArea1.Position.X = 0;
            chartArea1.Position.Y = 10;
            chartArea1.InnerPlotPosition.Auto = true;
            chartControl.ChartAreas.Add(chartArea1);

            // Height in percent shared by the High and Low areas.
            float fLowAndHighHeight = 14;

            ChartArea chartArea2 = new ChartArea();
            // The High area's Y axis is fixed from 0 to 1.2 with labels hidden, and IsReversed
            // false makes values grow upward. The Low area below is set up the same way but
            // reversed.
            chartArea2.AxisY.IsReversed = false;
            chartArea2.AxisY.IsStartedFromZero = true;
            chartArea2.AxisY.Minimum = 0;
            chartArea2.AxisY.Maximum = 1.2;
            chartArea2.AxisY.LabelStyle.Format = "N1";
            chartArea2.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea2.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea2.AxisY.LabelStyle.Enabled = false;
            chartArea2.AxisY.Title = "High";
            chartArea2.AxisY.TitleFont = new Font(ChartFontName, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea2.AxisY.TitleAlignment = System.Drawing.StringAlignment.Center;
            chartArea2.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightSteelBlue);
            chartArea2.AxisY.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.OutsideArea;
            chartArea2.AxisY.MajorTickMark.LineColor = Color.Transparent;
            chartArea2.Name = "PatternHigh";
            chartArea2.AlignmentOrientation = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.Vertical;
            chartArea2.AlignWithChartArea = chartArea1.Name;
            chartArea2.AlignmentStyle = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentStyles.All;
            chartArea2.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea2.Position.Auto = false;
            chartArea2.Position.Height = fLowAndHighHeight;
            chartArea2.Position.Width = chartArea1.Position.Width;
            chartArea2.Position.X = chartArea1.Position.X;
            // Stacked directly under the main area: Y = 10 + 58 = 68, with height 14, so it ends
            // at 82.
            chartArea2.Position.Y = chartArea1.Position.Y + chartArea1.Position.Height;
            // The inner plot runs from 5 percent of the area's width to its right edge at full
            // height, leaving a narrow left margin for the axis title.
            chartArea2.InnerPlotPosition.Auto = false;
            chartArea2.InnerPlotPosition.X = 5;
            chartArea2.InnerPlotPosition.Y = 0;
            chartArea2.InnerPlotPosition.Width = 95;
            chartArea2.InnerPlotPosition.Height = 100;
            chartArea2.AxisX.Interval = 1;
            chartArea2.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea2.AxisX.IsStartedFromZero = true;
            chartArea2.AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            chartArea2.AxisX2.Interval = 1;
            chartArea2.AxisX2.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea2.AxisX2.IsStartedFromZero = true;
            chartArea2.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.StaggeredLabels;
            chartArea2.AxisX.LabelStyle.IsEndLabelVisible = true;
            chartArea2.AxisX.LabelStyle.TruncatedLabels = true;
            chartArea2.AxisX.LabelStyle.IsStaggered = false;
            chartArea2.AxisX.LabelStyle.Interval = 1;
            chartArea2.AxisX.LabelStyle.IntervalOffset = 0.5;
            chartArea2.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea2.AxisX.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            // No time labels on the High area. Of all three areas, only the Low area's secondary X
            // axis shows labels.
            chartArea2.AxisX.LabelStyle.Enabled = false;
            chartArea2.AxisX.MajorTickMark.LineColor = System.Drawing.Color.Black;
            chartArea2.AxisX.MajorTickMark.LineWidth = 1;
            chartArea2.AxisX.MajorTickMark.Interval = 1;
            chartArea2.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea2.AxisX.MajorTickMark.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea2.AxisX.MajorTickMark.Size = 1;
            chartArea2.AxisX.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.AcrossAxis;
            chartArea2.AxisX2.MajorGrid.Enabled = false;
            chartArea2.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea2.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea2.AxisX.MajorGrid.Interval = 1;
            // Both X axes of this area span the same reference day as the main area's primary
            // axis, which is set further down. Strips placed on either axis here therefore line up
            // with the main area's time positions.
            DateTime startTime = new DateTime(2010, 1, 1);
            DateTime endTime = new DateTime(2010, 1, 1) + TimeSpan.FromDays(1);
            chartArea2.AxisX.Minimum = startTime.ToOADate();
            chartArea2.AxisX.Maximum = endTime.ToOADate();
            chartArea2.AxisX2.Minimum = startTime.ToOADate();
            chartArea2.AxisX2.Maximum = endTime.ToOADate();

            // Added second. ApplyDisplayChangesToPatternChart and the strip methods find it by the
            // name PatternHigh, not by index.
            chartControl.ChartAreas.Add(chartArea2);

            ChartArea chartArea3 = new ChartArea();
            // Reversed Y puts 0 at the top and 1.2 at the bottom, so values extend downward,
            // mirroring the High area above.
            chartArea3.AxisY.IsReversed = true;
            chartArea3.AxisY.IsStartedFromZero = true;
            chartArea3.AxisY.Minimum = 0;
            chartArea3.AxisY.Maximum = 1.2;
            chartArea3.AxisY.LabelStyle.Format = "N1";
            chartArea3.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea3.AxisY.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea3.AxisY.LabelStyle.Enabled = false;
            chartArea3.AxisY.Title = "Low";
            chartArea3.AxisY.TitleFont = new Font(ChartFontName, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea3.AxisY.TitleAlignment = System.Drawing.StringAlignment.Center;
            chartArea3.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, System.Drawing.Color.LightSteelBlue);
            chartArea3.AxisY.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.OutsideArea;
            chartArea3.AxisY.MajorTickMark.LineColor = Color.Transparent;
            chartArea3.Name = "PatternLow";
            chartArea3.AlignmentOrientation = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.Vertical;
            chartArea3.AlignWithChartArea = chartArea1.Name;
            chartArea3.AlignmentStyle = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentStyles.All;
            chartArea3.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea3.Position.Auto = false;
            chartArea3.Position.Height = fLowAndHighHeight;
            chartArea3.Position.Width = chartArea1.Position.Width;
            chartArea3.Position.X = chartArea1.Position.X;
            // A 2 percent gap below the High area: Y = 68 + 14 + 2 = 84, so the Low area ends at
            // 98.
            chartArea3.Position.Y = chartArea2.Position.Y + chartArea2.Position.Height + 2;
            chartArea3.InnerPlotPosition.Auto = false;
            chartArea3.InnerPlotPosition.X = 5;
            chartArea3.InnerPlotPosition.Y = 0;
            chartArea3.InnerPlotPosition.Width = 95;
            chartArea3.InnerPlotPosition.Height = 100;
            chartArea3.AxisX.Interval = 1;
            chartArea3.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea3.AxisX.IsStartedFromZero = true;
            chartArea3.AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            chartArea3.AxisX2.Interval = 1;
            chartArea3.AxisX2.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea3.AxisX2.IsStartedFromZero = true;
            chartArea3.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.StaggeredLabels;
            chartArea3.AxisX.LabelStyle.IsEndLabelVisible = true;
            chartArea3.AxisX.LabelStyle.TruncatedLabels = true;
            chartArea3.AxisX.LabelStyle.IsStaggered = false;
            chartArea3.AxisX.LabelStyle.Interval = 1;
            chartArea3.AxisX.LabelStyle.IntervalOffset = 0.5;
            chartArea3.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea3.AxisX.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea3.AxisX.LabelStyle.Enabled = false;
            chartArea3.AxisX2.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.StaggeredLabels;
            chartArea3.AxisX2.LabelStyle.Font = new Font(ChartFontName, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartArea3.AxisX2.LabelStyle.IsEndLabelVisible = true;
            chartArea3.AxisX2.LabelStyle.TruncatedLabels = true;
            chartArea3.AxisX2.LabelStyle.IsStaggered = false;
            chartArea3.AxisX2.LabelStyle.Interval = 1;
            chartArea3.AxisX2.LabelStyle.IntervalOffset = 0.5;
            chartArea3.AxisX2.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea3.AxisX2.LabelStyle.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            // This is the only axis of the three areas that shows time labels, placed at the very
            // bottom of the chart's stack of panes.
            chartArea3.AxisX2.LabelStyle.Enabled = true;
            chartArea3.AxisX.MajorTickMark.LineColor = System.Drawing.Color.Black;
            chartArea3.AxisX.MajorTickMark.LineWidth = 1;
            chartArea3.AxisX.MajorTickMark.Interval = 1;
            chartArea3.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Hours;
            chartArea3.AxisX.MajorTickMark.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chartArea3.AxisX.MajorTickMark.Size = 1;
            chartArea3.AxisX.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.AcrossAxis;
            chartArea3.AxisX2.MajorTickMark.Enabled = false;
            chartArea3.AxisX2.MajorGrid.Enabled = false;
            chartArea3.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightSteelBlue;
            chartArea3.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea3.AxisX.MajorGrid.Interval = 1;
            chartArea3.AxisX.Minimum = startTime.ToOADate();
            chartArea3.AxisX.Maximum = endTime.ToOADate();
            chartArea3.AxisX2.Minimum = startTime.ToOADate();
            chartArea3.AxisX2.Maximum = endTime.ToOADate();

            chartControl.ChartAreas.Add(chartArea3);

            // Docked at the top but placed manually from Y 5.5 to 10.5 percent, under the title
            // band at 0.5 to 5.5.
            Legend chartLegend = new Legend();
            chartLegend.Alignment = System.Drawing.StringAlignment.Center;
            chartLegend.IsTextAutoFit = false;
            chartLegend.BackColor = System.Drawing.Color.Transparent;
            chartLegend.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Top;
            chartLegend.Font = new Font(ChartFontName, 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chartLegend.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            chartLegend.Name = "Default";
            chartLegend.Position.Auto = false;
            chartLegend.Position.Height = 5;
            chartLegend.Position.Width = 98;
            chartLegend.Position.X = 1;
            chartLegend.Position.Y = 5.5F;
            chartControl.Legends.Add(chartLegend);

            Title title1 = new Title();
            title1.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
            title1.Font = new Font(ChartFontName, 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            title1.Name = "Default";
            // Title text stays empty. ApplyDisplayChangesToPatternChart does not set it.
            string title = string.Empty;
            title1.Text = title;
            title1.Position.Auto = false;
            title1.Position.Height = 5;
            title1.Position.Width = 94;
            title1.Position.X = 1;
            title1.Position.Y = 0.5F;
            chartControl.Titles.Add(title1);

            // Set up x-axis
            chartArea1.AxisX.Minimum = startTime.ToOADate();
            chartArea1.AxisX.Maximum = endTime.ToOADate();

            // The main axis uses the same startTime and endTime as the side areas. Its 25 labels
            // are built as in CreateHourlyTrendModalDayChart: the label for hour 0 runs from half
            // an hour before the reference day's start to half an hour after it.
            for (int i = 0; i < 25; ++i)
            {
                DateTime center = new DateTime(2010, 1, 1) + TimeSpan.FromHours(i - .5);
                DateTime next = new DateTime(2010, 1, 1) + TimeSpan.FromHours(i + 1 - .5);
                CustomLabel label = new CustomLabel(center.ToOADate(), next.ToOADate(), Pridanor.Common.Data.TimeOfDayRange.ConvertToTimeString(TimeSpan.FromHours(i)).Replace(" ", Environment.NewLine), 0, LabelMarkStyle.LineSideMark);
                chartArea1.AxisX.CustomLabels.Add(label);
            }

            // Runs once all three areas exist, because it looks up PatternHigh and PatternLow by
            // name.
            ApplyDisplayChangesToPatternChart(chartControl);

            ((System.ComponentModel.ISupportInitialize)(chartControl)).EndInit();

            return chartControl;
        }

        /// <summary>
        /// Replaces the primary X axis strips of all three pattern chart areas with shading for
        /// range, so the shaded hours run through the glucose, high and low panes alike. chart and
        /// range are used without null checks, and the areas are found by name.
        /// </summary>
        public static void ApplyNighttimeRangeToPatternChart(TimeOfDayRange range, Chart chart)
        {
            DoApplyNighttimeRangeToChartArea(range, chart.ChartAreas["Default"]);
            DoApplyNighttimeRangeToChartArea(range, chart.ChartAreas["PatternHigh"]);
            DoApplyNighttimeRangeToChartArea(range, chart.ChartAreas["PatternLow"]);
        }

        /// <summary>
        /// Clears the area's primary X strips and adds one or two single gray strips at alpha 100
        /// for the range. Positions are absolute OADate values on the reference day
        /// CreatePatternChart uses for its axes. TimeSpan.MaxValue marks an unset bound in every
        /// check below.
        /// </summary>
        private static void DoApplyNighttimeRangeToChartArea(TimeOfDayRange range, ChartArea chartArea)
        {
            // Must be the same reference day CreatePatternChart puts on its axes; any other day
            // places the strips outside the visible range.
            DateTime rangeStart = new DateTime(2010, 1, 1);
            // Clearing first makes repeated calls replace the shading rather than stack it. It
            // also removes any other strip on this axis.
            chartArea.AxisX.StripLines.Clear();

            // A range over midnight is drawn as two strips, one at each end of the day. For 22:00
            // to 06:00, the first covers 00:00 to 06:00, and the second starts at 22:00 and spans
            // the before-midnight part's duration.
            if (range.SpansMidnight)
            {
                if (range.AfterMidnightRange.MaxTime != TimeSpan.MaxValue)
                {
                    DateTime maxTime = rangeStart + range.AfterMidnightRange.MaxTime;
                    StripLine nightStrip = new StripLine();
                    // Interval 0 makes this a single strip rather than a repeating one. Its width
                    // is counted in hours because StripWidthType is Hours.
                    nightStrip.Interval = 0;
                    nightStrip.IntervalType = DateTimeIntervalType.Hours;
                    nightStrip.IntervalOffset = rangeStart.ToOADate();
                    nightStrip.IntervalOffsetType = DateTimeIntervalType.Hours;
                    // Width in hours from the day's start to the after-midnight end. An
                    // after-midnight MaxTime of 6 hours gives a width of 6.
                    nightStrip.StripWidth = (maxTime - rangeStart).TotalHours;
                    nightStrip.StripWidthType = DateTimeIntervalType.Hours;
                    nightStrip.BackColor = Color.FromArgb(100, Color.LightGray);
                    chartArea.AxisX.StripLines.Add(nightStrip);
                }

                if (range.BeforeMidnightRange.MinTime != TimeSpan.MaxValue)
                {
                    DateTime minTime = rangeStart + range.BeforeMidnightRange.MinTime;
                    StripLine nightStrip = new StripLine();
                    nightStrip.Interval = 0;
                    nightStrip.IntervalType = DateTimeIntervalType.Hours;
                    nightStrip.IntervalOffset = minTime.ToOADate();
                    nightStrip.IntervalOffsetType = DateTimeIntervalType.Hours;
                    // Starts at the before-midnight start time and spans that part's Duration in
                    // hours. A part starting at 22:00 with a 2 hour duration gives a strip 2 wide
                    // that ends at the axis end.
                    nightStrip.StripWidth = (range.BeforeMidnightRange.Duration).TotalHours;
                    nightStrip.StripWidthType = DateTimeIntervalType.Hours;
                    nightStrip.BackColor = Color.FromArgb(100, Color.LightGray);
                    chartArea.AxisX.StripLines.Add(nightStrip);
                }
            }
            else
            {
                // Not spanning midnight. A known start gives one strip of the range's full
                // Duration from MinTime: 13:00 with 2 hours covers 13:00 to 15:00. Only when the
                // start is unset does a known end give a strip from midnight to MaxTime. With
                // neither bound set, no strip is drawn.
                if (range.MinTime != TimeSpan.MaxValue)
                {
                    DateTime minTime = rangeStart + range.MinTime;
                    StripLine nightStrip = new StripLine();
                    nightStrip.Interval = 0;
                    nightStrip.IntervalType = DateTimeIntervalType.Hours;
                    nightStrip.IntervalOffset = minTime.ToOADate();
                    nightStrip.IntervalOffsetType = DateTimeIntervalType.Hours;
                    nightStrip.StripWidth = (range.Duration).TotalHours;
                    nightStrip.StripWidthType = DateTimeIntervalType.Hours;
                    nightStrip.BackColor = Color.FromArgb(100, Color.LightGray);
                    chartArea.AxisX.StripLines.Add(nightStrip);
                }
                else if (range.MaxTime != TimeSpan.MaxValue)
                {
                    DateTime maxTime = rangeStart + range.MaxTime;
                    StripLine nightStrip = new StripLine();
                    nightStrip.Interval = 0;
                    nightStrip.IntervalType = DateTimeIntervalType.Hours;
                    nightStrip.IntervalOffset = rangeStart.ToOADate();
                    nightStrip.IntervalOffsetType = DateTimeIntervalType.Hours;
                    nightStrip.StripWidth = (maxTime - rangeStart).TotalHours;
                    nightStrip.StripWidthType = DateTimeIntervalType.Hours;
                    nightStrip.BackColor = Color.FromArgb(100, Color.LightGray);
                    chartArea.AxisX.StripLines.Add(nightStrip);
                }
            }
        }

        /// <summary>
        /// Shades range on the main area and on the High or Low area chosen by isHigh. It clears
        /// the other side area's match strips by passing null, so only one side area shows a match
        /// at a time. Nighttime strips on the primary axes are untouched, because these strips go
        /// on AxisX2.
        /// </summary>
        public static void ApplyPatternMatchTimeRange(TimeOfDayRange range, Chart chart, bool isHigh)
        {
            DoApplyPatternMatchTimeRange(range, chart.ChartAreas["Default"]);

            if (isHigh)
            {
                DoApplyPatternMatchTimeRange(range, chart.ChartAreas["PatternHigh"]);
                // null only clears. DoApplyPatternMatchTimeRange draws nothing for it.
                DoApplyPatternMatchTimeRange(null, chart.ChartAreas["PatternLow"]);
            }
            else
            {
                DoApplyPatternMatchTimeRange(range, chart.ChartAreas["PatternLow"]);
                DoApplyPatternMatchTimeRange(null, chart.ChartAreas["PatternHigh"]);
            }
        }


        /// <summary>
        /// Same strip layout as DoApplyNighttimeRangeToChartArea, but on the secondary X axis and
        /// in translucent cyan at alpha 50. Existing AxisX2 strips are always cleared first. A null
        /// range, or one whose Duration is zero or negative, leaves the axis with no strips.
        /// </summary>
        private static void DoApplyPatternMatchTimeRange(TimeOfDayRange range, ChartArea chartArea)
        {
            // The same reference day as CreatePatternChart's axes. Changing it on one side only
            // would move these strips out of view.
            DateTime rangeStart = new DateTime(2010, 1, 1);
            chartArea.AxisX2.StripLines.Clear();

            if ((range != null) && (range.Duration > TimeSpan.Zero))
            {
                // Same two-part handling over midnight as the nighttime strips: one strip from the
                // day's start to the after-midnight end, and one from the before-midnight start
                // for its duration.
                if (range.SpansMidnight)
                {
                    if (range.AfterMidnightRange.MaxTime != TimeSpan.MaxValue)
                    {
                        DateTime maxTime = rangeStart + range.AfterMidnightRange.MaxTime;
                        StripLine nightStrip = new StripLine();
                        nightStrip.Interval = 0;
                        nightStrip.IntervalType = DateTimeIntervalType.Hours;
                        nightStrip.IntervalOffset = rangeStart.ToOADate();
                        nightStrip.IntervalOffsetType = DateTimeIntervalType.Hours;
                        nightStrip.StripWidth = (maxTime - rangeStart).TotalHours;
                        nightStrip.StripWidthType = DateTimeIntervalType.Hours;
                        nightStrip.BackColor = Color.FromArgb(50, Color.Cyan);
                        chartArea.AxisX2.StripLines.Add(nightStrip);
                    }

                    if (range.BeforeMidnightRange.MinTime != TimeSpan.MaxValue)
                    {
                        DateTime minTime = rangeStart + range.BeforeMidnightRange.MinTime;
                        StripLine nightStrip = new StripLine();
                        nightStrip.Interval = 0;
                        nightStrip.IntervalType = DateTimeIntervalType.Hours;
                        nightStrip.IntervalOffset = minTime.ToOADate();
                        nightStrip.IntervalOffsetType = DateTimeIntervalType.Hours;
                        nightStrip.StripWidth = (range.BeforeMidnightRange.Duration).TotalHours;
                        nightStrip.StripWidthType = DateTimeIntervalType.Hours;
                        nightStrip.BackColor = Color.FromArgb(50, Color.Cyan);
                        chartArea.AxisX2.StripLines.Add(nightStrip);
                    }
                }
                else
                {
                    // MinTime takes priority. MaxTime is used only when MinTime is unset, and then
                    // gives a strip from the day's start up to MaxTime.
                    if (range.MinTime != TimeSpan.MaxValue)
                    {
                        DateTime minTime = rangeStart + range.MinTime;
                        StripLine nightStrip = new StripLine();
                        nightStrip.Interval = 0;
                        nightStrip.IntervalType = DateTimeIntervalType.Hours;
                        nightStrip.IntervalOffset = minTime.ToOADate();
                        nightStrip.IntervalOffsetType = DateTimeIntervalType.Hours;
                        nightStrip.StripWidth = (range.Duration).TotalHours;
                        nightStrip.StripWidthType = DateTimeIntervalType.Hours;
                        nightStrip.BackColor = Color.FromArgb(50, Color.Cyan);
                        chartArea.AxisX2.StripLines.Add(nightStrip);
                    }
                    else if (range.MaxTime != TimeSpan.MaxValue)
                    {
                        DateTime maxTime = rangeStart + range.MaxTime;
                        StripLine nightStrip = new StripLine();
                        nightStrip.Interval = 0;
                        nightStrip.IntervalType = DateTimeIntervalType.Hours;
                        nightStrip.IntervalOffset = rangeStart.ToOADate();
                        nightStrip.IntervalOffsetType = DateTimeIntervalType.Hours;
                        nightStrip.StripWidth = (maxTime - rangeStart).TotalHours;
                        nightStrip.StripWidthType = DateTimeIntervalType.Hours;
                        nightStrip.BackColor = Color.FromArgb(50, Color.Cyan);
                        chartArea.AxisX2.StripLines.Add(nightStrip);
                    }
                }
            }
        }
    }
}
