namespace Pridanor.Tools.DataManager
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data.SqlClient;
  using System.Diagnostics;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Documents;
  using System.Windows.Forms.Integration;
  using System.Windows.Threading;

  using Pridanor.Common;
  using Pridanor.Common.Data;
  using Pridanor.R2Receiver;
  using Pridanor.Client.Common;
  using Pridanor.FileTransfer;
  using Pridanor.ReceiverCommercialApi;

  /// <summary>
  ///   Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    // Private fields.
    private event Action<string, object> PostMessage;

    private const string TraceTitle = "Trace:MainWindow";

    /// <summary>
    /// Starts as false by language default and stays so until the window code sets it. Any check on
    /// it before then sees false.
    /// </summary>
    private bool m_isLoaded;

    public CultureInfo CurrentCulture
    {
      // GetValue returns object, so this cast throws InvalidCastException if anything other than a
      // CultureInfo is ever stored under this property. A null value passes through as null, so
      // callers should not assume a culture is always present.
      get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
      // The dependency property is owned by Program but the value is set on this window instance.
      // Writing here changes this window's value only and goes through the WPF property system, so
      // bindings and change callbacks on that property run.
      set { SetValue(Program.CurrentCultureProperty, value); }
    }

    /// <summary>
    /// Null until a timer is created and assigned. Code that stops or restarts it must handle the
    /// unassigned case.
    /// </summary>
    private DispatcherTimer m_cultureChangeTimer;
    /// <summary>
    /// Holds Guid.Empty until a patient is assigned, so an empty Guid here means no patient has
    /// been recorded in this field yet.
    /// </summary>
    private Guid m_currentPatientId;
    /// <summary>
    /// Null until a worker is created. Guard any cancel or busy check against it not existing.
    /// </summary>
    private System.ComponentModel.BackgroundWorker m_backgroundWorker;

    // this is used by the daily stats control that supports multiple day selection
    private bool m_isCurrentDaysOfTheWeekMultipleSelect;

    // used for the clinical features
    private bool m_didAcceptLicenseAgreement;
    /// <summary>
    /// Both agreement flags default to false, so the clinical features read as not accepted until
    /// code sets them.
    /// </summary>
    private bool m_didAcceptSupportAgreement;
    /// <summary>
    /// Defaults to false. Nothing in this class sets it to true, so any device-list scan gated on
    /// it stays off until other code does.
    /// </summary>
    private bool m_isReadyToScanDeviceList;
    /// <summary>
    /// Defaults to false. It becomes true only where window code marks the success report's A1c
    /// data as changed.
    /// </summary>
    private bool m_isSuccessA1cDirty;

    /// <summary>
    /// Null until a port object is assigned. Code that touches it must handle the case where no
    /// port has been opened.
    /// </summary>
    private Pridanor.R2Receiver.UsbComPort m_virtualR2Port;
    /// <summary>
    /// Defaults to 0 until a port number is recorded. Zero therefore also means that no port has
    /// been seen yet.
    /// </summary>
    private int m_lastKnownR2ReceiverPort;
    /// <summary>
    /// Declared without an initializer, so it holds the type's default until assigned.
    /// </summary>
    private R2ReceiverState m_r2ReceiverState;
    /// <summary>
    /// Private auto-property with no initializer, so it is null until a list is assigned.
    /// Enumerating it before then throws.
    /// </summary>
    private List<string> DoctorNames { get; set; }

    // Named elements of the window layout.
    internal MainWindow thisWindow;
    internal MenuItem m_ctrlQuickPrintLauncher;
    internal MenuItem m_ctrlResetReceiver;
    internal MenuItem m_ctrlActivateClinicalFeatures;
    internal MenuItem m_ctrlBlindTool;
    internal MenuItem m_ctrlShowHideBlindedData;
    internal MenuItem m_ctrlUpgradeDM3Database;
    internal MenuItem m_ctrlCheckR2Driver;
    internal MenuItem m_ctrlCheckG4Driver;
    internal MenuItem m_ctrlHelpAbout;
    internal MenuItem m_ctrlOnlineHelp;
    internal MenuItem m_ctrlShowLicenseAgreement;
    internal Button m_ctrlNighttimeRange;
    internal Button m_ctrlGlucoseRangeFilter;
    internal Button m_ctrlTimesOfTheDayFilter;
    internal Button m_ctrlDaysOfTheWeekFilter;
    internal Button m_ctrlTargetGlucoseRange;
    internal ComboBox m_ctrlMainSelectedPatient;
    internal Border m_ctrlMainSelectedPatientIndicator;
    internal StatusBar m_ctrlStatusBar;
    internal Button m_ctrlCancelStatusItem;
    internal ProgressBar m_ctrlStatusItemProgress;
    internal Label m_ctrlStatusMessage;
    internal Label m_ctrlReceiverMessage;
    internal TabControl m_ctrlMainTabs;
    internal TabItem m_ctrlHomeTab;
    internal Image m_ctrlHomeTabImage;
    internal TextBlock m_ctrlHomeTabText;
    internal Border m_ctrlWebPortalBorder;
    internal WebBrowser m_ctrlWebPortalBrowser;
    internal WindowsFormsHost m_ctrlProxyWinFormsHost;
    internal Hyperlink m_ctrlHomeTabHyperlink;
    internal TabItem m_ctrlPatternTab;
    internal Image m_ctrlPatternTabImage;
    internal TextBlock m_ctrlPatternTabText;
    internal StackPanel PrintButtonsPanelPattern;
    internal Button m_ctrlPatternPrintReport;
    internal Button m_ctrlPatternViewReport;
    internal TextBox m_ctrlPatternDisplayedSettings;
    internal ComboBox m_ctrlPatternViewSize;
    internal ScrollBar m_ctrlPatternDaysRangeSlider;
    internal Popup m_ctrlPatternPopupDate;
    internal TextBlock m_ctrlPatternPopupDateText;
    internal TextBlock m_ctrlPatternNighttimeLowsLabel;
    internal TextBlock m_ctrlPatternNighttimeLowsWorst;
    internal TextBlock m_ctrlPatternNighttimeLowsCount;
    internal TextBlock m_ctrlPatternDaytimeLowsLabel;
    internal TextBlock m_ctrlPatternDaytimeLowsWorst;
    internal TextBlock m_ctrlPatternDaytimeLowsCount;
    internal TextBlock m_ctrlPatternNighttimeHighsLabel;
    internal TextBlock m_ctrlPatternNighttimeHighsWorst;
    internal TextBlock m_ctrlPatternNighttimeHighsCount;
    internal TextBlock m_ctrlPatternDaytimeHighsLabel;
    internal TextBlock m_ctrlPatternDaytimeHighsWorst;
    internal TextBlock m_ctrlPatternDaytimeHighsCount;
    internal TextBlock m_ctrlFakeInsightsSummaryText;
    internal TextBlock m_ctrlPatternAverageGlucoseLabel;
    internal TextBlock m_ctrlPatternAverageGlucoseValue;
    internal TextBlock m_ctrlPatternDaysWithGlucoseLabel;
    internal TextBlock m_ctrlPatternDaysWithGlucose;
    internal TextBlock m_ctrlPatternMetersPerDayLabel;
    internal TextBlock m_ctrlPatternMetersPerDay;
    internal TextBlock m_ctrlPatternStandardDeviationLabel;
    internal TextBlock m_ctrlPatternStandardDeviation;
    internal Image m_ctrlPatternTargetPieChart;
    internal TextBlock m_ctrlPatternPercentInHigh;
    internal TextBlock m_ctrlPatternPercentInTarget;
    internal TextBlock m_ctrlPatternPercentInLow;
    internal TextBlock m_ctrlPatternTargetRangeLabel;
    internal TextBlock m_ctrlPatternTargetRange;
    internal TextBlock m_ctrlPatternNighttimeRangeLabel;
    internal TextBlock m_ctrlPatternNighttimeRange;
    internal WindowsFormsHost m_ctrlPatternControlHost;
    internal TabItem m_ctrlHourlyStatsTab;
    internal Image m_ctrlHourlyStatsTabImage;
    internal TextBlock m_ctrlHourlyStatsTabText;
    internal StackPanel PrintButtonsPanelHourlyStats;
    internal Button m_ctrlHourlyStatsPrintReport;
    internal Button m_ctrlHourlyStatsViewReport;
    internal TextBox m_ctrlHourlyStatsDisplayedSettings;
    internal ComboBox m_ctrlHourlyStatsViewSize;
    internal ScrollBar m_ctrlHourlyStatsDaysRangeSlider;
    internal Popup m_ctrlHourlyStatsPopupDate;
    internal TextBlock m_ctrlHourlyStatsPopupDateText;
    internal RowDefinition m_ctrlHourlyStatsChartRow;
    internal RowDefinition m_ctrlHourlyStatsTableRow;
    internal WindowsFormsHost m_ctrlHourlyStatsModalDayControlHost;
    internal ListView m_ctrlHourlyStatsDataGrid;
    internal GridView m_ctrlHourlyStatsDataGridView;
    internal TabItem m_ctrlHourlyTrendTab;
    internal Image m_ctrlHourlyTrendTabImage;
    internal TextBlock m_ctrlHourlyTrendTabText;
    internal StackPanel PrintButtonsPanelHourlyTrend;
    internal Button m_ctrlHourlyTrendPrintReport;
    internal Button m_ctrlHourlyTrendViewReport;
    internal TextBox m_ctrlHourlyTrendDisplayedSettings;
    internal ComboBox m_ctrlHourlyTrendViewSize;
    internal ScrollBar m_ctrlHourlyTrendDaysRangeSlider;
    internal Popup m_ctrlHourlyTrendPopupDate;
    internal TextBlock m_ctrlHourlyTrendPopupDateText;
    internal RowDefinition m_ctrlHourlyTrendChartRow;
    internal RowDefinition m_ctrlHourlyTrendTableRow;
    internal WindowsFormsHost m_ctrlHourlyTrendModalDayControlHost;
    internal ListView m_ctrlHourlyTrendDataGrid;
    internal GridView m_ctrlHourlyTrendDataGridView;
    internal TabItem m_ctrlGlucoseDistributionTab;
    internal Image m_ctrlGlucoseDistributionTabImage;
    internal TextBlock m_ctrlGlucoseDistributionTabText;
    internal StackPanel PrintButtonsPanelDistribution;
    internal Button m_ctrlDistributionPrintReport;
    internal Button m_ctrlDistributionViewReport;
    internal TextBox m_ctrlDistributionDisplayedSettings;
    internal ComboBox m_ctrlDistributionViewSize;
    internal ScrollBar m_ctrlDistributionDaysRangeSlider;
    internal Popup m_ctrlDistributionPopupDate;
    internal TextBlock m_ctrlDistributionPopupDateText;
    internal Grid m_ctrlGlucoseDistributionGrid;
    internal ColumnDefinition m_ctrlGlucoseDistributionPieGridColumn;
    internal ColumnDefinition m_ctrlGlucoseDistributionHistogramGridColumn;
    internal UniformGrid m_ctrlTimeOfDayPieButtons;
    internal GridSplitter m_ctrlGlucoseDistributionSplitter;
    internal WindowsFormsHost m_ctrlHistogramControlHost;
    internal TabItem m_ctrlGlucoseTrendTab;
    internal Image m_ctrlGlucoseTrendTabImage;
    internal TextBlock m_ctrlGlucoseTrendTabText;
    internal StackPanel PrintButtonsPanelGlucoseTrend;
    internal Button m_ctrlGlucoseTrendPrintReport;
    internal Button m_ctrlGlucoseTrendViewReport;
    internal Button m_ctrlGlucoseTrendStripPrintReport;
    internal Button m_ctrlGlucoseTrendStripViewReport;
    internal CheckBox m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments;
    internal TextBox m_ctrlGlucoseTrendDisplayedSettings;
    internal ComboBox m_ctrlGlucoseTrendViewSize;
    internal ScrollBar m_ctrlGlucoseTrendDaysRangeSlider;
    internal Popup m_ctrlGlucoseTrendPopupDate;
    internal TextBlock m_ctrlGlucoseTrendPopupDateText;
    internal WindowsFormsHost m_ctrlGlucoseTrendControlHost;
    internal TabItem m_ctrlDailyStatsTab;
    internal Image m_ctrlDailyStatsTabImage;
    internal TextBlock m_ctrlDailyStatsTabText;
    internal StackPanel PrintButtonsPanelDailyStats;
    internal Button m_ctrlDailyStatsPrintReport;
    internal Button m_ctrlDailyStatsViewReport;
    internal CheckBox m_ctrlDailyStatsIsDisplayPieCharts;
    internal CheckBox m_ctrlDailyStatsIsDisplayEmptyDays;
    internal TextBox m_ctrlDailyStatsDisplayedSettings;
    internal ComboBox m_ctrlDailyStatsViewSize;
    internal ScrollBar m_ctrlDailyStatsDaysRangeSlider;
    internal Popup m_ctrlDailyStatsPopupDate;
    internal TextBlock m_ctrlDailyStatsPopupDateText;
    internal ListView m_ctrlDailyStatsDataGrid;
    internal GridView m_ctrlDailyStatsDataGridView;
    internal TabItem m_ctrlSuccessReportTab;
    internal Image m_ctrlSuccessReportTabImage;
    internal TextBlock m_ctrlSuccessReportTabText;
    internal Button m_ctrlSuccessReportPrintReport;
    internal Button m_ctrlSuccessReportViewReport;
    internal ComboBox m_ctrlSuccessReportPeriodOption;
    internal Label m_ctrlPeriod1Label;
    internal DatePicker m_ctrlSuccessReportPeriod1Date;
    internal Label m_ctrlPeriod2Label;
    internal DatePicker m_ctrlSuccessReportPeriod2Date;
    internal TabItem m_ctrlSuccessImprovmentOtherStatsTab;
    internal ListView m_ctrlSuccessImprovementOtherStatsDataGrid;
    internal ListView m_ctrlSuccessImprovementRangeStatsDataGrid;
    internal TabItem m_ctrlSuccessAverageGlucoseStatsTab;
    internal ListView m_ctrlSuccessAverageGlucoseStatsDataGrid;
    internal GridView m_ctrlSuccessAverageGlucoseStatsDataGridView;
    internal WindowsFormsHost m_ctrlSuccessKeyMetricsHost;
    internal WindowsFormsHost m_ctrlSuccessGlucoseRangesHost;
    internal WindowsFormsHost m_ctrlSuccessAverageGlucoseHost;
    internal TabItem m_ctrlA1cRecordsTab;
    internal Image m_ctrlA1cRecordsTabImage;
    internal TextBlock m_ctrlA1cRecordsTabText;
    internal Button m_ctrlA1cNewRecord;
    internal Button m_ctrlA1cEditRecord;
    internal Button m_ctrlA1cRemoveRecord;
    internal DataGrid m_ctrlA1cRecordsDataGrid;
    internal TabItem m_ctrlPatientsTab;
    internal Image m_ctrlPatientsTabImage;
    internal TextBlock m_ctrlPatientsTabText;
    internal DockPanel m_ctrlPatientsPanel;
    internal Button m_ctrlPatientSelectCurrent;
    internal Button m_ctrlPatientEdit;
    internal Button m_ctrlPatientEditTarget;
    internal Button m_ctrlPatientRemove;
    internal Button m_ctrlPatientExportData;
    internal Button m_ctrlPatientImportFile;
    internal Button m_ctrlPatientExportFile;
    internal Button m_ctrlPatientFileSendToSupport;
    internal DataGrid m_ctrlPatientDataGrid;
    internal MenuItem m_ctrlPatientSelectCurrentMenuItem;
    internal MenuItem m_ctrlPatientEditMenuItem;
    internal TabItem m_ctrlOptionsTab;
    internal Image m_ctrlOptionsTabImage;
    internal TextBlock m_ctrlOptionsTabText;
    internal StackPanel m_ctrlOptionsPanel;
    internal MenuItem m_ctrlExpandAllOptions;
    internal MenuItem m_ctrlCollapseAllOptions;
    internal Button m_ctrlExpandAllOptionsButton;
    internal Button m_ctrlCollapseAllOptionsButton;
    internal Expander m_ctrlOptionsExpanderGlucoseDisplayUnits;
    internal Label m_ctrlGlucoseDisplayUnitsChooseLabel;
    internal RadioButton m_ctrlGlucoseDisplayUnitsMgdl;
    internal RadioButton m_ctrlGlucoseDisplayUnitsMmol;
    internal Expander m_ctrlOptionsExpanderDataExportType;
    internal Label m_ctrlExportDataFormatChooseLabel;
    internal RadioButton m_ctrlExportDataFormatXml;
    internal RadioButton m_ctrlExportDataFormatTabDelimited;
    internal Expander m_ctrlOptionsExpanderDefaultChart;
    internal Label m_ctrlDefaultChartChooseLabel;
    internal RadioButton m_ctrlDefaultChartNone;
    internal RadioButton m_ctrlDefaultChartPatternReport;
    internal RadioButton m_ctrlDefaultChartHourlyStats;
    internal RadioButton m_ctrlDefaultChartHourlyTrend;
    internal RadioButton m_ctrlDefaultChartGlucoseDistribution;
    internal RadioButton m_ctrlDefaultChartGlucoseTrend;
    internal RadioButton m_ctrlDefaultChartDailStats;
    internal RadioButton m_ctrlDefaultChartSuccessReport;
    internal Expander m_ctrlOptionsExpanderQuickPrint;
    internal Label m_ctrlOptionQuickPrintChooseLabel;
    internal Button m_ctrlOptionQuickPrint1Configure;
    internal Button m_ctrlOptionQuickPrint2Configure;
    internal Button m_ctrlOptionQuickPrint3Configure;
    internal Expander m_ctrlOptionsExpanderHealthCare;
    internal CheckBox m_ctrlOptionAutoLoadPatientAtStartup;
    internal CheckBox m_ctrlPromptForResetAfterDownload;
    internal Label m_ctrlEditDefaultTargetRangeChooseLabel;
    internal Button m_ctrlEditDefaultTargetGlucoseRange;
    internal Label m_ctrlDefaultTargetGlucoseRangeDisplay;
    internal Expander m_ctrlOptionsExpanderPatientDisplay;
    internal TextBlock m_ctrlChoosePatientFieldsLabel;
    internal ComboBox m_ctrlPatientFields1;
    internal TextBox m_ctrlPatientSeparator1;
    internal ComboBox m_ctrlPatientFields2;
    internal TextBox m_ctrlPatientSeparator2;
    internal ComboBox m_ctrlPatientFields3;
    internal TextBox m_ctrlPatientSeparator3;
    internal ComboBox m_ctrlPatientFields4;
    internal TextBox m_ctrlPatientSeparator4;
    internal ComboBox m_ctrlPatientFields5;
    internal Button m_ctrlPatientDisplaySave;
    internal Button m_ctrlPatientDisplayCancel;
    internal Button m_ctrlPatientDisplayDefaults;
    internal Expander m_ctrlOptionsExpanderGlucoseRangeLists;
    internal Label m_ctrlConfigureGlucoseRangeFiltersLabel;
    internal Button m_ctrlOptionConfigureGlucoseRangeFilters;
    internal Label m_ctrlConfigureTargetGlucoseRangesLabel;
    internal Button m_ctrlOptionConfigurePredefinedTargetGlucoseRanges;
    internal Expander m_ctrlOptionsExpanderApplicationAppearance;
    internal CheckBox m_ctrlOptionDisplayWebPortal;
    internal Label m_ctrlApplicationFontSizeLabel;
    internal ComboBox m_ctrlUserSelectedApplicationFontSize;
    internal Border m_ctrlDefaultCultureSection;
    internal Label m_ctrlDefaultCultureLabel;
    internal ComboBox m_ctrlUserSelectedDefaultCulture;
    internal Label m_ctrlTabAppearanceLabel;
    internal RadioButton m_ctrlApplicationTabAppearanceImageAndText;
    internal RadioButton m_ctrlApplicationTabAppearanceImageOnly;
    internal RadioButton m_ctrlApplicationTabAppearanceTextOnly;
    internal Expander m_ctrlOptionsExpanderManageOptions;
    internal Button m_ctrlSaveSettingsToFile;
    internal Button m_ctrlLoadSettingsFromFile;
    internal Button m_ctrlResetAllSettings;
  }
}
