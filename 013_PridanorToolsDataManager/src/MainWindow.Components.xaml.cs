/*
 * Builds the main window's whole control tree in code, stores nearly every control in an internal
 * field and hooks their events to handler methods. InitializeComponent registers the Close and
 * quick print command bindings, then docks a menu, a filter toolbar and a status bar around a
 * TabControl of eleven tabs, each built by its own Create…Tab method. The tab builders share small
 * static helpers that append a child to a panel and return it typed, so one line can create, place
 * and store a control. Lists and grids get their columns by path, and a path starting with "@"
 * becomes an XPath binding into XML rows. Apart from the three top-level menu headers, no
 * captions, headers, column titles or images are set here, so every control starts blank.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {
        #region Named Elements
        /// <summary>
        /// Assigned as the very first step of InitializeComponent, before any control is built, so
        /// it already refers to this window by the time any wired handler can run.
        /// </summary>
        internal MainWindow thisWindow;

        //Main menu
        internal MenuItem m_ctrlQuickPrintLauncher;
        internal MenuItem m_ctrlExitApplication;
        internal MenuItem m_ctrlResetReceiver;
        internal MenuItem m_ctrlActivateClinicalFeatures;
        internal MenuItem m_ctrlBlindTool;
        /// <summary>
        /// CreateMainMenu makes this item checkable, so WPF toggles its check mark on each click by
        /// itself; the checked state is not bound to anything here.
        /// </summary>
        internal MenuItem m_ctrlShowHideBlindedData;
        internal MenuItem m_ctrlUpgradeDM3Database;
        internal MenuItem m_ctrlCheckR2Driver;
        internal MenuItem m_ctrlCheckG4Driver;
        internal MenuItem m_ctrlHelpAbout;
        internal MenuItem m_ctrlOnlineHelp;
        internal MenuItem m_ctrlShowLicenseAgreement;

        //Filter toolbar
        internal Button m_ctrlNighttimeRange;
        internal Button m_ctrlGlucoseRangeFilter;
        internal Button m_ctrlTimesOfTheDayFilter;
        internal Button m_ctrlDaysOfTheWeekFilter;
        internal Button m_ctrlTargetGlucoseRange;
        /// <summary>
        /// Its items are displayed through their SystemDisplayName property, the same path the
        /// Patients grid shows in its second column, so both views name a patient the same way.
        /// </summary>
        internal ComboBox m_ctrlMainSelectedPatient;
        /// <summary>
        /// A Border placed right after the patient picker in the toolbar; it gets no child, brush
        /// or size here.
        /// </summary>
        internal Border m_ctrlMainSelectedPatientIndicator;

        //Status bar
        internal StatusBar m_ctrlStatusBar;
        /// <summary>
        /// The four status bar items appear left to right in the order CreateStatusBar adds them:
        /// cancel button, progress bar, status text, then receiver text.
        /// </summary>
        internal Button m_ctrlCancelStatusItem;
        internal ProgressBar m_ctrlStatusItemProgress;
        internal Label m_ctrlStatusMessage;
        internal Label m_ctrlReceiverMessage;

        /// <summary>
        /// Holds the eleven tabs in the order CreateMainTabs adds them, Home at index 0 through
        /// Options at index 10; any code that selects or checks a tab by index depends on that
        /// order.
        /// </summary>
        internal TabControl m_ctrlMainTabs;

        //Home tab
        internal TabItem m_ctrlHomeTab;
        /// <summary>
        /// Every tab header is a horizontal panel of an image followed by a text block, and each
        /// tab keeps both in a pair of fields like these; both start empty.
        /// </summary>
        internal Image m_ctrlHomeTabImage;
        internal TextBlock m_ctrlHomeTabText;
        /// <summary>
        /// Wraps a Grid with no row or column definitions, in which the web browser and the Windows
        /// Forms host share the single cell and overlap.
        /// </summary>
        internal Border m_ctrlWebPortalBorder;
        internal WebBrowser m_ctrlWebPortalBrowser;
        internal WindowsFormsHost m_ctrlProxyWinFormsHost;
        internal Hyperlink m_ctrlHomeTabHyperlink;

        //Pattern tab
        internal TabItem m_ctrlPatternTab;
        internal Image m_ctrlPatternTabImage;
        internal TextBlock m_ctrlPatternTabText;
        /// <summary>
        /// A vertical StackPanel inside the report bar that holds only this tab's print and view
        /// buttons, so both can be reached, shown or hidden through this one element.
        /// </summary>
        internal StackPanel PrintButtonsPanelPattern;
        internal Button m_ctrlPatternPrintReport;
        internal Button m_ctrlPatternViewReport;
        internal TextBox m_ctrlPatternDisplayedSettings;
        internal ComboBox m_ctrlPatternViewSize;
        /// <summary>
        /// A horizontal ScrollBar docked under the report bar. Minimum, Maximum and Value are not
        /// set here, so it keeps the ScrollBar defaults of 0, 1 and 0.
        /// </summary>
        internal ScrollBar m_ctrlPatternDaysRangeSlider;
        /// <summary>
        /// Its PlacementTarget is the days slider, and IsOpen keeps its default of false, so the
        /// popup stays hidden until something sets IsOpen to true.
        /// </summary>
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
        /// <summary>
        /// Added straight to the vertical summary panel above the label/value rows, so it spans the
        /// panel on its own line rather than sitting in a row.
        /// </summary>
        internal TextBlock m_ctrlFakeInsightsSummaryText;
        internal TextBlock m_ctrlPatternAverageGlucoseLabel;
        internal TextBlock m_ctrlPatternAverageGlucoseValue;
        internal TextBlock m_ctrlPatternDaysWithGlucoseLabel;
        internal TextBlock m_ctrlPatternDaysWithGlucose;
        internal TextBlock m_ctrlPatternMetersPerDayLabel;
        internal TextBlock m_ctrlPatternMetersPerDay;
        internal TextBlock m_ctrlPatternStandardDeviationLabel;
        internal TextBlock m_ctrlPatternStandardDeviation;
        /// <summary>
        /// Shown to the left of the vertical panel holding the high, target and low percentage
        /// texts in the same row.
        /// </summary>
        internal Image m_ctrlPatternTargetPieChart;
        internal TextBlock m_ctrlPatternPercentInHigh;
        internal TextBlock m_ctrlPatternPercentInTarget;
        internal TextBlock m_ctrlPatternPercentInLow;
        internal TextBlock m_ctrlPatternTargetRangeLabel;
        internal TextBlock m_ctrlPatternTargetRange;
        internal TextBlock m_ctrlPatternNighttimeRangeLabel;
        internal TextBlock m_ctrlPatternNighttimeRange;
        /// <summary>
        /// The last child added to the Pattern tab's DockPanel, so it fills whatever space the
        /// report bar, slider, worst-values block and summary panel leave.
        /// </summary>
        internal WindowsFormsHost m_ctrlPatternControlHost;

        //Hourly Stats tab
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
        /// <summary>
        /// Both rows keep the default star height, so chart and table start with equal halves of
        /// the grid; holding the definitions in fields lets their Height be changed later.
        /// </summary>
        internal RowDefinition m_ctrlHourlyStatsChartRow;
        internal RowDefinition m_ctrlHourlyStatsTableRow;
        internal WindowsFormsHost m_ctrlHourlyStatsModalDayControlHost;
        /// <summary>
        /// A ListView showing 26 columns, stat name, total and the 24 hours, all read from XML rows
        /// through XPath bindings.
        /// </summary>
        internal ListView m_ctrlHourlyStatsDataGrid;
        internal GridView m_ctrlHourlyStatsDataGridView;

        //Hourly Trend tab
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

        //Glucose Distribution tab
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
        /// <summary>
        /// Both columns keep the default star width, so the pie area and the histogram each start
        /// with half the grid; the splitter changes these widths.
        /// </summary>
        internal ColumnDefinition m_ctrlGlucoseDistributionPieGridColumn;
        internal ColumnDefinition m_ctrlGlucoseDistributionHistogramGridColumn;
        /// <summary>
        /// Holds the one time-of-day button built in CreateGlucoseDistributionTab; as the
        /// UniformGrid's only child that button takes the whole cell.
        /// </summary>
        internal UniformGrid m_ctrlTimeOfDayPieButtons;
        /// <summary>
        /// Lies in column 0, aligned right and 5 units wide, so it overlaps the pie column's right
        /// edge; dragging it trades width between column 0 and column 1.
        /// </summary>
        internal GridSplitter m_ctrlGlucoseDistributionSplitter;
        internal WindowsFormsHost m_ctrlHistogramControlHost;

        //Glucose Trend tab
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

        //Daily Stats tab
        internal TabItem m_ctrlDailyStatsTab;
        internal Image m_ctrlDailyStatsTabImage;
        internal TextBlock m_ctrlDailyStatsTabText;
        internal StackPanel PrintButtonsPanelDailyStats;
        internal Button m_ctrlDailyStatsPrintReport;
        internal Button m_ctrlDailyStatsViewReport;
        /// <summary>
        /// Both display check boxes have Checked and Unchecked handlers, and WPF raises those
        /// events whenever IsChecked changes, from code as well as from a click.
        /// </summary>
        internal CheckBox m_ctrlDailyStatsIsDisplayPieCharts;
        internal CheckBox m_ctrlDailyStatsIsDisplayEmptyDays;
        internal TextBox m_ctrlDailyStatsDisplayedSettings;
        internal ComboBox m_ctrlDailyStatsViewSize;
        internal ScrollBar m_ctrlDailyStatsDaysRangeSlider;
        internal Popup m_ctrlDailyStatsPopupDate;
        internal TextBlock m_ctrlDailyStatsPopupDateText;
        /// <summary>
        /// Unlike the hourly tables, this list binds its columns with plain property paths, so its
        /// rows are objects with properties, not XML nodes.
        /// </summary>
        internal ListView m_ctrlDailyStatsDataGrid;
        internal GridView m_ctrlDailyStatsDataGridView;

        //Success Report tab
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
        /// <summary>
        /// Holds both improvement lists, the other-stats list above the range-stats list, stacked
        /// in one StackPanel.
        /// </summary>
        internal TabItem m_ctrlSuccessImprovmentOtherStatsTab;
        internal ListView m_ctrlSuccessImprovementOtherStatsDataGrid;
        /// <summary>
        /// Both improvement lists get the same five columns: name, period 1, period 2, delta and an
        /// image column last.
        /// </summary>
        internal ListView m_ctrlSuccessImprovementRangeStatsDataGrid;
        internal TabItem m_ctrlSuccessAverageGlucoseStatsTab;
        /// <summary>
        /// Shows 25 columns: the stat name followed by 24 hourly XPath columns.
        /// </summary>
        internal ListView m_ctrlSuccessAverageGlucoseStatsDataGrid;
        internal GridView m_ctrlSuccessAverageGlucoseStatsDataGridView;
        /// <summary>
        /// The three chart hosts fill one row of a three-column UniformGrid, left to right in the
        /// order they are declared here.
        /// </summary>
        internal WindowsFormsHost m_ctrlSuccessKeyMetricsHost;
        internal WindowsFormsHost m_ctrlSuccessGlucoseRangesHost;
        internal WindowsFormsHost m_ctrlSuccessAverageGlucoseHost;

        //A1C Records tab
        internal TabItem m_ctrlA1cRecordsTab;
        internal Image m_ctrlA1cRecordsTabImage;
        internal TextBlock m_ctrlA1cRecordsTabText;
        internal Button m_ctrlA1cNewRecord;
        internal Button m_ctrlA1cEditRecord;
        internal Button m_ctrlA1cRemoveRecord;
        /// <summary>
        /// Shows only the three columns AddGridColumns adds, because that helper turns off
        /// automatic column generation.
        /// </summary>
        internal DataGrid m_ctrlA1cRecordsDataGrid;

        //Patients tab
        internal TabItem m_ctrlPatientsTab;
        internal Image m_ctrlPatientsTabImage;
        internal TextBlock m_ctrlPatientsTabText;
        /// <summary>
        /// Kept in a field, whereas the other tabs keep their DockPanels in local variables.
        /// </summary>
        internal DockPanel m_ctrlPatientsPanel;
        internal Button m_ctrlPatientSelectCurrent;
        internal Button m_ctrlPatientEdit;
        internal Button m_ctrlPatientEditTarget;
        internal Button m_ctrlPatientRemove;
        internal Button m_ctrlPatientExportData;
        internal Button m_ctrlPatientImportFile;
        internal Button m_ctrlPatientExportFile;
        internal Button m_ctrlPatientFileSendToSupport;
        /// <summary>
        /// Has 23 explicit columns; column 11 binds PatientInformation.GenderString through a
        /// PatientGenderConverter.
        /// </summary>
        internal DataGrid m_ctrlPatientDataGrid;
        /// <summary>
        /// These two context menu items reuse the click handlers of the Select Current and Edit
        /// buttons, so the same handler runs whether the button or the menu item is used.
        /// </summary>
        internal MenuItem m_ctrlPatientSelectCurrentMenuItem;
        internal MenuItem m_ctrlPatientEditMenuItem;

        //Options tab
        internal TabItem m_ctrlOptionsTab;
        internal Image m_ctrlOptionsTabImage;
        internal TextBlock m_ctrlOptionsTabText;
        internal StackPanel m_ctrlOptionsPanel;
        /// <summary>
        /// Expand-all and collapse-all are reachable both from the options panel's context menu and
        /// from two buttons, and each menu item shares its handler with its button.
        /// </summary>
        internal MenuItem m_ctrlExpandAllOptions;
        internal MenuItem m_ctrlCollapseAllOptions;
        internal Button m_ctrlExpandAllOptionsButton;
        internal Button m_ctrlCollapseAllOptionsButton;

        internal Expander m_ctrlOptionsExpanderGlucoseDisplayUnits;
        internal Label m_ctrlGlucoseDisplayUnitsChooseLabel;
        /// <summary>
        /// These two radio buttons are the only ones in their expander's content panel, so WPF
        /// groups them by parent and checking one unchecks the other. Only Checked is handled, so
        /// the Unchecked event of the button losing its check runs no code.
        /// </summary>
        internal RadioButton m_ctrlGlucoseDisplayUnitsMgdl;
        internal RadioButton m_ctrlGlucoseDisplayUnitsMmol;

        internal Expander m_ctrlOptionsExpanderDataExportType;
        internal Label m_ctrlExportDataFormatChooseLabel;
        internal RadioButton m_ctrlExportDataFormatXml;
        internal RadioButton m_ctrlExportDataFormatTabDelimited;

        internal Expander m_ctrlOptionsExpanderDefaultChart;
        internal Label m_ctrlDefaultChartChooseLabel;
        /// <summary>
        /// The eight default-chart buttons form one exclusive group, share
        /// DefaultChartOption_Checked and are told apart only by their string Tag, from "None" to
        /// "SuccessReport".
        /// </summary>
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
        /// <summary>
        /// The three configure buttons share one click handler and differ only by their Tag, the
        /// boxed int 1, 2 or 3.
        /// </summary>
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
        /// <summary>
        /// The five field pickers and four separators each have a handler of their own, wired in
        /// CreateOptionsTab.
        /// </summary>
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
        /// <summary>
        /// Groups the culture label and culture picker under one Border inside the appearance
        /// section, so the whole culture block is a single element.
        /// </summary>
        internal Border m_ctrlDefaultCultureSection;
        internal Label m_ctrlDefaultCultureLabel;
        /// <summary>
        /// Filled directly through Items with one ComboBoxItem per supported culture. WPF throws if
        /// ItemsSource is set while Items is not empty, so this box cannot later switch to
        /// ItemsSource while those items remain.
        /// </summary>
        internal ComboBox m_ctrlUserSelectedDefaultCulture;
        internal Label m_ctrlTabAppearanceLabel;
        /// <summary>
        /// The only radio buttons in the appearance section's panel, so they form one exclusive
        /// group; their Tags are "ImageAndText", "ImageOnly" and "TextOnly".
        /// </summary>
        internal RadioButton m_ctrlApplicationTabAppearanceImageAndText;
        internal RadioButton m_ctrlApplicationTabAppearanceImageOnly;
        internal RadioButton m_ctrlApplicationTabAppearanceTextOnly;

        internal Expander m_ctrlOptionsExpanderManageOptions;
        internal Button m_ctrlSaveSettingsToFile;
        internal Button m_ctrlLoadSettingsFromFile;
        internal Button m_ctrlResetAllSettings;
        #endregion

        #region Layout
        /// <summary>
        /// Builds the main window layout and connects the control events
        /// </summary>
        private void InitializeComponent()
        {
            thisWindow = this;

            //Command bindings
            CommandBinding closeBinding = new CommandBinding(ApplicationCommands.Close);
            closeBinding.Executed += CommandBinding_Executed;
            closeBinding.CanExecute += CommandBinding_CanExecute;
            CommandBindings.Add(closeBinding);

            CommandBinding quickPrintBinding = new CommandBinding(QuickPrintCommand);
            quickPrintBinding.Executed += CommandBinding_Executed;
            quickPrintBinding.CanExecute += CommandBinding_CanExecute;
            CommandBindings.Add(quickPrintBinding);

            DockPanel root = new DockPanel();

            Menu mainMenu = CreateMainMenu();
            DockPanel.SetDock(mainMenu, Dock.Top);
            root.Children.Add(mainMenu);

            StackPanel toolbar = CreateToolbar();
            DockPanel.SetDock(toolbar, Dock.Top);
            root.Children.Add(toolbar);

            StatusBar statusBar = CreateStatusBar();
            DockPanel.SetDock(statusBar, Dock.Bottom);
            root.Children.Add(statusBar);

            root.Children.Add(CreateMainTabs());

            Content = root;
        }

        /// <summary>
        /// Builds the File, Tools and Help menus. The items' captions are set with the window's
        /// other captions, in DoApplyLanguageMainMenu.
        /// </summary>
        private Menu CreateMainMenu()
        {
            // The underscore in each top-level Header marks an access key, so Alt+F, Alt+T and
            // Alt+H open the File, Tools and Help menus.
            Menu mainMenu = new Menu();

            MenuItem fileMenu = new MenuItem();
            fileMenu.Header = "_File";
            mainMenu.Items.Add(fileMenu);

            // The quick print launcher runs the window's QuickPrintCommand (Ctrl+Q), whose binding
            // calls DoLaunchQuickPrintWindow.
            m_ctrlQuickPrintLauncher = AddMenuItem(fileMenu, null);
            m_ctrlQuickPrintLauncher.Command = QuickPrintCommand;
            // Exit goes through its own Click handler; the Close command binding registered in
            // InitializeComponent is a separate route.
            m_ctrlExitApplication = AddMenuItem(fileMenu, DoHandleClick_ExitApplication);

            MenuItem toolsMenu = new MenuItem();
            toolsMenu.Header = "_Tools";
            mainMenu.Items.Add(toolsMenu);

            m_ctrlResetReceiver = AddMenuItem(toolsMenu, m_ctrlResetReceiver_Click);
            m_ctrlActivateClinicalFeatures = AddMenuItem(toolsMenu, m_ctrlActivateClinicalFeatures_Click);
            m_ctrlBlindTool = AddMenuItem(toolsMenu, m_ctrlBlindTool_Click);
            m_ctrlShowHideBlindedData = AddMenuItem(toolsMenu, m_ctrlShowHideBlindedData_Click);
            // IsCheckable lets WPF toggle this item's check mark on each click without any code of
            // its own.
            m_ctrlShowHideBlindedData.IsCheckable = true;
            m_ctrlUpgradeDM3Database = AddMenuItem(toolsMenu, m_ctrlUpgradeDM3Database_Click);
            m_ctrlCheckR2Driver = AddMenuItem(toolsMenu, m_ctrlCheckR2Driver_Click);
            m_ctrlCheckG4Driver = AddMenuItem(toolsMenu, m_ctrlCheckG4Driver_Click);

            MenuItem helpMenu = new MenuItem();
            helpMenu.Header = "_Help";
            mainMenu.Items.Add(helpMenu);

            m_ctrlHelpAbout = AddMenuItem(helpMenu, m_ctrlHelpAbout_Click);
            m_ctrlOnlineHelp = AddMenuItem(helpMenu, m_ctrlOnlineHelp_Click);
            m_ctrlShowLicenseAgreement = AddMenuItem(helpMenu, m_ctrlShowLicenseAgreement_Click);

            return mainMenu;
        }

        /// <summary>
        /// Lays out the five filter buttons, the patient picker and its indicator left to right in
        /// a horizontal StackPanel, which never wraps its children onto a second line.
        /// </summary>
        private StackPanel CreateToolbar()
        {
            StackPanel toolbar = new StackPanel();
            toolbar.Orientation = Orientation.Horizontal;

            m_ctrlNighttimeRange = AddButton(toolbar, m_ctrlNighttimeRange_Click);
            m_ctrlGlucoseRangeFilter = AddButton(toolbar, m_ctrlGlucoseRangeFilter_Click);
            m_ctrlTimesOfTheDayFilter = AddButton(toolbar, m_ctrlTimesOfTheDayFilter_Click);
            m_ctrlDaysOfTheWeekFilter = AddButton(toolbar, m_ctrlDaysOfTheWeekFilter_Click);
            m_ctrlTargetGlucoseRange = AddButton(toolbar, m_ctrlTargetGlucoseRange_Click);

            m_ctrlMainSelectedPatient = AddChild(toolbar, new ComboBox());
            // The items' SystemDisplayName property supplies the text shown for each entry and for
            // the current selection.
            m_ctrlMainSelectedPatient.DisplayMemberPath = "SystemDisplayName";
            m_ctrlMainSelectedPatient.SelectionChanged += m_ctrlMainSelectedPatient_SelectionChanged;
            m_ctrlMainSelectedPatientIndicator = AddChild(toolbar, new Border());

            return toolbar;
        }

        /// <summary>
        /// Stores the status bar in m_ctrlStatusBar as well as returning it. InitializeComponent
        /// docks it at the bottom before adding the tabs, so the tabs fill only the space above it.
        /// </summary>
        private StatusBar CreateStatusBar()
        {
            m_ctrlStatusBar = new StatusBar();

            m_ctrlCancelStatusItem = new Button();
            m_ctrlCancelStatusItem.Click += m_ctrlCancelStatusItem_Click;
            // StatusBar wraps each control it is given in its own StatusBarItem container, so
            // these four controls become four separate cells of the bar.
            m_ctrlStatusBar.Items.Add(m_ctrlCancelStatusItem);

            m_ctrlStatusItemProgress = new ProgressBar();
            m_ctrlStatusBar.Items.Add(m_ctrlStatusItemProgress);

            m_ctrlStatusMessage = new Label();
            m_ctrlStatusBar.Items.Add(m_ctrlStatusMessage);

            m_ctrlReceiverMessage = new Label();
            m_ctrlStatusBar.Items.Add(m_ctrlReceiverMessage);

            return m_ctrlStatusBar;
        }

        /// <summary>
        /// The TabControl is the root DockPanel's last child, so with DockPanel's default
        /// LastChildFill it takes all the space left by the menu, the toolbar and the status bar.
        /// </summary>
        private TabControl CreateMainTabs()
        {
            m_ctrlMainTabs = new TabControl();
            // SelectionChanged is a bubbling routed event, so this handler also receives selection
            // changes from combo boxes, lists, grids and the nested TabControl inside the tabs
            // unless those are marked handled; sender is always this TabControl, and only
            // e.OriginalSource tells the sources apart.
            m_ctrlMainTabs.SelectionChanged += m_ctrlMainTabs_SelectionChanged;

            // Each Create…Tab call builds all of its tab's controls at once, so every field
            // declared above is assigned before InitializeComponent returns, even for tabs that
            // are never opened.
            m_ctrlMainTabs.Items.Add(CreateHomeTab());
            m_ctrlMainTabs.Items.Add(CreatePatternTab());
            m_ctrlMainTabs.Items.Add(CreateHourlyStatsTab());
            m_ctrlMainTabs.Items.Add(CreateHourlyTrendTab());
            m_ctrlMainTabs.Items.Add(CreateGlucoseDistributionTab());
            m_ctrlMainTabs.Items.Add(CreateGlucoseTrendTab());
            m_ctrlMainTabs.Items.Add(CreateDailyStatsTab());
            m_ctrlMainTabs.Items.Add(CreateSuccessReportTab());
            m_ctrlMainTabs.Items.Add(CreateA1cRecordsTab());
            m_ctrlMainTabs.Items.Add(CreatePatientsTab());
            m_ctrlMainTabs.Items.Add(CreateOptionsTab());

            return m_ctrlMainTabs;
        }
        #endregion

        #region Tabs
        private TabItem CreateHomeTab()
        {
            m_ctrlHomeTab = CreateTabItem(out m_ctrlHomeTabImage, out m_ctrlHomeTabText);

            DockPanel homePanel = new DockPanel();

            m_ctrlWebPortalBorder = new Border();
            // With no row or column definitions the Grid has one cell, so the browser and the
            // Windows Forms host added next both fill it and overlap.
            Grid portalGrid = new Grid();
            m_ctrlWebPortalBrowser = AddChild(portalGrid, new WebBrowser());
            m_ctrlProxyWinFormsHost = AddChild(portalGrid, new WindowsFormsHost());
            m_ctrlWebPortalBorder.Child = portalGrid;

            TextBlock linkText = new TextBlock();
            m_ctrlHomeTabHyperlink = new Hyperlink();
            // Hyperlink is an inline element, so it is placed inside the TextBlock's Inlines and
            // raises Click there.
            m_ctrlHomeTabHyperlink.Click += m_ctrlHomeTabHyperlink_Click;
            linkText.Inlines.Add(m_ctrlHomeTabHyperlink);
            DockPanel.SetDock(linkText, Dock.Bottom);

            // The link text is docked at the bottom and added before the portal border, so the
            // border, as the panel's last child, fills the rest of the tab above the link.
            homePanel.Children.Add(linkText);
            homePanel.Children.Add(m_ctrlWebPortalBorder);

            m_ctrlHomeTab.Content = homePanel;
            return m_ctrlHomeTab;
        }

        private TabItem CreatePatternTab()
        {
            m_ctrlPatternTab = CreateTabItem(out m_ctrlPatternTabImage, out m_ctrlPatternTabText);

            DockPanel patternPanel = new DockPanel();
            // Docked first, the report bar takes the top edge; the slider, the worst-values block
            // and the summary panel are docked top after it and stack below it in that order.
            StackPanel reportBar = AddDockedBar(patternPanel, Dock.Top);

            // A StackPanel's default orientation is vertical, so the print and view buttons stack
            // on top of each other inside the horizontal report bar.
            PrintButtonsPanelPattern = AddChild(reportBar, new StackPanel());
            m_ctrlPatternPrintReport = AddButton(PrintButtonsPanelPattern, m_ctrlPatternPrintReport_Click);
            m_ctrlPatternViewReport = AddButton(PrintButtonsPanelPattern, m_ctrlPatternViewReport_Click);
            m_ctrlPatternDisplayedSettings = AddChild(reportBar, new TextBox());
            m_ctrlPatternViewSize = AddChild(reportBar, new ComboBox());
            // A Binding with no path makes the combo's items the DataContext object itself, and no
            // DataContext is set here, so the list stays empty until one is inherited or assigned.
            m_ctrlPatternViewSize.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            m_ctrlPatternViewSize.SelectionChanged += m_ctrlPatternViewSize_SelectionChanged;

            // The slider and its date popup are docked under the report bar; the popup and its
            // text come back through the out parameters into this tab's own fields.
            m_ctrlPatternDaysRangeSlider = AddDaysRangeSlider(patternPanel, out m_ctrlPatternPopupDate, out m_ctrlPatternPopupDateText);
            m_ctrlPatternDaysRangeSlider.Scroll += m_ctrlPatternDaysRangeSlider_Scroll;

            //Worst lows and highs
            Border worstBorder = new Border();
            // MouseLeave is on the whole border, while MouseEnter is on each row's worst-value text.
            // Details appear when the pointer enters one row, and are dismissed only when it
            // leaves the block.
            worstBorder.MouseLeave += m_ctrlPatternWorst_MouseLeave;
            // Docked top after the slider, so the worst-values block sits right under it.
            DockPanel.SetDock(worstBorder, Dock.Top);
            patternPanel.Children.Add(worstBorder);
            StackPanel worstPanel = new StackPanel();
            worstBorder.Child = worstPanel;

            // Each of the four rows holds, left to right, a label, the worst value, a count and a
            // details text; they are nighttime lows, daytime lows, nighttime highs, then daytime
            // highs.
            StackPanel row = AddRow(worstPanel);
            m_ctrlPatternNighttimeLowsLabel = AddChild(row, new TextBlock());
            m_ctrlPatternNighttimeLowsWorst = AddChild(row, new TextBlock());
            m_ctrlPatternNighttimeLowsCount = AddChild(row, new TextBlock());
            // The details text block is not kept in a field. It has no handler of its own.
            AddChild(row, new TextBlock());
            m_ctrlPatternNighttimeLowsWorst.MouseEnter += m_ctrlPatternNighttimeLowsWorst_MouseEnter;

            row = AddRow(worstPanel);
            m_ctrlPatternDaytimeLowsLabel = AddChild(row, new TextBlock());
            m_ctrlPatternDaytimeLowsWorst = AddChild(row, new TextBlock());
            m_ctrlPatternDaytimeLowsCount = AddChild(row, new TextBlock());
            AddChild(row, new TextBlock());
            m_ctrlPatternDaytimeLowsWorst.MouseEnter += m_ctrlPatternDaytimeLowsWorst_MouseEnter;

            row = AddRow(worstPanel);
            m_ctrlPatternNighttimeHighsLabel = AddChild(row, new TextBlock());
            m_ctrlPatternNighttimeHighsWorst = AddChild(row, new TextBlock());
            m_ctrlPatternNighttimeHighsCount = AddChild(row, new TextBlock());
            AddChild(row, new TextBlock());
            m_ctrlPatternNighttimeHighsWorst.MouseEnter += m_ctrlPatternNighttimeHighsWorst_MouseEnter;

            row = AddRow(worstPanel);
            m_ctrlPatternDaytimeHighsLabel = AddChild(row, new TextBlock());
            m_ctrlPatternDaytimeHighsWorst = AddChild(row, new TextBlock());
            m_ctrlPatternDaytimeHighsCount = AddChild(row, new TextBlock());
            AddChild(row, new TextBlock());
            m_ctrlPatternDaytimeHighsWorst.MouseEnter += m_ctrlPatternDaytimeHighsWorst_MouseEnter;

            //Summary statistics
            StackPanel summaryPanel = new StackPanel();
            // Docked top after the worst-values border, so the summary statistics appear below it.
            DockPanel.SetDock(summaryPanel, Dock.Top);
            patternPanel.Children.Add(summaryPanel);

            m_ctrlFakeInsightsSummaryText = AddChild(summaryPanel, new TextBlock());

            row = AddRow(summaryPanel);
            m_ctrlPatternAverageGlucoseLabel = AddChild(row, new TextBlock());
            m_ctrlPatternAverageGlucoseValue = AddChild(row, new TextBlock());

            row = AddRow(summaryPanel);
            m_ctrlPatternDaysWithGlucoseLabel = AddChild(row, new TextBlock());
            m_ctrlPatternDaysWithGlucose = AddChild(row, new TextBlock());

            row = AddRow(summaryPanel);
            m_ctrlPatternMetersPerDayLabel = AddChild(row, new TextBlock());
            m_ctrlPatternMetersPerDay = AddChild(row, new TextBlock());

            row = AddRow(summaryPanel);
            m_ctrlPatternStandardDeviationLabel = AddChild(row, new TextBlock());
            m_ctrlPatternStandardDeviation = AddChild(row, new TextBlock());

            row = AddRow(summaryPanel);
            // The pie image and the vertical percentage panel share one horizontal row, so the
            // three percentages stand to the right of the chart.
            m_ctrlPatternTargetPieChart = AddChild(row, new Image());
            // Vertical by default, so the high, target and low texts stack top to bottom in that
            // order.
            StackPanel percentPanel = AddChild(row, new StackPanel());
            m_ctrlPatternPercentInHigh = AddChild(percentPanel, new TextBlock());
            m_ctrlPatternPercentInTarget = AddChild(percentPanel, new TextBlock());
            m_ctrlPatternPercentInLow = AddChild(percentPanel, new TextBlock());

            row = AddRow(summaryPanel);
            m_ctrlPatternTargetRangeLabel = AddChild(row, new TextBlock());
            m_ctrlPatternTargetRange = AddChild(row, new TextBlock());

            row = AddRow(summaryPanel);
            m_ctrlPatternNighttimeRangeLabel = AddChild(row, new TextBlock());
            m_ctrlPatternNighttimeRange = AddChild(row, new TextBlock());

            // Added last and undocked, so DockPanel's LastChildFill gives the chart host all
            // remaining space of the tab.
            m_ctrlPatternControlHost = AddChild(patternPanel, new WindowsFormsHost());

            m_ctrlPatternTab.Content = patternPanel;
            return m_ctrlPatternTab;
        }

        /// <summary>
        /// The report bar, the slider and a chart-over-table grid are docked in that order; the
        /// grid is added last and fills the rest of the tab.
        /// </summary>
        private TabItem CreateHourlyStatsTab()
        {
            m_ctrlHourlyStatsTab = CreateTabItem(out m_ctrlHourlyStatsTabImage, out m_ctrlHourlyStatsTabText);

            DockPanel hourlyStatsPanel = new DockPanel();
            StackPanel reportBar = AddDockedBar(hourlyStatsPanel, Dock.Top);

            PrintButtonsPanelHourlyStats = AddChild(reportBar, new StackPanel());
            m_ctrlHourlyStatsPrintReport = AddButton(PrintButtonsPanelHourlyStats, m_ctrlHourlyStatsPrintReport_Click);
            m_ctrlHourlyStatsViewReport = AddButton(PrintButtonsPanelHourlyStats, m_ctrlHourlyStatsViewReport_Click);
            m_ctrlHourlyStatsDisplayedSettings = AddChild(reportBar, new TextBox());
            m_ctrlHourlyStatsViewSize = AddChild(reportBar, new ComboBox());
            m_ctrlHourlyStatsViewSize.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            m_ctrlHourlyStatsViewSize.SelectionChanged += m_ctrlHourlyStatsViewSize_SelectionChanged;

            m_ctrlHourlyStatsDaysRangeSlider = AddDaysRangeSlider(hourlyStatsPanel, out m_ctrlHourlyStatsPopupDate, out m_ctrlHourlyStatsPopupDateText);
            m_ctrlHourlyStatsDaysRangeSlider.Scroll += m_ctrlHourlyStatsDaysRangeSlider_Scroll;

            // AddChartTableGrid creates the chart host in the upper row and the list in the lower
            // row and returns all five parts through out parameters, so the tab's fields are set
            // in this one call.
            AddChartTableGrid(hourlyStatsPanel, out m_ctrlHourlyStatsChartRow, out m_ctrlHourlyStatsTableRow,
                out m_ctrlHourlyStatsModalDayControlHost, out m_ctrlHourlyStatsDataGrid, out m_ctrlHourlyStatsDataGridView);
            // HourColumns yields 26 paths here: "@StatName", "@Total", then "@Hour1" to "@Hour24";
            // every one starts with "@", so every column binds by XPath.
            AddListColumns(m_ctrlHourlyStatsDataGrid, m_ctrlHourlyStatsDataGridView, HourColumns("@StatName", "@Total"));

            m_ctrlHourlyStatsTab.Content = hourlyStatsPanel;
            return m_ctrlHourlyStatsTab;
        }

        /// <summary>
        /// Built exactly like the Hourly Stats tab with its own fields and handlers, so a layout
        /// change made to one tab is not picked up by the other.
        /// </summary>
        private TabItem CreateHourlyTrendTab()
        {
            m_ctrlHourlyTrendTab = CreateTabItem(out m_ctrlHourlyTrendTabImage, out m_ctrlHourlyTrendTabText);

            DockPanel hourlyTrendPanel = new DockPanel();
            StackPanel reportBar = AddDockedBar(hourlyTrendPanel, Dock.Top);

            PrintButtonsPanelHourlyTrend = AddChild(reportBar, new StackPanel());
            m_ctrlHourlyTrendPrintReport = AddButton(PrintButtonsPanelHourlyTrend, m_ctrlHourlyTrendPrintReport_Click);
            m_ctrlHourlyTrendViewReport = AddButton(PrintButtonsPanelHourlyTrend, m_ctrlHourlyTrendViewReport_Click);
            m_ctrlHourlyTrendDisplayedSettings = AddChild(reportBar, new TextBox());
            m_ctrlHourlyTrendViewSize = AddChild(reportBar, new ComboBox());
            m_ctrlHourlyTrendViewSize.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            m_ctrlHourlyTrendViewSize.SelectionChanged += m_ctrlHourlyTrendViewSize_SelectionChanged;

            m_ctrlHourlyTrendDaysRangeSlider = AddDaysRangeSlider(hourlyTrendPanel, out m_ctrlHourlyTrendPopupDate, out m_ctrlHourlyTrendPopupDateText);
            m_ctrlHourlyTrendDaysRangeSlider.Scroll += m_ctrlHourlyTrendDaysRangeSlider_Scroll;

            AddChartTableGrid(hourlyTrendPanel, out m_ctrlHourlyTrendChartRow, out m_ctrlHourlyTrendTableRow,
                out m_ctrlHourlyTrendModalDayControlHost, out m_ctrlHourlyTrendDataGrid, out m_ctrlHourlyTrendDataGridView);
            AddListColumns(m_ctrlHourlyTrendDataGrid, m_ctrlHourlyTrendDataGridView, HourColumns("@StatName", "@Total"));

            m_ctrlHourlyTrendTab.Content = hourlyTrendPanel;
            return m_ctrlHourlyTrendTab;
        }

        /// <summary>
        /// Uses the same report bar and slider as the other chart tabs, then a two-column grid with
        /// the pie charts on the left and the histogram on the right.
        /// </summary>
        private TabItem CreateGlucoseDistributionTab()
        {
            m_ctrlGlucoseDistributionTab = CreateTabItem(out m_ctrlGlucoseDistributionTabImage, out m_ctrlGlucoseDistributionTabText);

            DockPanel distributionPanel = new DockPanel();
            StackPanel reportBar = AddDockedBar(distributionPanel, Dock.Top);

            PrintButtonsPanelDistribution = AddChild(reportBar, new StackPanel());
            m_ctrlDistributionPrintReport = AddButton(PrintButtonsPanelDistribution, m_ctrlDistributionPrintReport_Click);
            m_ctrlDistributionViewReport = AddButton(PrintButtonsPanelDistribution, m_ctrlDistributionViewReport_Click);
            m_ctrlDistributionDisplayedSettings = AddChild(reportBar, new TextBox());
            m_ctrlDistributionViewSize = AddChild(reportBar, new ComboBox());
            m_ctrlDistributionViewSize.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            m_ctrlDistributionViewSize.SelectionChanged += m_ctrlDistributionViewSize_SelectionChanged;

            m_ctrlDistributionDaysRangeSlider = AddDaysRangeSlider(distributionPanel, out m_ctrlDistributionPopupDate, out m_ctrlDistributionPopupDateText);
            m_ctrlDistributionDaysRangeSlider.Scroll += m_ctrlDistributionDaysRangeSlider_Scroll;

            //Pie charts on the left, histogram on the right
            m_ctrlGlucoseDistributionGrid = AddChild(distributionPanel, new Grid());
            m_ctrlGlucoseDistributionPieGridColumn = new ColumnDefinition();
            m_ctrlGlucoseDistributionHistogramGridColumn = new ColumnDefinition();
            m_ctrlGlucoseDistributionGrid.ColumnDefinitions.Add(m_ctrlGlucoseDistributionPieGridColumn);
            m_ctrlGlucoseDistributionGrid.ColumnDefinitions.Add(m_ctrlGlucoseDistributionHistogramGridColumn);

            // No column is set, so the UniformGrid stays in column 0, the pie column.
            m_ctrlTimeOfDayPieButtons = AddChild(m_ctrlGlucoseDistributionGrid, new UniformGrid());
            Button timeOfDayButton = AddChild(m_ctrlTimeOfDayPieButtons, new Button());
            // This button is kept in no field, so code can reach it only through the UniformGrid's
            // children or through an event's sender.
            timeOfDayButton.SizeChanged += DistributionTimeOfDayImage_SizeChanged;
            timeOfDayButton.Click += DistributionTimeOfDayButton_Click;

            m_ctrlGlucoseDistributionSplitter = AddChild(m_ctrlGlucoseDistributionGrid, new GridSplitter());
            m_ctrlGlucoseDistributionSplitter.HorizontalAlignment = HorizontalAlignment.Right;
            // Five units is the whole draggable width of the splitter.
            m_ctrlGlucoseDistributionSplitter.Width = 5;

            m_ctrlHistogramControlHost = AddChild(m_ctrlGlucoseDistributionGrid, new WindowsFormsHost());
            // Grid.SetColumn moves the histogram host into the second column; without it the host
            // would also sit in column 0, over the pies.
            Grid.SetColumn(m_ctrlHistogramControlHost, 1);

            m_ctrlGlucoseDistributionTab.Content = distributionPanel;
            return m_ctrlGlucoseDistributionTab;
        }

        /// <summary>
        /// Has the usual report bar and slider plus a second print/view pair for the strip report
        /// and a check box in the bar.
        /// </summary>
        private TabItem CreateGlucoseTrendTab()
        {
            m_ctrlGlucoseTrendTab = CreateTabItem(out m_ctrlGlucoseTrendTabImage, out m_ctrlGlucoseTrendTabText);

            DockPanel glucoseTrendPanel = new DockPanel();
            StackPanel reportBar = AddDockedBar(glucoseTrendPanel, Dock.Top);

            PrintButtonsPanelGlucoseTrend = AddChild(reportBar, new StackPanel());
            m_ctrlGlucoseTrendPrintReport = AddButton(PrintButtonsPanelGlucoseTrend, m_ctrlGlucoseTrendPrintReport_Click);
            m_ctrlGlucoseTrendViewReport = AddButton(PrintButtonsPanelGlucoseTrend, m_ctrlGlucoseTrendViewReport_Click);
            // The strip print and view buttons join the same vertical panel as the trend buttons,
            // so that panel holds four buttons here.
            m_ctrlGlucoseTrendStripPrintReport = AddButton(PrintButtonsPanelGlucoseTrend, m_ctrlGlucoseTrendStripPrintReport_Click);
            m_ctrlGlucoseTrendStripViewReport = AddButton(PrintButtonsPanelGlucoseTrend, m_ctrlGlucoseTrendStripViewReport_Click);

            // The check box sits in the report bar next to the buttons panel; both Checked and
            // Unchecked are handled, so each change of state runs one of the two handlers.
            m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments = AddChild(reportBar, new CheckBox());
            m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments.Checked += m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments_Checked;
            m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments.Unchecked += m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments_Unchecked;

            m_ctrlGlucoseTrendDisplayedSettings = AddChild(reportBar, new TextBox());
            m_ctrlGlucoseTrendViewSize = AddChild(reportBar, new ComboBox());
            m_ctrlGlucoseTrendViewSize.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            m_ctrlGlucoseTrendViewSize.SelectionChanged += m_ctrlGlucoseTrendViewSize_SelectionChanged;

            m_ctrlGlucoseTrendDaysRangeSlider = AddDaysRangeSlider(glucoseTrendPanel, out m_ctrlGlucoseTrendPopupDate, out m_ctrlGlucoseTrendPopupDateText);
            m_ctrlGlucoseTrendDaysRangeSlider.Scroll += m_ctrlGlucoseTrendDaysRangeSlider_Scroll;

            // The last child of the tab's DockPanel, so the chart host fills everything below the
            // slider.
            m_ctrlGlucoseTrendControlHost = AddChild(glucoseTrendPanel, new WindowsFormsHost());

            m_ctrlGlucoseTrendTab.Content = glucoseTrendPanel;
            return m_ctrlGlucoseTrendTab;
        }

        /// <summary>
        /// The report bar carries two check boxes besides the buttons, and the tab's body is a
        /// single list instead of a chart host.
        /// </summary>
        private TabItem CreateDailyStatsTab()
        {
            m_ctrlDailyStatsTab = CreateTabItem(out m_ctrlDailyStatsTabImage, out m_ctrlDailyStatsTabText);

            DockPanel dailyStatsPanel = new DockPanel();
            StackPanel reportBar = AddDockedBar(dailyStatsPanel, Dock.Top);

            PrintButtonsPanelDailyStats = AddChild(reportBar, new StackPanel());
            m_ctrlDailyStatsPrintReport = AddButton(PrintButtonsPanelDailyStats, m_ctrlDailyStatsPrintReport_Click);
            m_ctrlDailyStatsViewReport = AddButton(PrintButtonsPanelDailyStats, m_ctrlDailyStatsViewReport_Click);

            m_ctrlDailyStatsIsDisplayPieCharts = AddChild(reportBar, new CheckBox());
            m_ctrlDailyStatsIsDisplayPieCharts.Checked += m_ctrlDailyStatsIsDisplayPieCharts_Checked;
            m_ctrlDailyStatsIsDisplayPieCharts.Unchecked += m_ctrlDailyStatsIsDisplayPieCharts_Unchecked;

            m_ctrlDailyStatsIsDisplayEmptyDays = AddChild(reportBar, new CheckBox());
            m_ctrlDailyStatsIsDisplayEmptyDays.Checked += m_ctrlDailyStatsIsDisplayEmptyDays_Checked;
            m_ctrlDailyStatsIsDisplayEmptyDays.Unchecked += m_ctrlDailyStatsIsDisplayEmptyDays_Unchecked;

            m_ctrlDailyStatsDisplayedSettings = AddChild(reportBar, new TextBox());
            m_ctrlDailyStatsViewSize = AddChild(reportBar, new ComboBox());
            m_ctrlDailyStatsViewSize.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            m_ctrlDailyStatsViewSize.SelectionChanged += m_ctrlDailyStatsViewSize_SelectionChanged;

            m_ctrlDailyStatsDaysRangeSlider = AddDaysRangeSlider(dailyStatsPanel, out m_ctrlDailyStatsPopupDate, out m_ctrlDailyStatsPopupDateText);
            m_ctrlDailyStatsDaysRangeSlider.Scroll += m_ctrlDailyStatsDaysRangeSlider_Scroll;

            // The GridView is created before the ListView and handed over through View; WPF does
            // not allow one view object to serve two ListViews.
            m_ctrlDailyStatsDataGridView = new GridView();
            m_ctrlDailyStatsDataGrid = AddChild(dailyStatsPanel, new ListView());
            m_ctrlDailyStatsDataGrid.View = m_ctrlDailyStatsDataGridView;
            // AddImageColumn runs before AddListColumns, so the image is the first of 17 columns,
            // ahead of the 16 text columns; only it gets a fixed Width of 90, the text columns
            // keep automatic width.
            AddImageColumn(m_ctrlDailyStatsDataGridView, "MediaImage").Width = 90;
            // None of these paths begins with "@", so each becomes a property-path binding on the
            // row objects; AddListColumns also binds the list's items to its DataContext.
            AddListColumns(m_ctrlDailyStatsDataGrid, m_ctrlDailyStatsDataGridView, "DisplayableDate", "DisplayablePercentageTarget", "DisplayablePercentageLow",
                "DisplayablePercentageHigh", "Count", "DisplayableMinValue", "DisplayableMean", "DisplayableMaxValue", "DisplayableStandardDeviation",
                "DisplayableQuartile25", "DisplayableMedian", "DisplayableQuartile75", "DisplayableInterQuartileRange", "DisplayableEstimatedStandardDeviation",
                "DisplayableStandardErrorOfMean", "DisplayableCoefficientOfVariation");

            m_ctrlDailyStatsTab.Content = dailyStatsPanel;
            return m_ctrlDailyStatsTab;
        }

        private TabItem CreateSuccessReportTab()
        {
            m_ctrlSuccessReportTab = CreateTabItem(out m_ctrlSuccessReportTabImage, out m_ctrlSuccessReportTabText);

            DockPanel successPanel = new DockPanel();
            StackPanel reportBar = AddDockedBar(successPanel, Dock.Top);

            // Here the print and view buttons go straight into the report bar instead of into a
            // separate buttons panel as on the chart tabs.
            m_ctrlSuccessReportPrintReport = AddButton(reportBar, m_ctrlSuccessReportPrintReport_Click);
            m_ctrlSuccessReportViewReport = AddButton(reportBar, m_ctrlSuccessReportViewReport_Click);

            m_ctrlSuccessReportPeriodOption = AddChild(reportBar, new ComboBox());
            // The items are pairs of caption and period; the handler reads the period.
            m_ctrlSuccessReportPeriodOption.DisplayMemberPath = "Key";
            m_ctrlSuccessReportPeriodOption.SelectedValuePath = "Value";
            m_ctrlSuccessReportPeriodOption.SelectionChanged += m_ctrlSuccessReportPeriodOption_SelectionChanged;

            // Each period has a label followed by a date picker; either date change raises its own
            // handler.
            m_ctrlPeriod1Label = AddChild(reportBar, new Label());
            m_ctrlSuccessReportPeriod1Date = AddChild(reportBar, new DatePicker());
            m_ctrlSuccessReportPeriod1Date.SelectedDateChanged += m_ctrlSuccessReportPeriod1Date_SelectedDateChanged;

            m_ctrlPeriod2Label = AddChild(reportBar, new Label());
            m_ctrlSuccessReportPeriod2Date = AddChild(reportBar, new DatePicker());
            m_ctrlSuccessReportPeriod2Date.SelectedDateChanged += m_ctrlSuccessReportPeriod2Date_SelectedDateChanged;

            //Statistics tables
            TabControl statsTabs = new TabControl();
            // Docked to the bottom and added before the charts grid, so the statistics tabs sit
            // under the charts, and the charts, added last, fill the space above.
            DockPanel.SetDock(statsTabs, Dock.Bottom);
            successPanel.Children.Add(statsTabs);

            m_ctrlSuccessImprovmentOtherStatsTab = new TabItem();
            StackPanel improvementPanel = new StackPanel();
            m_ctrlSuccessImprovementOtherStatsDataGrid = AddChild(improvementPanel, new ListView());
            m_ctrlSuccessImprovementRangeStatsDataGrid = AddChild(improvementPanel, new ListView());
            // Each improvement list gets its own GridView inside the loop, since WPF refuses to
            // share one view object between two ListViews.
            foreach (ListView statsList in new[] { m_ctrlSuccessImprovementOtherStatsDataGrid, m_ctrlSuccessImprovementRangeStatsDataGrid })
            {
                GridView statsView = new GridView();
                statsList.View = statsView;
                AddListColumns(statsList, statsView, "@StatName", "@StatPeriod1", "@StatPeriod2", "@Delta");
                // AddImageColumn runs after AddListColumns, so here the image is the fifth and
                // last column.
                AddImageColumn(statsView, "@Image");
            }
            m_ctrlSuccessImprovmentOtherStatsTab.Content = improvementPanel;
            statsTabs.Items.Add(m_ctrlSuccessImprovmentOtherStatsTab);

            m_ctrlSuccessAverageGlucoseStatsTab = new TabItem();
            m_ctrlSuccessAverageGlucoseStatsDataGridView = new GridView();
            m_ctrlSuccessAverageGlucoseStatsDataGrid = new ListView();
            m_ctrlSuccessAverageGlucoseStatsDataGrid.View = m_ctrlSuccessAverageGlucoseStatsDataGridView;
            // HourColumns("@StatName") yields 25 paths, "@StatName" then "@Hour1" to "@Hour24".
            AddListColumns(m_ctrlSuccessAverageGlucoseStatsDataGrid, m_ctrlSuccessAverageGlucoseStatsDataGridView, HourColumns("@StatName"));
            // The list is the tab's content directly, with no panel around it.
            m_ctrlSuccessAverageGlucoseStatsTab.Content = m_ctrlSuccessAverageGlucoseStatsDataGrid;
            statsTabs.Items.Add(m_ctrlSuccessAverageGlucoseStatsTab);

            //Charts
            UniformGrid chartsGrid = new UniformGrid();
            // Columns = 3 with three children gives one row of three equal cells.
            chartsGrid.Columns = 3;
            m_ctrlSuccessKeyMetricsHost = AddChild(chartsGrid, new WindowsFormsHost());
            m_ctrlSuccessGlucoseRangesHost = AddChild(chartsGrid, new WindowsFormsHost());
            m_ctrlSuccessAverageGlucoseHost = AddChild(chartsGrid, new WindowsFormsHost());
            // Added last, undocked, so it fills the space above the bottom-docked statistics tabs.
            successPanel.Children.Add(chartsGrid);

            m_ctrlSuccessReportTab.Content = successPanel;
            return m_ctrlSuccessReportTab;
        }

        /// <summary>
        /// Three buttons in a top bar over a record grid that fills the rest of the tab.
        /// </summary>
        private TabItem CreateA1cRecordsTab()
        {
            m_ctrlA1cRecordsTab = CreateTabItem(out m_ctrlA1cRecordsTabImage, out m_ctrlA1cRecordsTabText);

            DockPanel a1cPanel = new DockPanel();
            StackPanel buttonBar = AddDockedBar(a1cPanel, Dock.Top);

            m_ctrlA1cNewRecord = AddButton(buttonBar, m_ctrlA1cNewRecord_Click);
            m_ctrlA1cEditRecord = AddButton(buttonBar, m_ctrlA1cEditRecord_Click);
            m_ctrlA1cRemoveRecord = AddButton(buttonBar, m_ctrlA1cRemoveRecord_Click);

            m_ctrlA1cRecordsDataGrid = AddChild(a1cPanel, new DataGrid());
            // Id, TimeStamp and Value are property paths, so each becomes a plain binding on the
            // row objects.
            AddGridColumns(m_ctrlA1cRecordsDataGrid, "Id", "TimeStamp", "Value");
            m_ctrlA1cRecordsDataGrid.SelectionChanged += m_ctrlA1cRecordsDataGrid_SelectionChanged;
            // MouseDoubleClick fires for a double-click anywhere on the DataGrid, also on a header
            // or on empty space with no row under the pointer.
            m_ctrlA1cRecordsDataGrid.MouseDoubleClick += m_ctrlA1cRecordsDataGrid_MouseDoubleClick;

            m_ctrlA1cRecordsTab.Content = a1cPanel;
            return m_ctrlA1cRecordsTab;
        }

        /// <summary>
        /// A button bar over the patient grid, which also carries a context menu reusing two of the
        /// buttons' handlers.
        /// </summary>
        private TabItem CreatePatientsTab()
        {
            m_ctrlPatientsTab = CreateTabItem(out m_ctrlPatientsTabImage, out m_ctrlPatientsTabText);

            m_ctrlPatientsPanel = new DockPanel();
            StackPanel buttonBar = AddDockedBar(m_ctrlPatientsPanel, Dock.Top);

            // The buttons appear left to right in the order they are added.
            m_ctrlPatientSelectCurrent = AddButton(buttonBar, m_ctrlPatientSelectCurrent_Click);
            m_ctrlPatientEdit = AddButton(buttonBar, m_ctrlPatientEdit_Click);
            m_ctrlPatientEditTarget = AddButton(buttonBar, m_ctrlPatientEditTarget_Click);
            m_ctrlPatientRemove = AddButton(buttonBar, m_ctrlPatientRemove_Click);
            m_ctrlPatientExportData = AddButton(buttonBar, m_ctrlPatientExportData_Click);
            m_ctrlPatientImportFile = AddButton(buttonBar, m_ctrlPatientImportFile_Click);
            m_ctrlPatientExportFile = AddButton(buttonBar, m_ctrlPatientExportFile_Click);
            m_ctrlPatientFileSendToSupport = AddButton(buttonBar, m_ctrlPatientFileSendToSupport_Click);

            // The last child of the panel, so the grid fills everything below the button bar.
            m_ctrlPatientDataGrid = AddChild(m_ctrlPatientsPanel, new DataGrid());
            // Index 11 in this list is "PatientInformation.GenderString", and the next statement
            // fetches the converter's column by that index; inserting or removing a path before it
            // moves the converter onto another column. The casts hold because AddGridColumns adds
            // only DataGridTextColumns and CreateColumnBinding returns a Binding.
            AddGridColumns(m_ctrlPatientDataGrid, "Id", "SystemDisplayName", "PatientInformation.SerialNumber", "PatientInformation.FirstName",
                "PatientInformation.LastName", "PatientInformation.MiddleName", "PatientInformation.Initials", "PatientInformation.DisplayName",
                "PatientInformation.PatientNumber", "PatientInformation.PatientIdentifier", "PatientInformation.OtherIdentifier",
                "PatientInformation.GenderString", "PatientInformation.DateOfBirth", "PatientInformation.DoctorsName", "PatientInformation.EMail",
                "PatientInformation.PhoneNumber", "PatientInformation.PhoneExtension", "PatientInformation.SiteIdentifier",
                "PatientInformation.StudyIdentifier", "DateCreated", "LastDownloadTimeStamp", "KeepPrivate", "PatientInformation.Comments");
            ((Binding)((DataGridTextColumn)m_ctrlPatientDataGrid.Columns[11]).Binding).Converter = new PatientGenderConverter();
            m_ctrlPatientDataGrid.SelectionChanged += m_ctrlPatientDataGrid_SelectionChanged;
            // Like the A1c grid, this also fires for a double-click on a header or on empty space,
            // not only on a row.
            m_ctrlPatientDataGrid.MouseDoubleClick += m_ctrlPatientDataGrid_MouseDoubleClick;

            ContextMenu patientMenu = new ContextMenu();
            m_ctrlPatientSelectCurrentMenuItem = AddMenuItem(patientMenu, m_ctrlPatientSelectCurrent_Click);
            m_ctrlPatientEditMenuItem = AddMenuItem(patientMenu, m_ctrlPatientEdit_Click);
            // Opened by a right-click anywhere on the grid, so the menu items can run with no row
            // selected.
            m_ctrlPatientDataGrid.ContextMenu = patientMenu;

            m_ctrlPatientsTab.Content = m_ctrlPatientsPanel;
            return m_ctrlPatientsTab;
        }

        /// <summary>
        /// A vertical stack of collapsible option sections inside a ScrollViewer, topped by a row
        /// with expand-all and collapse-all buttons.
        /// </summary>
        private TabItem CreateOptionsTab()
        {
            m_ctrlOptionsTab = CreateTabItem(out m_ctrlOptionsTabImage, out m_ctrlOptionsTabText);

            m_ctrlOptionsPanel = new StackPanel();

            // The context menu belongs to the options panel, so a right-click on any part of the
            // panel that does not handle the click itself opens it.
            ContextMenu optionsMenu = new ContextMenu();
            m_ctrlExpandAllOptions = AddMenuItem(optionsMenu, m_ctrlExpandAllOptions_Click);
            m_ctrlCollapseAllOptions = AddMenuItem(optionsMenu, m_ctrlCollapseAllOptions_Click);
            m_ctrlOptionsPanel.ContextMenu = optionsMenu;

            // This row is the panel's first child, so the two buttons stay above every section.
            StackPanel row = AddRow(m_ctrlOptionsPanel);
            m_ctrlExpandAllOptionsButton = AddButton(row, m_ctrlExpandAllOptions_Click);
            m_ctrlCollapseAllOptionsButton = AddButton(row, m_ctrlCollapseAllOptions_Click);

            //Glucose display units
            StackPanel section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderGlucoseDisplayUnits);
            // AddExpander returned the expander's content panel, which serves as this section;
            // controls added to it appear inside the expander.
            m_ctrlGlucoseDisplayUnitsChooseLabel = AddChild(section, new Label());
            m_ctrlGlucoseDisplayUnitsMgdl = AddRadioButton(section, m_ctrlGlucoseDisplayUnitsMgdl_Checked);
            m_ctrlGlucoseDisplayUnitsMmol = AddRadioButton(section, m_ctrlGlucoseDisplayUnitsMmol_Checked);

            //Data export type
            section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderDataExportType);
            m_ctrlExportDataFormatChooseLabel = AddChild(section, new Label());
            // The two format buttons sit in a different panel from the units buttons, so they form
            // a group of their own and do not affect the units choice.
            m_ctrlExportDataFormatXml = AddRadioButton(section, m_ctrlExportDataFormatXml_Checked);
            m_ctrlExportDataFormatTabDelimited = AddRadioButton(section, m_ctrlExportDataFormatTabDelimited_Checked);

            //Default chart
            section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderDefaultChart);
            m_ctrlDefaultChartChooseLabel = AddChild(section, new Label());
            // Each default-chart button carries a string Tag naming its choice, which is the only
            // thing that tells the eight apart inside their shared handler.
            m_ctrlDefaultChartNone = AddRadioButton(section, DefaultChartOption_Checked);
            m_ctrlDefaultChartNone.Tag = "None";
            m_ctrlDefaultChartPatternReport = AddRadioButton(section, DefaultChartOption_Checked);
            m_ctrlDefaultChartPatternReport.Tag = "PatternReport";
            m_ctrlDefaultChartHourlyStats = AddRadioButton(section, DefaultChartOption_Checked);
            m_ctrlDefaultChartHourlyStats.Tag = "HourlyStats";
            m_ctrlDefaultChartHourlyTrend = AddRadioButton(section, DefaultChartOption_Checked);
            m_ctrlDefaultChartHourlyTrend.Tag = "HourlyTrend";
            m_ctrlDefaultChartGlucoseDistribution = AddRadioButton(section, DefaultChartOption_Checked);
            m_ctrlDefaultChartGlucoseDistribution.Tag = "GlucoseDistribution";
            m_ctrlDefaultChartGlucoseTrend = AddRadioButton(section, DefaultChartOption_Checked);
            m_ctrlDefaultChartGlucoseTrend.Tag = "GlucoseTrend";
            m_ctrlDefaultChartDailStats = AddRadioButton(section, DefaultChartOption_Checked);
            m_ctrlDefaultChartDailStats.Tag = "DailStats";
            m_ctrlDefaultChartSuccessReport = AddRadioButton(section, DefaultChartOption_Checked);
            m_ctrlDefaultChartSuccessReport.Tag = "SuccessReport";

            //Quick print
            section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderQuickPrint);
            m_ctrlOptionQuickPrintChooseLabel = AddChild(section, new Label());
            // Each configure button gets its number as a boxed int Tag, so code reading the Tag
            // must unbox it to int, not cast it to string.
            m_ctrlOptionQuickPrint1Configure = AddButton(section, m_ctrlQuickPrintConfigure_Click);
            m_ctrlOptionQuickPrint1Configure.Tag = 1;
            m_ctrlOptionQuickPrint2Configure = AddButton(section, m_ctrlQuickPrintConfigure_Click);
            m_ctrlOptionQuickPrint2Configure.Tag = 2;
            m_ctrlOptionQuickPrint3Configure = AddButton(section, m_ctrlQuickPrintConfigure_Click);
            m_ctrlOptionQuickPrint3Configure.Tag = 3;

            //Health care
            section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderHealthCare);
            // Both check boxes in this section have paired Checked and Unchecked handlers, so
            // every change of IsChecked, by click or by code, runs one of them.
            m_ctrlOptionAutoLoadPatientAtStartup = AddChild(section, new CheckBox());
            m_ctrlOptionAutoLoadPatientAtStartup.Checked += m_ctrlOptionAutoLoadPatientAtStartup_Checked;
            m_ctrlOptionAutoLoadPatientAtStartup.Unchecked += m_ctrlOptionAutoLoadPatientAtStartup_Unchecked;
            m_ctrlPromptForResetAfterDownload = AddChild(section, new CheckBox());
            m_ctrlPromptForResetAfterDownload.Checked += m_ctrlPromptForResetAfterDownload_Checked;
            m_ctrlPromptForResetAfterDownload.Unchecked += m_ctrlPromptForResetAfterDownload_Unchecked;
            m_ctrlEditDefaultTargetRangeChooseLabel = AddChild(section, new Label());
            // The default target range button and the label showing that range share one
            // horizontal row.
            row = AddRow(section);
            m_ctrlEditDefaultTargetGlucoseRange = AddButton(row, m_ctrlEditDefaultTargetGlucoseRange_Click);
            m_ctrlDefaultTargetGlucoseRangeDisplay = AddChild(row, new Label());

            //Patient display
            section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderPatientDisplay);
            m_ctrlChoosePatientFieldsLabel = AddChild(section, new TextBlock());
            // The five field pickers and four separators alternate in one row. This gives the
            // display pattern field, separator, field, and so on, ending with field 5. The pickers
            // show each field's caption and are selected by its name.
            row = AddRow(section);
            m_ctrlPatientFields1 = AddChild(row, new ComboBox());
            m_ctrlPatientFields1.DisplayMemberPath = "Value";
            m_ctrlPatientFields1.SelectedValuePath = "Key";
            m_ctrlPatientFields1.SelectionChanged += m_ctrlPatientFields1_SelectionChanged;
            m_ctrlPatientSeparator1 = AddChild(row, new TextBox());
            // TextChanged fires on every change of the text, so each keystroke in a separator runs
            // its handler right away, not only on save.
            m_ctrlPatientSeparator1.TextChanged += m_ctrlPatientSeparator1_TextChanged;
            m_ctrlPatientFields2 = AddChild(row, new ComboBox());
            m_ctrlPatientFields2.DisplayMemberPath = "Value";
            m_ctrlPatientFields2.SelectedValuePath = "Key";
            m_ctrlPatientFields2.SelectionChanged += m_ctrlPatientFields2_SelectionChanged;
            m_ctrlPatientSeparator2 = AddChild(row, new TextBox());
            m_ctrlPatientSeparator2.TextChanged += m_ctrlPatientSeparator2_TextChanged;
            m_ctrlPatientFields3 = AddChild(row, new ComboBox());
            m_ctrlPatientFields3.DisplayMemberPath = "Value";
            m_ctrlPatientFields3.SelectedValuePath = "Key";
            m_ctrlPatientFields3.SelectionChanged += m_ctrlPatientFields3_SelectionChanged;
            m_ctrlPatientSeparator3 = AddChild(row, new TextBox());
            m_ctrlPatientSeparator3.TextChanged += m_ctrlPatientSeparator3_TextChanged;
            m_ctrlPatientFields4 = AddChild(row, new ComboBox());
            m_ctrlPatientFields4.DisplayMemberPath = "Value";
            m_ctrlPatientFields4.SelectedValuePath = "Key";
            m_ctrlPatientFields4.SelectionChanged += m_ctrlPatientFields4_SelectionChanged;
            m_ctrlPatientSeparator4 = AddChild(row, new TextBox());
            m_ctrlPatientSeparator4.TextChanged += m_ctrlPatientSeparator4_TextChanged;
            m_ctrlPatientFields5 = AddChild(row, new ComboBox());
            m_ctrlPatientFields5.DisplayMemberPath = "Value";
            m_ctrlPatientFields5.SelectedValuePath = "Key";
            m_ctrlPatientFields5.SelectionChanged += m_ctrlPatientFields5_SelectionChanged;
            // A second row below the field pickers holds save, cancel and defaults.
            row = AddRow(section);
            m_ctrlPatientDisplaySave = AddButton(row, m_ctrlPatientDisplaySave_Click);
            m_ctrlPatientDisplayCancel = AddButton(row, m_ctrlPatientDisplayCancel_Click);
            m_ctrlPatientDisplayDefaults = AddButton(row, m_ctrlPatientDisplayDefaults_Click);

            //Glucose range lists
            section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderGlucoseRangeLists);
            // Each configure button sits under its own explanatory label in this section.
            m_ctrlConfigureGlucoseRangeFiltersLabel = AddChild(section, new Label());
            m_ctrlOptionConfigureGlucoseRangeFilters = AddButton(section, m_ctrlOptionConfigureGlucoseRangeFilters_Click);
            m_ctrlConfigureTargetGlucoseRangesLabel = AddChild(section, new Label());
            m_ctrlOptionConfigurePredefinedTargetGlucoseRanges = AddButton(section, m_ctrlOptionConfigurePredefinedTargetGlucoseRanges_Click);

            //Application appearance
            section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderApplicationAppearance);
            // The web portal check box has paired Checked and Unchecked handlers like the other
            // option check boxes.
            m_ctrlOptionDisplayWebPortal = AddChild(section, new CheckBox());
            m_ctrlOptionDisplayWebPortal.Checked += m_ctrlOptionDisplayWebPortal_Checked;
            m_ctrlOptionDisplayWebPortal.Unchecked += m_ctrlOptionDisplayWebPortal_Unchecked;
            m_ctrlApplicationFontSizeLabel = AddChild(section, new Label());
            m_ctrlUserSelectedApplicationFontSize = AddChild(section, new ComboBox());
            // The font size list gets no items or ItemsSource here.
            m_ctrlUserSelectedApplicationFontSize.SelectionChanged += UserSelectedApplicationFontSize_SelectionChanged;

            // The culture block is wrapped in a Border so it can be handled as one element within
            // the appearance section.
            m_ctrlDefaultCultureSection = AddChild(section, new Border());
            StackPanel culturePanel = new StackPanel();
            m_ctrlDefaultCultureLabel = AddChild(culturePanel, new Label());
            m_ctrlUserSelectedDefaultCulture = AddChild(culturePanel, new ComboBox());
            // Each supported culture is an item whose Tag is the culture's name, as the selection
            // handlers read it.
            foreach (var culture in Program.SupportedCultures)
            {
                m_ctrlUserSelectedDefaultCulture.Items.Add(new ComboBoxItem { Content = culture.NativeName, Tag = culture.Name });
            }
            // The handler is hooked only after the loop; adding items does not select one, so
            // filling the list raises no SelectionChanged either way.
            m_ctrlUserSelectedDefaultCulture.SelectionChanged += UserSelectedDefaultCulture_SelectionChanged;
            m_ctrlDefaultCultureSection.Child = culturePanel;

            m_ctrlTabAppearanceLabel = AddChild(section, new Label());
            // These three buttons are the only radio buttons in this section's panel, so they form
            // one exclusive group; the shared handler tells them apart by Tag.
            m_ctrlApplicationTabAppearanceImageAndText = AddRadioButton(section, ApplicationTabAppearance_Checked);
            m_ctrlApplicationTabAppearanceImageAndText.Tag = "ImageAndText";
            m_ctrlApplicationTabAppearanceImageOnly = AddRadioButton(section, ApplicationTabAppearance_Checked);
            m_ctrlApplicationTabAppearanceImageOnly.Tag = "ImageOnly";
            m_ctrlApplicationTabAppearanceTextOnly = AddRadioButton(section, ApplicationTabAppearance_Checked);
            m_ctrlApplicationTabAppearanceTextOnly.Tag = "TextOnly";

            //Manage options
            section = AddExpander(m_ctrlOptionsPanel, out m_ctrlOptionsExpanderManageOptions);
            // The three manage buttons are stacked vertically in the section, each with its own
            // handler.
            m_ctrlSaveSettingsToFile = AddButton(section, m_ctrlSaveSettingsToFile_Click);
            m_ctrlLoadSettingsFromFile = AddButton(section, m_ctrlLoadSettingsFromFile_Click);
            m_ctrlResetAllSettings = AddButton(section, m_ctrlResetAllSettings_Click);

            // A StackPanel gives its children unlimited height and cannot scroll, so the
            // ScrollViewer supplies vertical scrolling when the expanded sections are taller than
            // the tab.
            ScrollViewer optionsScroller = new ScrollViewer();
            optionsScroller.Content = m_ctrlOptionsPanel;

            m_ctrlOptionsTab.Content = optionsScroller;
            return m_ctrlOptionsTab;
        }
        #endregion

        #region Layout Helpers
        /// <summary>
        /// Appends child to parent.Children and returns the same instance typed as T, so a control
        /// can be created, placed and stored in one expression. The child lands last, which sets
        /// its StackPanel position and makes it DockPanel's fill candidate; WPF throws if the child
        /// already has a parent.
        /// </summary>
        private static T AddChild<T>(Panel parent, T child) where T : UIElement
        {
            parent.Children.Add(child);
            return child;
        }

        /// <summary>
        /// The new button has no Content; it is appended last to parent and click is added to its
        /// Click event.
        /// </summary>
        private static Button AddButton(Panel parent, RoutedEventHandler click)
        {
            Button button = AddChild(parent, new Button());
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Only Checked is hooked; radio buttons sharing a parent panel and no GroupName form one
        /// exclusive group.
        /// </summary>
        private static RadioButton AddRadioButton(Panel parent, RoutedEventHandler checkedHandler)
        {
            RadioButton radioButton = AddChild(parent, new RadioButton());
            radioButton.Checked += checkedHandler;
            return radioButton;
        }

        /// <summary>
        /// Takes any ItemsControl so it serves a Menu, a MenuItem or a ContextMenu alike. A null
        /// click skips the hookup, as for the quick print launcher, which runs through its Command
        /// instead.
        /// </summary>
        private static MenuItem AddMenuItem(ItemsControl parent, RoutedEventHandler click)
        {
            MenuItem item = new MenuItem();
            if (click != null)
                item.Click += click;
            parent.Items.Add(item);
            return item;
        }

        /// <summary>
        /// A horizontal StackPanel appended to parent, used for label/value rows and button bars.
        /// </summary>
        private static StackPanel AddRow(Panel parent)
        {
            StackPanel row = AddChild(parent, new StackPanel());
            row.Orientation = Orientation.Horizontal;
            return row;
        }

        /// <summary>
        /// Docked children stack in the order added, so a bar added first sits at the outermost
        /// position of its side, and later bars docked the same way go inside it.
        /// </summary>
        private static StackPanel AddDockedBar(DockPanel parent, Dock dock)
        {
            StackPanel bar = AddRow(parent);
            DockPanel.SetDock(bar, dock);
            return bar;
        }

        /// <summary>
        /// Creates a tab whose header shows an image and a text
        /// </summary>
        private static TabItem CreateTabItem(out Image image, out TextBlock text)
        {
            // The image comes first, then the text, left to right; neither gets a source or text
            // here, so a new tab's header is empty.
            StackPanel header = new StackPanel();
            header.Orientation = Orientation.Horizontal;
            image = AddChild(header, new Image());
            text = AddChild(header, new TextBlock());

            TabItem tab = new TabItem();
            tab.Header = header;
            return tab;
        }

        /// <summary>
        /// Adds the days range slider and the popup that shows the date while scrolling
        /// </summary>
        private static ScrollBar AddDaysRangeSlider(DockPanel parent, out Popup popup, out TextBlock popupText)
        {
            ScrollBar slider = new ScrollBar();
            slider.Orientation = Orientation.Horizontal;
            // Docked top, so a slider added after the report bar sits directly under it.
            DockPanel.SetDock(slider, Dock.Top);
            parent.Children.Add(slider);

            popupText = new TextBlock();
            popup = new Popup();
            // Popup placement defaults to Bottom, so once opened the popup shows below the slider
            // unless Placement is changed.
            popup.PlacementTarget = slider;
            popup.Child = popupText;
            // The popup is added to the tab's DockPanel so it belongs to that tree and inherits
            // its DataContext and resources; its child is drawn in a separate popup window, not in
            // the docked layout.
            DockPanel.SetDock(popup, Dock.Top);
            parent.Children.Add(popup);

            return slider;
        }

        /// <summary>
        /// Adds a grid with the chart in the upper row and the table in the lower row
        /// </summary>
        private static void AddChartTableGrid(DockPanel parent, out RowDefinition chartRow, out RowDefinition tableRow,
            out WindowsFormsHost chartHost, out ListView table, out GridView tableView)
        {
            // Two rows with default star heights give chart and table equal height at first.
            Grid grid = new Grid();
            chartRow = new RowDefinition();
            tableRow = new RowDefinition();
            grid.RowDefinitions.Add(chartRow);
            grid.RowDefinitions.Add(tableRow);

            // No row is set, so the chart host sits in row 0.
            chartHost = AddChild(grid, new WindowsFormsHost());

            tableView = new GridView();
            table = AddChild(grid, new ListView());
            table.View = tableView;
            // Grid.SetRow puts the list in the lower row; without it the list would cover the
            // chart in row 0.
            Grid.SetRow(table, 1);

            // Appended undocked, so callers must add their docked bars before calling this for the
            // grid to be the DockPanel's filling last child.
            parent.Children.Add(grid);
        }

        /// <summary>
        /// Shows the list's DataContext as its rows, with one column per path: an XPath such as
        /// "@Hour1" for the XML statistics rows, else a property path.
        /// </summary>
        private static void AddListColumns(ListView list, GridView view, params string[] paths)
        {
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            foreach (string path in paths)
            {
                // Each column gets only a DisplayMemberBinding and no Header, so column titles
                // stay empty and every cell shows its bound value as text.
                view.Columns.Add(new GridViewColumn { DisplayMemberBinding = CreateColumnBinding(path) });
            }
        }

        private static GridViewColumn AddImageColumn(GridView view, string path)
        {
            // The factory is a template: WPF builds a new Image for each row's cell and binds its
            // Source with the path's binding.
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, CreateColumnBinding(path));
            GridViewColumn column = new GridViewColumn { CellTemplate = new DataTemplate { VisualTree = image } };
            view.Columns.Add(column);
            return column;
        }

        private static void AddGridColumns(DataGrid grid, params string[] paths)
        {
            // Turning off AutoGenerateColumns keeps the DataGrid from adding a column for each
            // public property of the items, so only the listed paths appear.
            grid.AutoGenerateColumns = false;
            foreach (string path in paths)
            {
                // Columns are appended in the order of paths, so a path's index in the argument
                // list is its column index.
                grid.Columns.Add(new DataGridTextColumn { Binding = CreateColumnBinding(path) });
            }
        }

        private static Binding CreateColumnBinding(string path)
        {
            // A leading "@" picks an XPath binding, so "@Hour1" reads the Hour1 attribute of an
            // XML row; anything else, such as "PatientInformation.FirstName", becomes a property
            // path that may go through nested properties.
            return path.StartsWith("@") ? new Binding { XPath = path } : new Binding(path);
        }

        /// <summary>
        /// The given columns followed by the 24 hour columns "@Hour1" to "@Hour24".
        /// </summary>
        private static string[] HourColumns(params string[] first)
        {
            // Enumerable.Range(1, 24) yields 1 to 24, and Concat keeps the caller's paths first;
            // for example HourColumns("@StatName") returns 25 strings ending with "@Hour24".
            return first.Concat(Enumerable.Range(1, 24).Select(hour => "@Hour" + hour)).ToArray();
        }

        private static StackPanel AddExpander(Panel parent, out Expander expander)
        {
            // The expander gets no Header here and keeps IsExpanded at its default false, so each
            // section starts collapsed; the caller fills the returned StackPanel, which is the
            // expander's content.
            expander = AddChild(parent, new Expander());
            StackPanel content = new StackPanel();
            expander.Content = content;
            return content;
        }
        #endregion
    }
}
