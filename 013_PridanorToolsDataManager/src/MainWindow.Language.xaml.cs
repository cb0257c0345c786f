/*
 * Pushes localized text from Program.ResourceLookup onto the main window's menu items, tab
 * captions, buttons, check boxes, tooltips, expander headers and data grid column headers, with
 * one method per tab. DoUpdateAfterCultureChanged is the entry point after a culture switch: it
 * copies Program.CurrentCulture into the window, then calls DoApplyLanguage, DoUpdateWindow and
 * DoForceUpdateAllCharts in that order. Combo boxes whose item text is localized are rebuilt, and
 * their selected index is saved and restored so the user's choice survives. Tabs with day-range
 * sliders pass their own slider and per-tab state object to one shared helper. A DEBUG-only timer
 * cycles through the supported cultures, and a display-units handler regenerates histogram ranges
 * and redraws the charts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    #region MainWindow Class

    /// <summary>
    /// The primary "window" for the data manager tool, this class manages
    /// all of the tabs and UI elements on the main window.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Functions supporting DoApply Language

        /// <summary>
        /// Relabels each File, Tools and Help menu item by setting its Header to a localized
        /// string. Only the text changes; enablement, visibility and click handlers are left as
        /// they are.
        /// </summary>
        private void DoApplyLanguageMainMenu()
        {
            m_ctrlQuickPrintLauncher.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuFile_QuickPrint);
            m_ctrlExitApplication.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuFile_Exit);
            m_ctrlResetReceiver.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuTools_ResetReceiverDatabase);
            m_ctrlActivateClinicalFeatures.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuTools_ActivateClinicalFeatures);
            m_ctrlBlindTool.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuTools_BlindUnblindReceiver);
            m_ctrlShowHideBlindedData.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuTools_DisplayBlindedData);
            m_ctrlUpgradeDM3Database.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuTools_ImportDM3PatientDatabase);
            m_ctrlCheckR2Driver.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuTools_CheckR2Driver);
            m_ctrlCheckG4Driver.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuTools_CheckG4Driver);
            m_ctrlHelpAbout.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuHelp_About);
            m_ctrlOnlineHelp.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuHelp_OnlineHelp);
            m_ctrlShowLicenseAgreement.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuHelp_SoftwareLicenseAgreement);
        }

        /// <summary>
        /// Localizes the success report tab: its caption, print and view buttons, the period combo
        /// box, the two statistics sub-tabs and the average-glucose grid headers.
        /// </summary>
        private void DoApplyLanguageSuccessReportTab()
        {
            m_ctrlSuccessReportTabText.Text = Program.ResourceLookup(ResourceKeyTypes.Common_SuccessReport);
            m_ctrlSuccessReportPrintReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PrintReport);
            m_ctrlSuccessReportViewReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ViewReport);

            DoUpdatePeriodOptionLabels();
            // The handler is detached before the combo is rebuilt. Setting ItemsSource to null
            // clears the selection in WPF, and restoring SelectedIndex changes it again. With the
            // handler attached, both steps would run the period-changed logic as if the user had
            // picked a period.
            m_ctrlSuccessReportPeriodOption.SelectionChanged -= new SelectionChangedEventHandler(m_ctrlSuccessReportPeriodOption_SelectionChanged);
            // The index must be read before ItemsSource is cleared, because clearing resets
            // SelectedIndex to -1.
            int savedSelectionIndex = m_ctrlSuccessReportPeriodOption.SelectedIndex;
            m_ctrlSuccessReportPeriodOption.ItemsSource = null;

            // Each item pairs a localized label with its period enum value. Because the restored
            // selection is an index, the Quarterly, Monthly, Weekly order fixes the meaning of
            // positions 0, 1 and 2. Reordering these adds would silently map a saved index to a
            // different period.
            List<KeyValuePair<string, Program.SuccessChartPeriodOptions>> comboItems =
                new List<KeyValuePair<string, Program.SuccessChartPeriodOptions>>();
            comboItems.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(
                               Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Quarterly), Program.SuccessChartPeriodOptions.Quarterly));
            comboItems.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(
                               Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Monthly), Program.SuccessChartPeriodOptions.Monthly));
            comboItems.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(
                               Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Weekly), Program.SuccessChartPeriodOptions.Weekly));
            m_ctrlSuccessReportPeriodOption.ItemsSource = comboItems;
            // The saved index is restored into the rebuilt list. Example: Monthly was at index 1
            // before the rebuild and is at index 1 again, so Monthly stays selected. If nothing
            // was selected, -1 is restored and nothing is selected.
            m_ctrlSuccessReportPeriodOption.SelectedIndex = savedSelectionIndex;
            // The handler is reattached only after the selection is back in place, so later user
            // changes are handled normally.
            m_ctrlSuccessReportPeriodOption.SelectionChanged += new SelectionChangedEventHandler(m_ctrlSuccessReportPeriodOption_SelectionChanged);

            // Called after the combo has its items and selection again, so the date display is
            // refreshed against the restored period.
            DoUpdateSuccessDisplayDates();

            m_ctrlSuccessImprovmentOtherStatsTab.Header = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_ImprovementStatisticsTab);
            m_ctrlSuccessAverageGlucoseStatsTab.Header = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_AverageGlucoseStatisticsTab);

            // The grid must hold the period column plus 24 hour columns (1 + 24 = 25). If it has
            // fewer, for example before its columns exist, the headers are left untouched rather
            // than indexing out of range.
            if (m_ctrlSuccessAverageGlucoseStatsDataGridView.Columns.Count >= 25)
            {
                m_ctrlSuccessAverageGlucoseStatsDataGridView.Columns[0].Header = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_ColumnDisplayNamePeriod);
                for (int i = 0; i < 24; ++i)
                {
                    // Hour i goes to column i + 1, because column 0 holds the period. Example: i =
                    // 0 labels column 1 with the string for TimeSpan 0 hours, and i = 23 labels
                    // column 24, the last one the guard allows.
                    m_ctrlSuccessAverageGlucoseStatsDataGridView.Columns[i + 1].Header = TimeOfDayRange.ConvertToHourOfTheDayString(TimeSpan.FromHours(i));
                }
            }
        }

        /// <summary>
        /// Localizes the glucose trend tab's caption, report buttons, the check box for ignoring
        /// display time adjustments, and the days-to-view tooltip.
        /// </summary>
        private void DoApplyLanguageGlucoseTrendTab()
        {
            m_ctrlGlucoseTrendTabText.Text = Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseTrend);
            m_ctrlGlucoseTrendPrintReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PrintReport);
            m_ctrlGlucoseTrendViewReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ViewReport);
            m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments.Content = Program.ResourceLookup(ResourceKeyTypes.Common_IgnoreDisplayTimeAdjustments);
            m_ctrlGlucoseTrendViewSize.ToolTip = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysToView);
            // The same helper serves every tab with a day-range slider. Each call passes that
            // tab's own slider and state object, so the slider values are refreshed for this tab
            // alone.
            DoUpdateDaysRangeSliderValues(m_ctrlGlucoseTrendDaysRangeSlider, m_glucoseTrendState);
        }

        /// <summary>
        /// Sets the text of the pattern tab's caption and of each statistic label. No grid or
        /// slider is involved here.
        /// </summary>
        private void DoApplyLanguagePatternTab()
        {
            m_ctrlPatternTabText.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PatternTabText);
            m_ctrlPatternAverageGlucoseLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_AverageGlucose);
            m_ctrlPatternDaysWithGlucoseLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_SensorUsage);
            m_ctrlPatternMetersPerDayLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_CalibrationsPerDay);
            m_ctrlPatternStandardDeviationLabel.Text = Program.ResourceLookup(ResourceKeyTypes.Common_StandardDeviation);
            m_ctrlPatternTargetRangeLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_TargetRange);
            m_ctrlPatternNighttimeRangeLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_NighttimeRange);
            m_ctrlPatternNighttimeLowsLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Nighttime_NL_Lows);
            m_ctrlPatternDaytimeLowsLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Daytime_NL_Lows);
            m_ctrlPatternNighttimeHighsLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Nighttime_NL_Highs);
            m_ctrlPatternDaytimeHighsLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Daytime_NL_Highs);
        }

        /// <summary>
        /// Localizes the hourly statistics tab: caption, report buttons, days-to-view tooltip,
        /// slider values and the statistic grid headers.
        /// </summary>
        private void DoApplyLanguageHourlyStatsTab()
        {
            m_ctrlHourlyStatsTabText.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ModalDayStats);
            m_ctrlHourlyStatsPrintReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PrintReport);
            m_ctrlHourlyStatsViewReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ViewReport);
            m_ctrlHourlyStatsViewSize.ToolTip = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysToView);
            DoUpdateDaysRangeSliderValues(m_ctrlHourlyStatsDaysRangeSlider, m_hourlyStatsState);

            // The layout is a statistic column, a totals column, then 24 hour columns (2 + 24 =
            // 26). Grids with fewer columns keep their headers.
            if (m_ctrlHourlyStatsDataGridView.Columns.Count >= 26)
            {
                m_ctrlHourlyStatsDataGridView.Columns[0].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Statistic);
                m_ctrlHourlyStatsDataGridView.Columns[1].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Totals);
                for (int i = 0; i < 24; ++i)
                {
                    // Hours start at column 2. Example: hour 5 lands in column 7, and hour 23 in
                    // column 25.
                    m_ctrlHourlyStatsDataGridView.Columns[i + 2].Header = TimeOfDayRange.ConvertToHourOfTheDayString(TimeSpan.FromHours(i));
                }
            }
        }

        /// <summary>
        /// Localizes the hourly trend tab. Its grid uses the same 26-column layout as the hourly
        /// statistics grid, so the two header blocks must stay in step if either layout changes.
        /// </summary>
        private void DoApplyLanguageHourlyTrendTab()
        {
            m_ctrlHourlyTrendTabText.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ModalDayTrend);
            m_ctrlHourlyTrendPrintReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PrintReport);
            m_ctrlHourlyTrendViewReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ViewReport);
            m_ctrlHourlyTrendViewSize.ToolTip = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysToView);
            DoUpdateDaysRangeSliderValues(m_ctrlHourlyTrendDaysRangeSlider, m_hourlyTrendState);

            if (m_ctrlHourlyTrendDataGridView.Columns.Count >= 26)
            {
                m_ctrlHourlyTrendDataGridView.Columns[0].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Statistic);
                m_ctrlHourlyTrendDataGridView.Columns[1].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Totals);
                for (int i = 0; i < 24; ++i)
                {
                    // Hour i is shifted by two to skip the statistic and totals columns. Example:
                    // i = 0 labels column 2.
                    m_ctrlHourlyTrendDataGridView.Columns[i + 2].Header = TimeOfDayRange.ConvertToHourOfTheDayString(TimeSpan.FromHours(i));
                }
            }
        }

        /// <summary>
        /// Localizes the distribution tab's caption, report buttons and tooltip, and refreshes its
        /// slider from the distribution state object.
        /// </summary>
        private void DoApplyLanguageGlucoseDistributionTab()
        {
            m_ctrlGlucoseDistributionTabText.Text = Program.ResourceLookup(ResourceKeyTypes.Common_Distribution);
            m_ctrlDistributionPrintReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PrintReport);
            m_ctrlDistributionViewReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ViewReport);
            m_ctrlDistributionViewSize.ToolTip = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysToView);
            DoUpdateDaysRangeSliderValues(m_ctrlDistributionDaysRangeSlider, m_glucoseDistributionState);
        }

        /// <summary>
        /// Localizes the daily statistics tab, including the pie chart and empty days check boxes
        /// and all 17 grid column headers.
        /// </summary>
        private void DoApplyLanguageDailyStatsTab()
        {
            m_ctrlDailyStatsTabText.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DailyStats);
            m_ctrlDailyStatsPrintReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PrintReport);
            m_ctrlDailyStatsViewReport.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ViewReport);
            m_ctrlDailyStatsIsDisplayPieCharts.Content = Program.ResourceLookup(ResourceKeyTypes.Common_DisplayPieCharts);
            m_ctrlDailyStatsIsDisplayEmptyDays.Content = Program.ResourceLookup(ResourceKeyTypes.Common_DisplayEmptyDays);
            m_ctrlDailyStatsViewSize.ToolTip = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysToView);
            DoUpdateDaysRangeSliderValues(m_ctrlDailyStatsDaysRangeSlider, m_dailyStatsState);

            // Headers are assigned by position for columns 0 through 16. If a column is added,
            // removed or moved in the grid, both this guard count and the index-to-key pairs below
            // must change with it.
            if (m_ctrlDailyStatsDataGridView.Columns.Count >= 17)
            {
                m_ctrlDailyStatsDataGridView.Columns[0].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Image);
                m_ctrlDailyStatsDataGridView.Columns[1].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Date);
                m_ctrlDailyStatsDataGridView.Columns[2].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PercentIn_NL_Target);
                m_ctrlDailyStatsDataGridView.Columns[3].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PercentIn_NL_Low);
                m_ctrlDailyStatsDataGridView.Columns[4].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PercentIn_NL_High);
                m_ctrlDailyStatsDataGridView.Columns[5].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_NumberOf_NL_Readings);
                m_ctrlDailyStatsDataGridView.Columns[6].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Min_NL_Value);
                m_ctrlDailyStatsDataGridView.Columns[7].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Average);
                m_ctrlDailyStatsDataGridView.Columns[8].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Max_NL_Value);
                m_ctrlDailyStatsDataGridView.Columns[9].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Standard_NL_Deviation);
                m_ctrlDailyStatsDataGridView.Columns[10].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_25Percent);
                m_ctrlDailyStatsDataGridView.Columns[11].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Median);
                m_ctrlDailyStatsDataGridView.Columns[12].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_75Percent);
                m_ctrlDailyStatsDataGridView.Columns[13].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_InterQuartileRange);
                m_ctrlDailyStatsDataGridView.Columns[14].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_EstimatedStandardDeviation);
                m_ctrlDailyStatsDataGridView.Columns[15].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_StandardErrorOfMean);
                m_ctrlDailyStatsDataGridView.Columns[16].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_CoefficientOfVariation);
            }
        }

        /// <summary>
        /// Localizes the A1c records tab: its caption, the new, edit and remove buttons, and the
        /// three grid headers.
        /// </summary>
        private void DoApplyLanguageA1cRecordsTab()
        {
            m_ctrlA1cRecordsTabText.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_A1cRecords);
            m_ctrlA1cNewRecord.Content = Program.ResourceLookup(ResourceKeyTypes.Common_New);
            m_ctrlA1cEditRecord.Content = Program.ResourceLookup(ResourceKeyTypes.Common_Edit);
            m_ctrlA1cRemoveRecord.Content = Program.ResourceLookup(ResourceKeyTypes.Common_Remove);

            // A FrameworkElement's Language sets the culture that WPF bindings inside it use for
            // formatting. Setting it from the current culture's name makes the grid show dates and
            // numbers in that culture.
            m_ctrlA1cRecordsDataGrid.Language = XmlLanguage.GetLanguage(Program.CurrentCulture.Name);

            // The grid must have the Id, Date and Value columns at indexes 0 to 2 before they are
            // relabeled.
            if (m_ctrlA1cRecordsDataGrid.Columns.Count >= 3)
            {
                m_ctrlA1cRecordsDataGrid.Columns[0].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Id);
                m_ctrlA1cRecordsDataGrid.Columns[1].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Date);
                m_ctrlA1cRecordsDataGrid.Columns[2].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Value);
            }
        }

        /// <summary>
        /// Localizes the patients tab: its buttons, the context menu entries, the grid's formatting
        /// culture and its 23 column headers.
        /// </summary>
        private void DoApplyLanguagePatientsTab()
        {
            m_ctrlPatientsTabText.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Patients);

            m_ctrlPatientSelectCurrent.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_SelectAsCurrent);
            m_ctrlPatientEdit.Content = Program.ResourceLookup(ResourceKeyTypes.Common_EditPatient);
            m_ctrlPatientEditTarget.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_EditPatientTargetRange);
            m_ctrlPatientRemove.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_RemovePatient);
            m_ctrlPatientExportData.Content = Program.ResourceLookup(ResourceKeyTypes.Common_ExportData);
            m_ctrlPatientImportFile.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_LoadPatientFile);
            m_ctrlPatientExportFile.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_SavePatientFile);
            // The context menu entries reuse the same resource keys as the matching buttons, so
            // both show identical text.
            m_ctrlPatientSelectCurrentMenuItem.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_SelectAsCurrent);
            m_ctrlPatientEditMenuItem.Header = Program.ResourceLookup(ResourceKeyTypes.Common_EditPatient);

            // Makes this grid's bindings format dates and numbers with the current culture, for
            // example the birth date and last download columns.
            m_ctrlPatientDataGrid.Language = XmlLanguage.GetLanguage(Program.CurrentCulture.Name);

            // Headers are mapped by fixed position across 23 columns, indexes 0 to 22. A grid with
            // fewer columns is skipped entirely instead of being partly relabeled.
            if (m_ctrlPatientDataGrid.Columns.Count >= 23)
            {
                m_ctrlPatientDataGrid.Columns[0].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PatientId);
                m_ctrlPatientDataGrid.Columns[1].Header = Program.ResourceLookup(ResourceKeyTypes.Common_SystemDisplayName);
                m_ctrlPatientDataGrid.Columns[2].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_SerialNumber);
                m_ctrlPatientDataGrid.Columns[3].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_FirstName);
                m_ctrlPatientDataGrid.Columns[4].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_LastName);
                m_ctrlPatientDataGrid.Columns[5].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_MiddleName);
                m_ctrlPatientDataGrid.Columns[6].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Initials);
                m_ctrlPatientDataGrid.Columns[7].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DisplayName);
                m_ctrlPatientDataGrid.Columns[8].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PatientNumber);
                m_ctrlPatientDataGrid.Columns[9].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PatientIdentifier);
                m_ctrlPatientDataGrid.Columns[10].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_OtherIdentifier);
                m_ctrlPatientDataGrid.Columns[11].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Gender);
                m_ctrlPatientDataGrid.Columns[12].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DateOfBirth);
                m_ctrlPatientDataGrid.Columns[13].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DoctorsName);
                m_ctrlPatientDataGrid.Columns[14].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_EMailAddress);
                m_ctrlPatientDataGrid.Columns[15].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PhoneNumber);
                m_ctrlPatientDataGrid.Columns[16].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PhoneExtension);
                m_ctrlPatientDataGrid.Columns[17].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_SiteIdentifier);
                m_ctrlPatientDataGrid.Columns[18].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_StudyIdentifier);
                m_ctrlPatientDataGrid.Columns[19].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DatePatientCreated);
                m_ctrlPatientDataGrid.Columns[20].Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_LastDeviceDownload);
                m_ctrlPatientDataGrid.Columns[21].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_KeepPatientPrivate);
                m_ctrlPatientDataGrid.Columns[22].Header = Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Comments);
            }
        }

        /// <summary>
        /// Localizes every expander on the options tab. It also rebuilds the font size combo box
        /// and refreshes controls whose text is produced by other helpers.
        /// </summary>
        private void DoApplyLanguageOptionsTab()
        {
            m_ctrlOptionsTabText.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Options);

            m_ctrlExpandAllOptionsButton.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ExpandAllOptions);
            m_ctrlCollapseAllOptionsButton.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_CollapseAllOptions);
            // These menu items share their resource keys with the expand and collapse buttons
            // above them.
            m_ctrlExpandAllOptions.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ExpandAllOptions);
            m_ctrlCollapseAllOptions.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_CollapseAllOptions);

            m_ctrlOptionsExpanderGlucoseDisplayUnits.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_GlucoseDisplayUnits);
            m_ctrlGlucoseDisplayUnitsChooseLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChooseDisplayUnits);
            m_ctrlGlucoseDisplayUnitsMgdl.Content = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
            m_ctrlGlucoseDisplayUnitsMmol.Content = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);

            m_ctrlOptionsExpanderDataExportType.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PatientDataExport);
            m_ctrlExportDataFormatChooseLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChooseExportFileFormat);
            m_ctrlExportDataFormatXml.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ExportAsXML);
            m_ctrlExportDataFormatTabDelimited.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ExportAsTab);

            m_ctrlOptionsExpanderDefaultChart.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DefaultChartReport);
            m_ctrlDefaultChartChooseLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChooseChart);
            m_ctrlDefaultChartNone.Content = Program.ResourceLookup(ResourceKeyTypes.Common_None);
            m_ctrlDefaultChartPatternReport.Content = Program.ResourceLookup(ResourceKeyTypes.Common_PatternReport);
            m_ctrlDefaultChartGlucoseTrend.Content = Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseTrend);
            m_ctrlDefaultChartSuccessReport.Content = Program.ResourceLookup(ResourceKeyTypes.Common_SuccessReport);
            m_ctrlDefaultChartHourlyStats.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ModalDayStatistics);
            m_ctrlDefaultChartHourlyTrend.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ModalDayTrend);
            m_ctrlDefaultChartGlucoseDistribution.Content = Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseDistribution);
            m_ctrlDefaultChartDailStats.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DailyStatistics);

            m_ctrlOptionsExpanderQuickPrint.Header = Program.ResourceLookup(ResourceKeyTypes.Common_QuickPrintConfiguration);
            m_ctrlOptionQuickPrintChooseLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChooseQuickPrint);
            // The quick print choices are not set here. Their text comes from
            // DoUpdateQuickPrintControls, which is called after the expander header and label are
            // set.
            DoUpdateQuickPrintControls();

            m_ctrlOptionsExpanderHealthCare.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_HealthCareProfessionals);
            m_ctrlOptionAutoLoadPatientAtStartup.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_AutoLoadPreviousPatient);
            m_ctrlPromptForResetAfterDownload.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PromptToResetReceiverAfterDownload);
            m_ctrlEditDefaultTargetRangeChooseLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DefaultTargetRange);
            m_ctrlEditDefaultTargetGlucoseRange.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_EditDefault);

            m_ctrlOptionsExpanderPatientDisplay.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PatientDisplay);
            m_ctrlChoosePatientFieldsLabel.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChoosePatientFields);
            m_ctrlPatientDisplaySave.Content = Program.ResourceLookup(ResourceKeyTypes.Common_Save);
            m_ctrlPatientDisplayCancel.Content = Program.ResourceLookup(ResourceKeyTypes.Common_Cancel);
            m_ctrlPatientDisplayDefaults.Content = Program.ResourceLookup(ResourceKeyTypes.Common_ResetToDefault);
            // The patient display fields are initialized first. DoUpdatePatientDisplayOption then
            // runs against those fields, so the two calls must stay in this order.
            DoInitializePatientDisplayOptionFields();
            DoUpdatePatientDisplayOption();

            m_ctrlOptionsExpanderGlucoseRangeLists.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_GlucoseRangeLists);
            m_ctrlConfigureGlucoseRangeFiltersLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ConfigureGlucoseRangeFilters);
            m_ctrlOptionConfigureGlucoseRangeFilters.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_GlucoseRangeFilters);
            m_ctrlConfigureTargetGlucoseRangesLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ConfigureTargetGlucoseRanges);
            m_ctrlOptionConfigurePredefinedTargetGlucoseRanges.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_PredefinedTargetRanges);

            m_ctrlOptionsExpanderApplicationAppearance.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ApplicationAppearance);
            m_ctrlOptionDisplayWebPortal.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DisplayPridanorWebPortal);
            m_ctrlApplicationFontSizeLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ApplicationFontSize);

            // The index is saved because Items.Clear drops the current selection.
            int savedSelectionIndex = m_ctrlUserSelectedApplicationFontSize.SelectedIndex;
            m_ctrlUserSelectedApplicationFontSize.Items.Clear();

            // The position of each size in this array is what the saved index refers to. Inserting
            // or removing a size shifts every later index, so a previously selected size would map
            // to a different one.
            int[] fontSizes = new int[] {
                8,
                9,
                10,
                11,
                12,
                14,
                16,
                18,
                20,
                22,
                24
            };

            string fontSizeFormatString = Program.ResourceLookup(ResourceKeyTypes.FontSize_FormatString1);
            foreach (int fontSize in fontSizes)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                // The localized format string receives the numeric size. Each item's FontSize is
                // set to the same number, so every entry previews its own size. Example: 14 gives
                // an item drawn at size 14 and tagged with the string "14".
                comboBoxItem.Content = string.Format(fontSizeFormatString, fontSize);
                comboBoxItem.FontSize = fontSize;
                // The size is also stored as text in Tag, separate from the localized display text
                // in Content.
                comboBoxItem.Tag = fontSize.ToString();
                m_ctrlUserSelectedApplicationFontSize.Items.Add(comboBoxItem);
            }
            // The list is rebuilt with the same length and order, so the saved index selects the
            // same size as before. An index of -1 leaves nothing selected.
            m_ctrlUserSelectedApplicationFontSize.SelectedIndex = savedSelectionIndex;

            m_ctrlDefaultCultureLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DefaultCulture);
            m_ctrlTabAppearanceLabel.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_TabAppearance);
            m_ctrlApplicationTabAppearanceImageAndText.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ImageAndText);
            m_ctrlApplicationTabAppearanceImageOnly.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ImageOnly);
            m_ctrlApplicationTabAppearanceTextOnly.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_TextOnly);

            m_ctrlOptionsExpanderManageOptions.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ManageOptionsAndSettings);
            m_ctrlSaveSettingsToFile.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_SaveAllSettingsToFile);
            m_ctrlLoadSettingsFromFile.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_LoadSettingsFromFile);
            m_ctrlResetAllSettings.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ResetAllSettingsToDefaults);

            // Called last, after all labels are set, to refresh the default target range display
            // and the nighttime filter tooltip in the current culture.
            DoUpdateDisplayOfDefaultTargetGlucoseRange();
            DoUpdateCurrentNighttimeRangeFilterToolTip();
        }

        /// <summary>
        /// Runs the whole refresh after a culture change. The window's culture is synced first,
        /// then text is relabeled, then the window is updated, and finally every chart is redrawn
        /// so its values are formatted in the new culture.
        /// </summary>
        private void DoUpdateAfterCultureChanged()
        {
            // Copying the program-wide culture into the window first means the later relabel,
            // window update and chart redraw all read the new culture.
            CurrentCulture = Program.CurrentCulture;
            DoApplyLanguage();
            DoUpdateWindow();
            DoForceUpdateAllCharts();
        }

        #endregion Functions supporting DoApply Language

        #region Culture Bounce Control

        /// <summary>
        /// This method will setup a special timer for use in debug mode only that
        /// ticks every 1.2 seconds.  While both the left and right control keys
        /// are held down, each tick changes the program to the next supported culture.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DoPrepareCultureChangeTimer()
        {
            // A DispatcherTimer raises Tick on the UI thread. Background priority places its ticks
            // after input and rendering work, so the culture switch can touch controls directly.
            m_cultureChangeTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background);
            m_cultureChangeTimer.Interval = System.TimeSpan.FromSeconds(1.2);
            // Enabling the timer starts it counting, and the first Tick comes one interval later.
            // That leaves room for the handler, which is attached on the next line.
            m_cultureChangeTimer.IsEnabled = true;
            m_cultureChangeTimer.Tick += new EventHandler(m_cultureChangeTimer_Tick);
        }

        /// <summary>
        /// Checked on every tick. Nothing happens unless both the left and right Control keys are
        /// down at that moment.
        /// </summary>
        private void m_cultureChangeTimer_Tick(object sender, EventArgs e)
        {
            if (Client.Common.KeyUtils.IsLeftControlKeyDown() && Client.Common.KeyUtils.IsRightControlKeyDown())
            {
                // step forwards to the next culture in the list and wrap around if necessary
                int index = 0;
                // Finds the current culture by object reference, not by name. The match only
                // succeeds when Program.CurrentCulture is the same instance as an entry in
                // SupportedCultures.
                for (; index < Program.SupportedCultures.Count; ++index)
                {
                    if (object.ReferenceEquals(Program.CurrentCulture, Program.SupportedCultures[index]))
                    {
                        break;
                    }
                }
                // The modulo wraps past the last entry. Example: with 4 cultures and the current
                // one at index 3, (3 + 1) % 4 = 0, so the next tick selects the first culture.
                Program.ChangeCulture(Program.SupportedCultures[(index + 1) % Program.SupportedCultures.Count]);
            }
        }

        #endregion Culture Bounce Control

        #region Update Window After Event Functions

        /// <summary>
        /// After the glucose display units change, rebuilds the distribution histogram ranges and
        /// refreshes the charts, the default target range display and the target range tooltip.
        /// </summary>
        private void DoUpdateAfterDisplayUnitsChanged()
        {
            // The fine histogram range list is generated again and stored in the distribution
            // state, replacing the list that was built before the unit change.
            m_glucoseDistributionState.HistogramRanges = GlucoseRange.GenerateFineHistogramGlucoseRangeList();
            DoApplyChangesToCharts();
            DoUpdateDisplayOfDefaultTargetGlucoseRange();

            // With no patient loaded there is no target range to show, and the tooltip keeps its
            // previous value.
            if (Program.GlobalPatientContext != null)
            {
                // The tooltip shows the loaded patient's target range through its Display
                // property.
                m_ctrlTargetGlucoseRange.ToolTip = Program.GlobalPatientContext.TargetGlucoseRange.Display;
            }

            // A full forced redraw follows the earlier DoApplyChangesToCharts call, so every chart
            // is rebuilt with the new units and histogram ranges.
            DoForceUpdateAllCharts();
        }
        #endregion
    }

    #endregion MainWindow Class
}
