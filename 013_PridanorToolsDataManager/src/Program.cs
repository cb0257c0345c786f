/*
 * Boots the WPF data manager and serves as its global static hub. The static constructor runs
 * before Main and, in a fixed order, reads the ApplicationSettings configuration section and the
 * plain appSettings keys, builds the patient display-field lists, loads the resource dictionary
 * and culture, creates the data folders, starts the application log and purges old temporary
 * files. The resulting state lives in static fields behind internal properties. Each settings
 * setter writes the whole settings XML back into the exe configuration file and raises change
 * events for display units, font size or culture. Patient, receiver and download data are XML
 * files whose names and folders are computed here, so loading, saving, archiving, deleting and
 * exporting all share the same path helpers. Receiver records are converted into patient app data,
 * and a separate group of methods keeps a session with the support web service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.Drawing;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.Configuration;
using System.Reflection;
using DBData = Pridanor.Common.Data;
using DX = Pridanor.Common;
using RcvrAPI = Pridanor.ReceiverApi;
using R2RAPI = Pridanor.R2Receiver;
using WebServiceContractsProxy = Pridanor.Tools.DataManager.StudioWebServicesProxy;

namespace Pridanor.Tools.DataManager
{
    internal static partial class Program
    {
        internal const string PatientExportFileExtension = ".DMPatient";
        internal const string PatientSupportFileExtension = ".DMSupport";
        internal const string PrintVerb = "Print";
        internal const string OpenVerb = "Open";

        /// <summary>
        /// WPF needs its UI thread to be a single-threaded apartment; without STAThread, creating
        /// the main window throws.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Main belongs to Program, so the static constructor has already finished by this
            // point: settings, culture, folders and the log are ready before the main window is
            // built. Run shows the window and blocks until the application shuts down.
            new System.Windows.Application().Run(new MainWindow());
        }

        /// <summary>
        /// Created by DoLoadLanguageDictionary during static construction. Every ResourceLookup
        /// overload and the culture properties dereference it, so nothing that looks up localized
        /// text can work before that step.
        /// </summary>
        static DX.ResourcesManager<ResourceKeyTypes> m_resourcesManager = null;

        /// <summary>
        /// The help and home page addresses fall back to a fixed address in
        /// DoLoadConfigurationSettings when their appSettings keys are missing or empty.
        /// </summary>
        static string m_strOnlineHelpUrl = string.Empty;
        static string m_strHomePageUrl = string.Empty;
        /// <summary>
        /// DoLoadConfigurationSettings leaves this null, not empty, when the WebPortalUrl key is
        /// absent.
        /// </summary>
        static string m_strWebPortalUrl = string.Empty; // must be String.Empty or Nothing

        /// <summary>
        /// Set from the DefaultKeepPrivate key: "0" gives false, and "1", any other value or no key
        /// at all gives true.
        /// </summary>
        static bool m_defaultKeepPrivate = true;

        /// <summary>
        /// Config-file values used when settings are regenerated or reset: the culture name and the
        /// mmol flag seed a fresh XApplicationSettings, and while IsDisplayUnitsLocked is true the
        /// mmol flag overrides the user's stored choice.
        /// </summary>
        static string m_internalDefaultCultureName = "en-US";
        static bool m_internalIsDisplayMMolUnits = false;
        static bool m_isDisplayUnitsLocked = false;
        /// <summary>
        /// Filled only by the DEBUG-only DoApplyTestingResourceSuffix, which turns a missing key
        /// into an empty string.
        /// </summary>
        static string m_testingResourceSuffix = string.Empty;

        //  Default to 0 decimal places for Mg/DL
        static int m_statsPrecision = 0;
        /// <summary>
        /// Decimal places for mmol/L statistics. A StatsPrecision or MMolStatsPrecision value that
        /// is not an integer or lies outside 0 to 8 resets to 0 or 2 respectively; a missing key
        /// keeps the initializer.
        /// </summary>
        static int m_mmolStatsPrecision = 2;

        /// <summary>
        /// Fixed Y positions for event markers, carbs highest and health lowest in steps of 7; only
        /// getters exist, so they never change while running.
        /// </summary>
        static double m_carbsEventPositionOnYAxis = 28.0;
        static double m_insulinEventPositionOnYAxis = 21.0;
        static double m_exerciseEventPositionOnYAxis = 14.0;
        static double m_healthEventPositionOnYAxis = 7.0;

        /// <summary>
        /// Backing delegate for DisplayUnitsChangedEvent; raised when the mmol setting changes,
        /// after settings are loaded from a file and after all settings are reset.
        /// </summary>
        static System.EventHandler m_displayUnitsChangedEvent;

        /// <summary>
        /// The in-memory settings document. DoLoadApplicationSettings, LoadApplicationSettings and
        /// ResetAllApplicationSettings replace it, and DoSaveApplicationSettings writes it back
        /// after every change. New range and print collections are created inside its OwnerDocument
        /// so they can be attached to it.
        /// </summary>
        static DBData.XApplicationSettings m_xApplicationSettings = new DBData.XApplicationSettings();

        /// <summary>
        /// Support web service session; null means there is no session. Login replaces it, and
        /// logout clears it whether or not the service call succeeds.
        /// </summary>
        static DBData.Context m_supportContext = null;

        /// <summary>
        /// Rebuilt by DoLoadPatientDisplayInfo, which holds five field entries, five names and four
        /// separators in slot order. Entries for unset or unknown fields are null.
        /// </summary>
        static List<DX.ColumnInfoAttribute> m_patientFieldInfoList = new List<DX.ColumnInfoAttribute>();
        static List<string> m_patientFieldNameList = new List<string>();
        static List<string> m_patientFieldSeparatorList = new List<string>();

        /// <summary>
        /// Built on the first read of GlucoseRangeAll and kept for the rest of the process.
        /// </summary>
        static DBData.GlucoseRange m_glucoseRangeAll = null;
        /// <summary>
        /// Holds whatever PatientContext was last assigned through GlobalPatientContext; null until
        /// then.
        /// </summary>
        static PatientContext m_globalPatientContext = null;

        //  Temporary settings
        static Guid m_currentSystemIdForSupport = Pridanor.Common.CommonValues.SystemIdForGlobal;
        /// <summary>
        /// Product identity sent with every support login, together with the system and user ids.
        /// </summary>
        static Guid m_ourProductId = Pridanor.Common.CommonValues.ProductIdForGlobalPridaNorStudio;
        static Guid m_userIdForSupport = new Guid("{00000000-0000-0000-0000-000000000000}");

        static string m_applicationName = "Pridanor Studio™";
        /// <summary>
        /// Fixed folder names. DoCreateApplicationFolders combines them with the root to fill the
        /// path fields below.
        /// </summary>
        static string m_applicationFolderName = "Pridanor Studio";
        static string m_appLogsFolderName = "AppLogs";
        static string m_deviceDataFolderName = "DeviceData";
        static string m_patientDataFolderName = "PatientData";
        static string m_patientArchiveFolderName = "Archived";
        static string m_patientUpgradeFolderName = "Upgraded";
        static string m_tempFolderName = "Temp";

        /// <summary>
        /// Every path stays empty until DoCreateApplicationFolders runs in the static constructor.
        /// The AppLogger is initialized after that call so that it receives a real logs path.
        /// </summary>
        static string m_strPridaNorFolderPath = string.Empty;
        static string m_strApplicationFolderPath = string.Empty;
        static string m_strDeviceDataFolderPath = string.Empty;
        static string m_strPatientDataFolderPath = string.Empty;
        static string m_strPatientArchiveFolderPath = string.Empty;
        static string m_strPatientUpgradeFolderPath = string.Empty;
        static string m_strAppLogsFolderPath = string.Empty;
        static string m_strTemporaryFolderPath = string.Empty;

        /// <summary>
        /// Backing delegate for ApplicationFontSizeChangedEvent; raised when a valid new font size
        /// is stored, and after settings are loaded from a file or reset.
        /// </summary>
        static System.EventHandler m_applicationFontSizeChangedEvent;
        /// <summary>
        /// WPF dependency property named CurrentCulture, of type CultureInfo, with Window as owner
        /// so any window can carry a culture value. Registration happens once, in static
        /// initialization, because registering the same name and owner a second time throws.
        /// </summary>
        internal static readonly System.Windows.DependencyProperty CurrentCultureProperty = System.Windows.DependencyProperty.Register("CurrentCulture", typeof(CultureInfo), typeof(System.Windows.Window));

        /// <summary>
        /// Backing delegate for CultureChangedEvent, raised at the end of every ChangeCulture call.
        /// </summary>
        static System.EventHandler m_cultureChangedEvent;

        /// <summary>
        /// Runs once, before Main and before any other member of Program is used. Inside the try
        /// each step reads what an earlier step produced, so the order must be kept.
        /// </summary>
        static Program()
        {
            try
            {
                // When the process has a configuration file, its remoting section is applied with
                // ensureSecurity set to true before anything else runs.
                string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if ((configFile != null) && (configFile.Length > 0))
                {
                    RemotingConfiguration.Configure(configFile, true);
                }

                // Threads in this application domain that read Thread.CurrentPrincipal get a
                // WindowsPrincipal for the logged-on Windows user.
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

                // Settings load first because DoLoadPatientDisplayInfo reads
                // m_xApplicationSettings directly, and DoLoadLanguageDictionary reads it through
                // DefaultCulture.
                DoLoadApplicationSettings();
                DoLoadConfigurationSettings();
                DoLoadPatientDisplayInfo();
                // Loading the dictionary also switches to the stored default culture, so text
                // looked up after this line is localized.
                DoLoadLanguageDictionary();
                // Folders must exist before the logger is pointed at AppLogsFolderPath, which
                // stays empty until this call.
                DoCreateApplicationFolders();

                Pridanor.Client.Common.AppLogger.Initialize(AppLogsFolderPath);
                // Installs this program's context as the shared one. The support-server and
                // conversion methods write session log entries through DX.ProgramContext.Current,
                // so they depend on this assignment.
                DX.ProgramContext.Current = new MyProgramContext();

                // Runs after folder creation because it needs TemporaryFolderPath; its own errors
                // are swallowed, so it cannot stop startup.
                DoCleanupTemporaryFiles();
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends the process: the exception is logged
                // synchronously, shown in a message box, and Environment.Exit(0) closes the
                // application before Main is reached.
                AddAppLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, ex.ToString()));
                System.Windows.MessageBox.Show("Unexpected error during startup:\n" + ex.Message, "Startup Error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Classification of a loaded XML document, produced by GetReceiverFileType from its root
        /// element name and attributes. SaveReceiver and the download-history helpers branch on it.
        /// </summary>
        internal enum ReceiverFileType
        {
            Unknown,
            ReceiverDownload,
            Receiver,
            Patient,
            R2Download,
            R2Receiver,
            R2Patient
        }

        /// <summary>
        /// Period choices for the success chart of a quick print configuration; the three generated
        /// defaults use Weekly, Monthly and Quarterly.
        /// </summary>
        internal enum SuccessChartPeriodOptions
        {
            Quarterly,
            Monthly,
            Weekly
        }

        #region Get/SetAppLogEntry Methods

        /// <summary>
        /// Thin wrappers that forward to the shared AppLogger, so callers in this program need only
        /// Program.
        /// </summary>
        static internal void AddAppLogEntry(DX.LogEntry logEntry)
        {
            Pridanor.Client.Common.AppLogger.AddAppLogEntry(logEntry);
        }

        static internal void AddAppLogEntry(string message)
        {
            Pridanor.Client.Common.AppLogger.AddAppLogEntry(message);
        }

        /// <summary>
        /// Add a log entry to the application log synchronously.
        /// </summary>
        static internal void AddAppLogEntrySync(DX.LogEntry logEntry)
        {
            // The Sync variants are the ones used on the startup failure path, where the process
            // exits right after logging.
            Pridanor.Client.Common.AppLogger.AddAppLogEntrySync(logEntry);
        }

        /// <summary>
        /// Add a log entry to the application log synchronously.
        /// </summary>
        static internal void AddAppLogEntrySync(string message)
        {
            Pridanor.Client.Common.AppLogger.AddAppLogEntrySync(message);
        }

        #endregion //-------------- Get/SetAppLogEntry Methods

        #region ApplicationFolders & other standard paths

        /// <summary>
        /// Root data folder: a fixed folder on the system drive, or the configured
        /// PridaNorApplicationFolder. DoCreateApplicationFolders derives every other folder path
        /// from it.
        /// </summary>
        static internal string PridaNorFolderPath
        {
            get { return m_strPridaNorFolderPath; }
        }

        static internal string ApplicationFolderPath
        {
            get { return m_strApplicationFolderPath; }
        }

        static internal string PatientDataFolderPath
        {
            get { return m_strPatientDataFolderPath; }
        }

        static internal string PatientArchiveFolderPath
        {
            get { return m_strPatientArchiveFolderPath; }
        }

        static internal string PatientUpgradeFolderPath
        {
            get { return m_strPatientUpgradeFolderPath; }
        }

        static internal string DeviceDataFolderPath
        {
            get { return m_strDeviceDataFolderPath; }
        }

        static internal string AppLogsFolderPath
        {
            get { return m_strAppLogsFolderPath; }
        }

        static internal string TemporaryFolderPath
        {
            get { return m_strTemporaryFolderPath; }
        }

        /// <summary>
        /// Path of a Patients.xml database under the fixed DM2 folder on the system drive. The
        /// literal C: path is the fallback if resolving the drive throws.
        /// </summary>
        static internal string PriorDefaultDm3PatientDatabaseFilePath
        {
            get
            {
                string defaultPath = @"C:\PridaNor\PridaNor DM2\PatientData\Patients.xml";

                try
                {
                    // GetPathRoot of the Windows system folder gives the drive root, e.g. D:\ when
                    // Windows lives in D:\Windows, so the combined path follows the system drive
                    // instead of always using C:.
                    string driveLetter = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                    defaultPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(driveLetter, "PridaNor"), "PridaNor DM2"), "PatientData"), "Patients.xml");
                }
                catch { }

                return defaultPath;
            }
        }

        static internal string AutoImportDM3PatientStatusFilepath
        {
            // Status file named AutoImportStatus inside the Upgraded folder.
            get { return Path.Combine(PatientUpgradeFolderPath, "AutoImportStatus"); }
        }

        /// <summary>
        /// The root is the system drive's PridaNor folder, unless PridaNorApplicationFolder names
        /// an existing directory. A configured path that does not exist is ignored, not created.
        /// Archived and Upgraded are nested under PatientData, so PatientData must be created
        /// first.
        /// </summary>
        private static void DoCreateApplicationFolders()
        {
            // For a system folder of C:\Windows\System32, GetPathRoot returns C:\, so the default
            // root lands on the system drive.
            string driveLetter = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            m_strPridaNorFolderPath = Path.Combine(driveLetter, "PridaNor");

            //  If PridaNorApplicationFolder value is in app.config, use that instead
            string appSettingValue = ConfigurationManager.AppSettings.Get("PridaNorApplicationFolder");
            if (!string.IsNullOrEmpty(appSettingValue) && Directory.Exists(appSettingValue))
            {
                m_strPridaNorFolderPath = appSettingValue;
            }

            // The application folder name is fixed; only the root above it can be configured.
            m_strApplicationFolderPath = Path.Combine(m_strPridaNorFolderPath, m_applicationFolderName);

            DirectoryInfo folderInfo = null;

            // Each folder is created only when missing. DirectoryInfo.Create also creates any
            // missing parent, so this first call builds the root and application folders as well.
            m_strAppLogsFolderPath = Path.Combine(ApplicationFolderPath, m_appLogsFolderName);
            folderInfo = new DirectoryInfo(m_strAppLogsFolderPath);
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
            }

            m_strTemporaryFolderPath = Path.Combine(ApplicationFolderPath, m_tempFolderName);
            folderInfo = new DirectoryInfo(m_strTemporaryFolderPath);
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
            }

            m_strDeviceDataFolderPath = Path.Combine(ApplicationFolderPath, m_deviceDataFolderName);
            folderInfo = new DirectoryInfo(m_strDeviceDataFolderPath);
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
            }

            m_strPatientDataFolderPath = Path.Combine(ApplicationFolderPath, m_patientDataFolderName);
            folderInfo = new DirectoryInfo(m_strPatientDataFolderPath);
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
            }

            m_strPatientArchiveFolderPath = Path.Combine(m_strPatientDataFolderPath, m_patientArchiveFolderName);
            folderInfo = new DirectoryInfo(m_strPatientArchiveFolderPath);
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
            }

            m_strPatientUpgradeFolderPath = Path.Combine(m_strPatientDataFolderPath, m_patientUpgradeFolderName);
            folderInfo = new DirectoryInfo(m_strPatientUpgradeFolderPath);
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
            }
        }

        /// <summary>
        /// Deletes temporary files older than a threshold, then makes sure the Temp folder still
        /// exists, in case the cleanup left it missing.
        /// </summary>
        private static void DoCleanupTemporaryFiles()
        {
            DirectoryInfo folderInfo = new DirectoryInfo(TemporaryFolderPath);

            // KeepTemporaryFilesThreshold is parsed with TimeSpan.Parse, so "3" means three days
            // and "12:00:00" twelve hours; text that cannot be parsed keeps seven days.
            TimeSpan daysToKeep = TimeSpan.FromDays(7.0);

            // Override default from appsettings.
            string configValue = ConfigurationManager.AppSettings.Get("KeepTemporaryFilesThreshold");
            if (!string.IsNullOrEmpty(configValue))
            {
                try
                {
                    daysToKeep = TimeSpan.Parse(configValue);
                }
                catch { }
            }

            // Cleanup files older than X days.
            try
            {
                // The "*.*" pattern covers every file. Cleanup errors are ignored so startup
                // continues.
                DX.CommonTools.CleanupFolder(folderInfo, true, "*.*", daysToKeep);
            }
            catch { }

            //  Pause briefly to ensure lock on directory (folder) has released.
            Thread.Sleep(10);

            //  Recreate a new directory info
            folderInfo = new DirectoryInfo(folderInfo.FullName);

            //  In this unusual case, create it if it does not exist.
            if (!folderInfo.Exists)
            {
                // The DirectoryInfo was re-created just above because DirectoryInfo caches its
                // Exists state. This Create restores the Temp folder if the cleanup removed it.
                folderInfo.Create();
            }
        }
        #endregion //---------- ApplicationFolders

        /// <summary>
        /// Copies plain appSettings keys into statics. Each key has its own fallback, so a missing
        /// or malformed value leaves a default instead of stopping startup.
        /// </summary>
        private static void DoLoadConfigurationSettings()
        {
            // Help and home page addresses share the same fixed fallback when their keys are
            // missing or empty.
            string onlineHelpUrl = ConfigurationManager.AppSettings.Get("OnlineHelpUrl");
            if (!string.IsNullOrEmpty(onlineHelpUrl))
            {
                m_strOnlineHelpUrl = onlineHelpUrl;
            }
            else
            {
                m_strOnlineHelpUrl = "http://www.vendor.example/default.aspx";
            }

            string homePageUrl = ConfigurationManager.AppSettings.Get("HomePageUrl");
            if (!string.IsNullOrEmpty(homePageUrl))
            {
                m_strHomePageUrl = homePageUrl;
            }
            else
            {
                m_strHomePageUrl = "http://www.vendor.example/default.aspx";
            }

            string webPortalUrl = ConfigurationManager.AppSettings.Get("WebPortalUrl");
            if (!string.IsNullOrEmpty(webPortalUrl))
            {
                m_strWebPortalUrl = webPortalUrl;
            }
            else
            {
                // An absent WebPortalUrl leaves null rather than an empty string.
                m_strWebPortalUrl = null;
            }

            string keepPrivate = ConfigurationManager.AppSettings.Get("DefaultKeepPrivate");
            // Only the exact strings "1" and "0" are recognized, so "true", "yes" or "false" all
            // fall through to the default true.
            if (!string.IsNullOrEmpty(keepPrivate) && (keepPrivate == "1"))
            {
                m_defaultKeepPrivate = true;
            }
            else if (!string.IsNullOrEmpty(keepPrivate) && (keepPrivate == "0"))
            {
                m_defaultKeepPrivate = false;
            }
            else
            {
                m_defaultKeepPrivate = true;
            }

            string statsPrecision = ConfigurationManager.AppSettings.Get("StatsPrecision");
            if (!string.IsNullOrEmpty(statsPrecision))
            {
                // TryParse writes the field directly and sets 0 on failure. A parsed value outside
                // 0 to 8 is also forced to 0, so "3" stays 3 while "12" becomes 0.
                if (!int.TryParse(statsPrecision, out m_statsPrecision) || (m_statsPrecision < 0) || (m_statsPrecision > 8))
                {
                    m_statsPrecision = 0;
                }
            }

            string mmolStatsPrecision = ConfigurationManager.AppSettings.Get("MMolStatsPrecision");
            if (!string.IsNullOrEmpty(mmolStatsPrecision))
            {
                // Same check for mmol/L with a fallback of 2: "abc" and "-1" both end up as 2,
                // even though TryParse wrote 0 for "abc" first.
                if (!int.TryParse(mmolStatsPrecision, out m_mmolStatsPrecision) || (m_mmolStatsPrecision < 0) || (m_mmolStatsPrecision > 8))
                {
                    m_mmolStatsPrecision = 2;
                }
            }

            string displayMMolUnits = ConfigurationManager.AppSettings.Get("IsDisplayMMolUnits");
            // Only "1" turns mmol display on; every other value, and a missing key, gives false.
            if (!string.IsNullOrEmpty(displayMMolUnits) && (displayMMolUnits == "1"))
            {
                m_internalIsDisplayMMolUnits = true;
            }
            else if (!string.IsNullOrEmpty(displayMMolUnits) && (displayMMolUnits == "0"))
            {
                m_internalIsDisplayMMolUnits = false;
            }
            else
            {
                m_internalIsDisplayMMolUnits = false;
            }

            string displayUnitsLocked = ConfigurationManager.AppSettings.Get("IsDisplayUnitsLocked");
            if (!string.IsNullOrEmpty(displayUnitsLocked))
            {
                // Any non-empty value other than "1" unlocks the units; a missing key leaves the
                // field at its initial false.
                m_isDisplayUnitsLocked = (displayUnitsLocked == "1");
            }

            string defaultCulture = ConfigurationManager.AppSettings.Get("DefaultCulture");
            if (!string.IsNullOrEmpty(defaultCulture))
            {
                try
                {
                    // Constructing the CultureInfo both checks and normalizes the name, so "fr-fr"
                    // is stored as "fr-FR". An unknown name throws and falls back to en-US.
                    CultureInfo cultureInfo = new CultureInfo(defaultCulture);
                    m_internalDefaultCultureName = cultureInfo.Name;
                }
                catch
                {
                    m_internalDefaultCultureName = "en-US";
                }
            }
            else
            {
                m_internalDefaultCultureName = "en-US";
            }
        }

        /// <summary>
        /// Without DM_Prefix, the plain application name is used whatever the other keys hold. A
        /// prefix alone is used as the title. Otherwise the title is prefix, " - ", type, a space
        /// and suffix, so prefix "A", type "B" and no suffix give "A - B " with a trailing space.
        /// </summary>
        static internal string GetApplicationTitle()
        {
            string prefix = ConfigurationManager.AppSettings.Get("DM_Prefix");
            string type = ConfigurationManager.AppSettings.Get("DM_Type");
            string suffix = ConfigurationManager.AppSettings.Get("DM_Suffix");
            string title = Program.ApplicationName;
            if (!string.IsNullOrEmpty(prefix))
            {
                if (string.IsNullOrEmpty(type) && string.IsNullOrEmpty(suffix))
                {
                    title = prefix;
                }
                else
                {
                    title = string.Format("{0} - {1} {2}", prefix, type, suffix);
                }
            }
            return title;
        }

        /// <summary>
        /// Gets the application name.
        /// </summary>
        static internal string ApplicationName
        {
            get { return m_applicationName; }
        }

        /// <summary>
        /// Gets the application title.
        /// </summary>
        static internal string ApplicationTitle
        {
            // Recomputed from appSettings on every read, not cached.
            get { return GetApplicationTitle(); }
        }

        /// <summary>
        /// Serves only the three names listed, and the cast must match each value's real type:
        /// string for the names, bool for IsDisplayMMolUnits. A mismatched T throws
        /// InvalidCastException, and an unknown name throws PridaNorException.
        /// </summary>
        static internal T Property<T>(string propertyName)
        {
            T returnValue = default(T);

            // Null or empty names throw before the switch, and unknown names throw in the default
            // case, so the initial default(T) is never returned.
            if (!string.IsNullOrEmpty(propertyName))
            {
                switch (propertyName)
                {
                    case "ApplicationName":
                        // Boxing through object lets the cast to T compile for any T. It succeeds
                        // when T is the value's own type, or, for the string cases, a type a
                        // string converts to by reference, such as object.
                        returnValue = (T)(object)ApplicationName;
                        break;

                    case "ApplicationTitle":
                        returnValue = (T)(object)ApplicationTitle;
                        break;

                    case "IsDisplayMMolUnits":
                        returnValue = (T)(object)IsDisplayMMolUnits;
                        break;

                    default:
                        DX.PridaNorException dcex = new DX.PridaNorException("Program property '" + propertyName + "' not found!");
                        throw dcex;
                }
            }
            else
            {
                throw new ArgumentNullException("propertyName", "Argument null or empty.");
            }

            return returnValue;
        }

        /// <summary>
        /// Answers for the same three names that Property&lt;T&gt; serves, and likewise throws on
        /// null or empty input instead of returning false. A name added to one switch must be added
        /// to the other too, or callers that check first will skip it.
        /// </summary>
        static internal bool HasProperty(string propertyName)
        {
            bool hasProperty = false;

            if (!string.IsNullOrEmpty(propertyName))
            {
                switch (propertyName)
                {
                    case "ApplicationName":
                    case "ApplicationTitle":
                    case "IsDisplayMMolUnits":
                        hasProperty = true;
                        break;

                    default:
                        hasProperty = false;
                        break;
                }
            }
            else
            {
                throw new ArgumentNullException("propertyName", "Argument null or empty.");
            }

            return hasProperty;
        }

        #region ApplicationColors

        /// <summary>
        /// Colours are built from alpha, red, green and blue. The glucose band colours all use
        /// alpha 128, so they are about half transparent over what lies beneath, while the pattern
        /// colours below are opaque named colours.
        /// </summary>
        static internal System.Drawing.Color ColorGlucoseTarget
        {
            get { return Color.FromArgb(128, 127, 196, 115); }
        }

        static internal System.Drawing.Color ColorGlucoseTargetLight
        {
            get { return Color.FromArgb(128, 157, 226, 145); }
        }

        static internal System.Drawing.Color ColorGlucoseTargetHigh
        {
            get { return Color.FromArgb(128, 235, 227, 128); }
        }

        static internal System.Drawing.Color ColorGlucoseTargetLow
        {
            get { return Color.FromArgb(128, 255, 150, 150); }
        }

        static internal System.Drawing.Color ColorGlucoseHypo
        {
            get { return Color.FromArgb(128, 200, 80, 80); }
        }

        static internal System.Drawing.Color ColorGlucoseHyper
        {
            get { return Color.FromArgb(128, 180, 175, 100); }
        }

        static internal System.Drawing.Color ColorPatternTarget
        {
            get { return Color.Green; }
        }

        static internal System.Drawing.Color ColorPatternHigh
        {
            get { return Color.Goldenrod; }
        }

        static internal System.Drawing.Color ColorPatternLow
        {
            get { return Color.Red; }
        }

        #endregion //-------------- ApplicationColors

        /// <summary>
        /// The custom accessors keep handlers in the static delegate through Delegate.Combine and
        /// Delegate.Remove; removing a handler that was never added leaves the list unchanged.
        /// </summary>
        static internal event System.EventHandler DisplayUnitsChangedEvent
        {
            add { m_displayUnitsChangedEvent = (System.EventHandler)System.Delegate.Combine(m_displayUnitsChangedEvent, value); }
            remove { m_displayUnitsChangedEvent = (System.EventHandler)System.Delegate.Remove(m_displayUnitsChangedEvent, value); }
        }

        /// <summary>
        /// Starts from the DefaultKeepPrivate key. The setter changes only the in-memory value,
        /// which is not written back to the configuration file.
        /// </summary>
        static internal bool DefaultKeepPrivate
        {
            get { return m_defaultKeepPrivate; }
            set { m_defaultKeepPrivate = value; }
        }

        #region Event Marker Positions

        static internal double CarbsEventPositionOnYAxis
        {
            get { return m_carbsEventPositionOnYAxis; }
        }

        static internal double InsulinEventPositionOnYAxis
        {
            get { return m_insulinEventPositionOnYAxis; }
        }

        static internal double ExerciseEventPositionOnYAxis
        {
            get { return m_exerciseEventPositionOnYAxis; }
        }

        static internal double HealthEventPositionOnYAxis
        {
            get { return m_healthEventPositionOnYAxis; }
        }

        #endregion //-------------- Event Marker Positions

        static internal int StatsPrecision
        {
            get { return m_statsPrecision; }
        }

        static internal int MMolStatsPrecision
        {
            get { return m_mmolStatsPrecision; }
        }

        /// <summary>
        /// Turns the precision into a standard numeric format: precision 2 gives "N2", which shows
        /// 1234.567 as 1,234.57 in an English culture, with group separators.
        /// </summary>
        static internal string FormatColumn
        {
            get { return "N" + StatsPrecision.ToString(); }
        }
        static internal string MMolFormatColumn
        {
            get { return "N" + MMolStatsPrecision.ToString(); }
        }

        /// <summary>
        /// Gets the glucose range 'ALL'  ( XX - YYY ).
        /// </summary>
        static internal DBData.GlucoseRange GlucoseRangeAll
        {
            get
            {
                // Built on the first read. Its name is looked up in the culture active at that
                // moment and is not refreshed when the culture changes later.
                if (m_glucoseRangeAll == null)
                {
                    // Glucose Range - All      (e.g. 39 < BG < 401, showing  ALL BGs)
                    string name = ResourceLookup(ResourceKeyTypes.Common_All);
                    // Both bounds are exclusive, so whole readings from 40 through 400 fall inside
                    // the range.
                    DBData.MinRangeOperator minOp = DBData.MinRangeOperator.GreaterThan;
                    double minValue = 39.0; // minimum value
                    DBData.MaxRangeOperator maxOp = DBData.MaxRangeOperator.LessThan;
                    double maxValue = 401.0; // maximum value
                    m_glucoseRangeAll = new DBData.GlucoseRange(name, minOp, minValue, maxOp, maxValue);
                }

                return m_glucoseRangeAll;
            }
        }

        /// <summary>
        /// Gets the global patient context.
        /// </summary>
        static internal PatientContext GlobalPatientContext
        {
            get { return m_globalPatientContext; }
            set { m_globalPatientContext = value; }
        }

        #region Clinical Activation Features

        /// <summary>
        /// Reads the stored activation code and validates it. An absent or empty code, or any
        /// exception while reading or validating, gives false instead of throwing.
        /// </summary>
        static internal bool AreClinicalFeaturesActivated
        {
            get
            {
                bool isValidCode = false;
                try
                {
                    string activationCode = ClinicalActivationCode;
                    if (!string.IsNullOrEmpty(activationCode))
                    {
                        isValidCode = Program.IsClinicalActivationCodeValid(activationCode);
                    }
                }
                catch (Exception)
                {
                    isValidCode = false;
                }

                return isValidCode;
            }
        }

        /// <summary>
        /// The getter reads the cached appSettings section; the setter writes through to the exe
        /// configuration file.
        /// </summary>
        static internal string ClinicalActivationCode
        {
            get
            {
                string returnValue = ConfigurationManager.AppSettings["ClinicalActivationCode"];
                return returnValue;
            }
            set
            {
                // Opens the exe configuration, adds the key or updates it, saves only the modified
                // sections, then refreshes appSettings so the getter sees the new value without a
                // restart.
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                KeyValueConfigurationElement setting = config.AppSettings.Settings["ClinicalActivationCode"];
                if (setting == null)
                {
                    config.AppSettings.Settings.Add("ClinicalActivationCode", value);
                }
                else
                {
                    setting.Value = value;
                }

                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }
        #endregion //---------- Clinical Activation Features

        /// <summary>
        /// Accepts 8 through 24 inclusive: 8 and 24 pass, 7.5 and 24.5 fail.
        /// </summary>
        static internal bool IsValidApplicationFontSize(double fontSize)
        {
            bool isValid = ((fontSize >= 8.0) && (fontSize <= 24.0));
            return isValid;
        }

        #region  HelpMenu & Url settings

        static internal string OnlineHelpUrl
        {
            get { return m_strOnlineHelpUrl; }
            set { m_strOnlineHelpUrl = value; }
        }

        static internal string HomePageUrl
        {
            get { return m_strHomePageUrl; }
            set { m_strHomePageUrl = value; }
        }

        /// <summary>
        /// Gets or sets the web portal URL.
        /// </summary>
        /// <value>The web portal URL.  MUST be string.Empty or null.</value>
        static internal string WebPortalUrl
        {
            get { return m_strWebPortalUrl; }
            set { m_strWebPortalUrl = value; }
        }
        #endregion //---------- HelpMenu & Url settings

        #region Patient display fields

        static internal List<DX.ColumnInfoAttribute> PatientFieldInfoList
        {
            get { return m_patientFieldInfoList; }
            set { m_patientFieldInfoList = value; }
        }

        static internal List<string> PatientFieldNameList
        {
            get { return m_patientFieldNameList; }
            set { m_patientFieldNameList = value; }
        }

        static internal List<string> PatientFieldSeparatorList
        {
            get { return m_patientFieldSeparatorList; }
            set { m_patientFieldSeparatorList = value; }
        }
        #endregion //---------- Patient display fields

        #region View size collections

        /// <summary>
        /// Each view-size property returns a new collection on every read, so a caller that edits
        /// its copy does not affect the next reader. The longer lists extend the same steps with 60
        /// and 90, and some also with 180 and 365.
        /// </summary>
        static internal ObservableCollection<int> GlucoseTrendViewSizeCollection
        {
            get { return new ObservableCollection<int>(new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 18, 20, 22, 24, 26, 28, 30 }); }
        }

        static internal ObservableCollection<int> PatternViewSizeCollection
        {
            get { return new ObservableCollection<int>(new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 18, 20, 22, 24, 26, 28, 30, 60, 90 }); }
        }

        static internal ObservableCollection<int> HourlyTrendViewSizeCollection
        {
            get { return new ObservableCollection<int>(new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 18, 20, 22, 24, 26, 28, 30, 60, 90 }); }
        }

        static internal ObservableCollection<int> HourlyStatsViewSizeCollection
        {
            get { return new ObservableCollection<int>(new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 18, 20, 22, 24, 26, 28, 30, 60, 90, 180, 365 }); }
        }

        static internal ObservableCollection<int> DistributionViewSizeCollection
        {
            get { return new ObservableCollection<int>(new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 18, 20, 22, 24, 26, 28, 30, 60, 90, 180, 365 }); }
        }

        static internal ObservableCollection<int> DailyStatsViewSizeCollection
        {
            get { return new ObservableCollection<int>(new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 18, 20, 22, 24, 26, 28, 30, 60, 90, 180, 365 }); }
        }
        #endregion //---------- View size collections

        /// <summary>
        /// Comes from the IsDisplayUnitsLocked key at startup. While it is true, IsDisplayMMolUnits
        /// returns the config-file value and ignores the user setting.
        /// </summary>
        static internal bool IsDisplayUnitsLocked
        {
            get { return m_isDisplayUnitsLocked; }
        }

        #region ApplicationFontSize

        static internal event System.EventHandler ApplicationFontSizeChangedEvent
        {
            add { m_applicationFontSizeChangedEvent = (System.EventHandler)System.Delegate.Combine(m_applicationFontSizeChangedEvent, value); }
            remove { m_applicationFontSizeChangedEvent = (System.EventHandler)System.Delegate.Remove(m_applicationFontSizeChangedEvent, value); }
        }

        /// <summary>
        /// Stored inside the settings XML. A value equal to the current one, or outside 8 to 24, is
        /// silently ignored, so assigning 30 does nothing; only an accepted change saves the file
        /// and raises the event.
        /// </summary>
        static internal double ApplicationFontSize
        {
            get { return m_xApplicationSettings.ApplicationFontSize; }
            set
            {
                if ((m_xApplicationSettings.ApplicationFontSize != value) && IsValidApplicationFontSize(value))
                {
                    m_xApplicationSettings.ApplicationFontSize = value;
                    DoSaveApplicationSettings();

                    //  Fire event for client notification
                    DX.EventUtils.FireEventAsync(m_applicationFontSizeChangedEvent, null, new System.EventArgs());
                }
            }
        }
        #endregion //---------- ApplicationFontSize

        #region ApplicationSettings

        /// <summary>
        /// The setting properties below share one pattern: compare with the stored value and, only
        /// when it differs, update the settings XML and rewrite the configuration file, so
        /// assigning the same value again causes no disk write.
        /// </summary>
        static internal bool IsDisplayWebPortal
        {
            get { return m_xApplicationSettings.IsDisplayWebPortal; }
            set
            {
                if (m_xApplicationSettings.IsDisplayWebPortal != value)
                {
                    m_xApplicationSettings.IsDisplayWebPortal = value;
                    DoSaveApplicationSettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether glucose values are displayed in mmol/L units.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if glucose values are displayed in mmol/L units; otherwise, <c>false</c>.
        /// </value>
        static internal bool IsDisplayMMolUnits
        {
            // While units are locked the getter returns the config-file value. The setter still
            // updates the user setting and fires DisplayUnitsChangedEvent, but reads keep showing
            // the locked value.
            get { return (IsDisplayUnitsLocked) ? m_internalIsDisplayMMolUnits : m_xApplicationSettings.IsDisplayMMolUnits; }
            set
            {
                // The comparison uses the stored user setting rather than the getter, so a change
                // is detected even while units are locked.
                if (m_xApplicationSettings.IsDisplayMMolUnits != value)
                {
                    m_xApplicationSettings.IsDisplayMMolUnits = value;
                    DoSaveApplicationSettings();

                    // This also has effect changing pattern targets when units are switched, so we need to fire this event as well.

                    //  Fire event for client notification
                    DX.EventUtils.FireEventAsync(m_displayUnitsChangedEvent, null, new System.EventArgs());
                }
            }
        }

        static internal bool IsPatientDataExportFormatXml
        {
            get { return m_xApplicationSettings.IsPatientDataExportFormatXml; }
            set
            {
                if (m_xApplicationSettings.IsPatientDataExportFormatXml != value)
                {
                    m_xApplicationSettings.IsPatientDataExportFormatXml = value;
                    DoSaveApplicationSettings();
                }
            }
        }

        static internal bool IsAutoLoadPatientAtStartup
        {
            get { return m_xApplicationSettings.IsAutoLoadPatientAtStartup; }
            set
            {
                if (m_xApplicationSettings.IsAutoLoadPatientAtStartup != value)
                {
                    m_xApplicationSettings.IsAutoLoadPatientAtStartup = value;
                    DoSaveApplicationSettings();
                }
            }
        }

        static internal bool IsPromptForResetAfterDownload
        {
            get { return m_xApplicationSettings.IsPromptForResetAfterDownload; }
            set
            {
                if (m_xApplicationSettings.IsPromptForResetAfterDownload != value)
                {
                    m_xApplicationSettings.IsPromptForResetAfterDownload = value;
                    DoSaveApplicationSettings();
                }
            }
        }

        static internal bool IsForceDisplayOfBlindedData
        {
            get { return m_xApplicationSettings.IsForceDisplayOfBlindedData; }
            set
            {
                if (m_xApplicationSettings.IsForceDisplayOfBlindedData != value)
                {
                    m_xApplicationSettings.IsForceDisplayOfBlindedData = value;
                    DoSaveApplicationSettings();
                }
            }
        }


        /// <summary>
        /// The string settings compare with !=, which is ordinal and case-sensitive, so a change
        /// that only affects letter case still counts and is saved.
        /// </summary>
        static internal string DefaultChartAfterDownload
        {
            get { return m_xApplicationSettings.DefaultChartAfterDownload; }
            set
            {
                if (m_xApplicationSettings.DefaultChartAfterDownload != value)
                {
                    m_xApplicationSettings.DefaultChartAfterDownload = value;
                    DoSaveApplicationSettings();
                }
            }
        }

        static internal string ApplicationTabAppearance
        {
            get { return m_xApplicationSettings.ApplicationTabAppearance; }
            set
            {
                if (m_xApplicationSettings.ApplicationTabAppearance != value)
                {
                    m_xApplicationSettings.ApplicationTabAppearance = value;
                    DoSaveApplicationSettings();
                }
            }
        }

        /// <summary>
        /// Converts the range into an element of the settings document, replaces the stored default
        /// target and saves. GenerateDefaultTargetGlucoseRange prefers this stored range over the
        /// config-file values.
        /// </summary>
        static internal void SaveDefaultTargetGlucoseRange(DBData.GlucoseRange glucoseRange)
        {
            DBData.XGlucoseRange xRange = new DBData.XGlucoseRange(glucoseRange.ToXml(m_xApplicationSettings.Element.OwnerDocument));
            m_xApplicationSettings.DefaultTargetGlucoseRange = xRange;
            DoSaveApplicationSettings();
        }

        /// <summary>
        /// The setter persists the culture and then switches resources, the Windows Forms culture
        /// and the input language through ChangeCulture, which also raises CultureChangedEvent.
        /// There is no equality check, so assigning the current culture still saves and notifies.
        /// </summary>
        static internal CultureInfo DefaultCulture
        {
            get { return m_xApplicationSettings.DefaultCulture; }

            set
            {
                m_xApplicationSettings.DefaultCulture = value;
                DoSaveApplicationSettings();

                Program.ChangeCulture(value);
            }
        }

        /// <summary>
        /// Returns the stored range filters as GlucoseRange objects. When none are stored, the
        /// library defaults are generated on each call and are not saved.
        /// </summary>
        static internal List<DBData.GlucoseRange> GetGlucoseRangeFilters()
        {
            List<DBData.GlucoseRange> glucoseRangeFilters = new List<DBData.GlucoseRange>();

            if (m_xApplicationSettings.GlucoseRangeFilters.Count == 0)
            {
                //   Generate default range list
                glucoseRangeFilters = Program.GenerateDefaultGlucoseRangeList();
            }
            else
            {
                glucoseRangeFilters = m_xApplicationSettings.GlucoseRangeFilters.Select(delegate (DBData.XGlucoseRange item) { return new DBData.GlucoseRange(item); }).ToList();
            }

            return glucoseRangeFilters;
        }

        /// <summary>
        /// Rebuilds the whole collection from the list and replaces the stored one. Saving an empty
        /// list stores no filters, so the next GetGlucoseRangeFilters returns generated defaults
        /// again.
        /// </summary>
        static internal void SaveGlucoseRangeList(List<DBData.GlucoseRange> glucoseRangeFilters)
        {
            //  Clear the collection of Glucose Range configuration
            DX.XCollection<DBData.XGlucoseRange> xRanges = new DX.XCollection<DBData.XGlucoseRange>("GlucoseRangeFilters", m_xApplicationSettings.Element.OwnerDocument);
            foreach (DBData.GlucoseRange glucoseRange in glucoseRangeFilters)
            {
                xRanges.Add(new DBData.XGlucoseRange(glucoseRange.ToXml(m_xApplicationSettings.Element.OwnerDocument)));
            }

            m_xApplicationSettings.GlucoseRangeFilters = xRanges;
            DoSaveApplicationSettings();
        }


        /// <summary>
        /// Same fallback as the range filters: with nothing stored,
        /// GeneratePredefinedTargetGlucoseRangeList builds a fresh default list on each call.
        /// </summary>
        static internal List<DBData.GlucoseRange> GetPredefinedTargetGlucoseRangeList()
        {
            List<DBData.GlucoseRange> predefinedTargetGlucoseRanges = new List<DBData.GlucoseRange>();

            if (m_xApplicationSettings.PredefinedTargetGlucoseRanges.Count == 0)
            {
                predefinedTargetGlucoseRanges = Program.GeneratePredefinedTargetGlucoseRangeList();
            }
            else
            {
                predefinedTargetGlucoseRanges = m_xApplicationSettings.PredefinedTargetGlucoseRanges.Select(delegate (DBData.XGlucoseRange item) { return new DBData.GlucoseRange(item); }).ToList();
            }
            return predefinedTargetGlucoseRanges;
        }

        /// <summary>
        /// Replaces the stored predefined target ranges as a whole and saves; an empty list makes
        /// later reads fall back to the generated defaults.
        /// </summary>
        static internal void SavePredefinedTargetGlucoseRangeList(List<DBData.GlucoseRange> rangeList)
        {
            //  Clear the collection
            DX.XCollection<DBData.XGlucoseRange> xRanges = new DX.XCollection<DBData.XGlucoseRange>("PredefinedTargetGlucoseRanges", m_xApplicationSettings.Element.OwnerDocument);
            foreach (DBData.GlucoseRange glucoseRange in rangeList)
            {
                xRanges.Add(new DBData.XGlucoseRange(glucoseRange.ToXml(m_xApplicationSettings.Element.OwnerDocument)));
            }

            m_xApplicationSettings.PredefinedTargetGlucoseRanges = xRanges;
            DoSaveApplicationSettings();
        }

        /// <summary>
        /// Returns the stored quick print configurations. When none are stored it returns the three
        /// generated defaults, numbered 1 to 3, which are not saved until
        /// SetQuickPrintConfigurations is called.
        /// </summary>
        static internal DX.XCollection<DBData.XQuickPrintConfiguration> GetQuickPrintConfigurations()
        {
            DX.XCollection<DBData.XQuickPrintConfiguration> xConfigurations = m_xApplicationSettings.QuickPrintConfigurations;

            if (xConfigurations.Count == 0)
            {
                xConfigurations = Program.GenerateDefaultQuickPrintConfigurationList();
            }

            return xConfigurations;
        }

        /// <summary>
        /// Replaces the stored collection with the caller's collection as given, then saves.
        /// </summary>
        static internal void SetQuickPrintConfigurations(DX.XCollection<DBData.XQuickPrintConfiguration> xCollection)
        {
            //  Replace the collection with the incoming items
            m_xApplicationSettings.QuickPrintConfigurations = xCollection;

            DoSaveApplicationSettings();
        }

        /// <summary>
        /// Finds a configuration by number. A stored one comes back as a deep clone of its element,
        /// so the caller's edits do not reach the settings until SetQuickPrintConfiguration is
        /// called; a missing one is generated from the defaults for that number.
        /// </summary>
        static internal DBData.XQuickPrintConfiguration GetQuickPrintConfiguration(int configurationNumber)
        {
            DX.XCollection<DBData.XQuickPrintConfiguration> xConfigurations = m_xApplicationSettings.QuickPrintConfigurations;
            DBData.XQuickPrintConfiguration xConfiguration = xConfigurations.FirstOrDefault(item => (item.ConfigurationNumber == configurationNumber));

            //  Generate default if not found
            if (xConfiguration == null)
            {
                // Numbers other than 1, 2 and 3 get a configuration with neither Id nor number
                // set, because GenerateDefaultQuickPrintConfiguration has no case for them.
                xConfiguration = Program.GenerateDefaultQuickPrintConfiguration(configurationNumber, m_xApplicationSettings.Element.OwnerDocument);
            }
            else
            {
                xConfiguration = new DBData.XQuickPrintConfiguration(xConfiguration.Element.Clone() as XmlElement);
            }

            return xConfiguration;
        }

        static internal void SetQuickPrintConfiguration(DBData.XQuickPrintConfiguration xConfiguration)
        {
            // ImportNode deep-copies the caller's element into the settings document; a node from
            // another XmlDocument cannot be inserted directly.
            DBData.XQuickPrintConfiguration setXConfiguration = new DBData.XQuickPrintConfiguration(m_xApplicationSettings.Element.OwnerDocument.ImportNode(xConfiguration.Element, true) as XmlElement);
            DX.XCollection<DBData.XQuickPrintConfiguration> xConfigurations = m_xApplicationSettings.QuickPrintConfigurations;
            // Matching is by ConfigurationNumber. The first match is replaced in place, keeping
            // its position, and a number not yet stored is appended at the end.
            DBData.XQuickPrintConfiguration xExisting = xConfigurations.FirstOrDefault(item => (item.ConfigurationNumber == xConfiguration.ConfigurationNumber));

            //  Append if not found, otherwise replace
            if (xExisting == null)
            {
                xConfigurations.AppendChild(setXConfiguration);
            }
            else
            {
                xConfigurations.Element.ReplaceChild(setXConfiguration.Element, xExisting.Element);
            }

            DoSaveApplicationSettings();
        }

        /// <summary>
        /// Stores the new display options, saves, and rebuilds the field lists, so
        /// CalculatePatientSystemDisplayName and the file-name methods use the new fields at once.
        /// </summary>
        static internal void SavePatientDisplayInfo(DBData.XPatientDisplayOptions xPatientDisplayOptions)
        {
            m_xApplicationSettings.PatientDisplayOptions = xPatientDisplayOptions;
            DoSaveApplicationSettings();
            DoLoadPatientDisplayInfo();
        }

        /// <summary>
        /// Resolves the five configured field names against the column descriptions of
        /// XPatientInformation. A null name, or one that matches no column, leaves a null field
        /// entry, but the name itself is still kept in its slot.
        /// </summary>
        private static void DoLoadPatientDisplayInfo()
        {
            DBData.XPatientDisplayOptions xDisplayOptions = m_xApplicationSettings.PatientDisplayOptions;

            DX.ColumnInfoAttribute fieldInfo1 = null;
            DX.ColumnInfoAttribute fieldInfo2 = null;
            DX.ColumnInfoAttribute fieldInfo3 = null;
            DX.ColumnInfoAttribute fieldInfo4 = null;
            DX.ColumnInfoAttribute fieldInfo5 = null;

            string field1 = xDisplayOptions.PatientDisplayField1;
            string separator1 = xDisplayOptions.PatientDisplaySeparator1;
            string field2 = xDisplayOptions.PatientDisplayField2;
            string separator2 = xDisplayOptions.PatientDisplaySeparator2;
            string field3 = xDisplayOptions.PatientDisplayField3;
            string separator3 = xDisplayOptions.PatientDisplaySeparator3;
            string field4 = xDisplayOptions.PatientDisplayField4;
            string separator4 = xDisplayOptions.PatientDisplaySeparator4;
            string field5 = xDisplayOptions.PatientDisplayField5;

            DX.ColumnInfoAttribute[] columns = DX.ColumnInfoAttribute.GetColumnInfo(typeof(DBData.XPatientInformation));
            // Every column is compared with every slot, so one column can fill several slots; if
            // two columns share a name, the later one wins.
            foreach (DX.ColumnInfoAttribute column in columns)
            {
                if ((field1 != null) && (field1 == column.Name))
                {
                    fieldInfo1 = column;
                }
                if ((field2 != null) && (field2 == column.Name))
                {
                    fieldInfo2 = column;
                }
                if ((field3 != null) && (field3 == column.Name))
                {
                    fieldInfo3 = column;
                }
                if ((field4 != null) && (field4 == column.Name))
                {
                    fieldInfo4 = column;
                }
                if ((field5 != null) && (field5 == column.Name))
                {
                    fieldInfo5 = column;
                }
            }

            // New list objects are assigned instead of clearing the old ones, so a list obtained
            // earlier through PatientFieldInfoList keeps its old contents.
            m_patientFieldInfoList = new List<DX.ColumnInfoAttribute>();
            m_patientFieldInfoList.Add(fieldInfo1);
            m_patientFieldInfoList.Add(fieldInfo2);
            m_patientFieldInfoList.Add(fieldInfo3);
            m_patientFieldInfoList.Add(fieldInfo4);
            m_patientFieldInfoList.Add(fieldInfo5);

            m_patientFieldNameList = new List<string>();
            m_patientFieldNameList.Add(field1);
            m_patientFieldNameList.Add(field2);
            m_patientFieldNameList.Add(field3);
            m_patientFieldNameList.Add(field4);
            m_patientFieldNameList.Add(field5);

            // There are four separators for the five fields, one between each neighbouring pair.
            m_patientFieldSeparatorList = new List<string>();
            m_patientFieldSeparatorList.Add(separator1);
            m_patientFieldSeparatorList.Add(separator2);
            m_patientFieldSeparatorList.Add(separator3);
            m_patientFieldSeparatorList.Add(separator4);
        }

        /// <summary>
        /// Stamps DateModified, places the full settings XML into the ApplicationSettings
        /// configuration section and saves the exe configuration. Every settings setter ends here,
        /// so each change rewrites the file.
        /// </summary>
        private static void DoSaveApplicationSettings()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigurationSection configSection = config.GetSection("ApplicationSettings");

            //  Update the date modified
            m_xApplicationSettings.DateModified = DateTimeOffset.Now;

            configSection.SectionInformation.SetRawXml(m_xApplicationSettings.FullOuterXml());
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Loads the settings from the raw XML of the ApplicationSettings configuration section.
        /// Only ConfigurationErrorsException is handled below; any other exception reaches the
        /// static constructor unchanged.
        /// </summary>
        private static void DoLoadApplicationSettings()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigurationSection configSection = null;

            try
            {
                configSection = config.GetSection("ApplicationSettings");

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(configSection.SectionInformation.GetRawXml());

                // The settings object wraps the root element of a document parsed from the
                // section's raw XML.
                m_xApplicationSettings = new DBData.XApplicationSettings(xDoc.DocumentElement);
            }
            catch (System.Configuration.ConfigurationErrorsException ex)
            {
                // Recovery writes a new ApplicationSettings.xml into the application base folder:
                // the current settings if the object holds an element, otherwise defaults seeded
                // with the config-file mmol flag and culture name.
                AddAppLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, "LoadApplicationSettings FAILED: " + ex.ToString()));

                //  Generate default settings file at the location from the main assembly file independant of the configuration file location.
                string entryAssemblyFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                string filePathSource = Path.Combine(entryAssemblyFolder, "ApplicationSettings.xml");

                string appSettingsContents = string.Empty;
                if ((m_xApplicationSettings != null) && m_xApplicationSettings.IsNotNull())
                {
                    appSettingsContents = m_xApplicationSettings.FullOuterXml();
                }
                else
                {
                    DBData.XApplicationSettings xDefaultAppSettings = new DBData.XApplicationSettings();
                    xDefaultAppSettings.IsDisplayMMolUnits = m_internalIsDisplayMMolUnits;
                    xDefaultAppSettings.DefaultCultureName = m_internalDefaultCultureName;
                    appSettingsContents = xDefaultAppSettings.FullOuterXml();
                }

                // File.WriteAllText replaces any existing ApplicationSettings.xml in that folder.
                File.WriteAllText(filePathSource, appSettingsContents);

                //  Retry using the app.config settings
                configSection = config.GetSection("ApplicationSettings");

                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(configSection.SectionInformation.GetRawXml());
                    m_xApplicationSettings = new DBData.XApplicationSettings(xDoc.DocumentElement);

                    // Even after a successful re-read the method throws, wrapping the original
                    // error, so the static constructor logs it, shows the message and exits.
                    Exception innerEx = new DX.PridaNorException(ResourceLookup(ResourceKeyTypes.Exception_ErrorFailedToLoadAppSettingsDefaultRecovered), ex);
                    throw innerEx;
                }
            }
        }

        /// <summary>
        /// Load the application settings from the specified file overriding all settings.
        /// </summary>
        /// <param name="filePath">Archive file to load from.</param>
        static internal void LoadApplicationSettings(string filePath)
        {
            XmlDocument xDoc = new XmlDocument();
            // A null XmlResolver stops XmlDocument from fetching external DTDs or entities named
            // in the imported file.
            xDoc.XmlResolver = null;
            xDoc.Load(filePath);

            DBData.XApplicationSettings xApplicationSettings = new DBData.XApplicationSettings(xDoc.DocumentElement);

            // Only version "1" is accepted; any other value throws before the current settings are
            // touched.
            if (xApplicationSettings.Version == "1")
            {
                //  Validate the fields by reading a few critical ones
                try
                {
                    {
                        // Reading these properties forces each one to parse. A malformed value
                        // throws here, before the loaded settings replace the current ones, and
                        // the catch rethrows it as an invalid-format error.
                        Guid tid = xApplicationSettings.Id;
                        DateTimeOffset tcreate = xApplicationSettings.DateCreated;
                        DateTimeOffset tmod = xApplicationSettings.DateModified;
                        int tranges = xApplicationSettings.GlucoseRangeFilters.Count;
                        int tprint = xApplicationSettings.QuickPrintConfigurations.Count;

                        if (xApplicationSettings.DefaultTargetGlucoseRange.IsNotNull())
                        {
                            string tname = xApplicationSettings.DefaultTargetGlucoseRange.Name;
                        }

                        int tpredar = xApplicationSettings.PredefinedTargetGlucoseRanges.Count;
                        string t1 = xApplicationSettings.PatientDisplayOptions.PatientDisplayField1;
                        string defculture = xApplicationSettings.DefaultCultureName;

                        bool unitsSetting = xApplicationSettings.IsDisplayMMolUnits;
                        double fontSize = ApplicationFontSize;   //  this is an indirect lookup
                        bool exportFormat = xApplicationSettings.IsPatientDataExportFormatXml;
                        bool forceBlinding = xApplicationSettings.IsForceDisplayOfBlindedData;
                        bool autoLoadPatient = xApplicationSettings.IsAutoLoadPatientAtStartup;
                        bool promptForReset = xApplicationSettings.IsPromptForResetAfterDownload;

                        // From here the loaded settings are live: they are saved to the
                        // configuration file, the display-field lists are rebuilt, font and unit
                        // listeners are notified and the culture is switched.
                        // ResetAllApplicationSettings uses the same sequence.
                        m_xApplicationSettings = xApplicationSettings;

                        DoSaveApplicationSettings();

                        DoLoadPatientDisplayInfo();

                        //  Fire event for client notification
                        DX.EventUtils.FireEventAsync(m_applicationFontSizeChangedEvent, null, new System.EventArgs());

                        //  Fire event for client notification
                        DX.EventUtils.FireEventAsync(m_displayUnitsChangedEvent, null, new System.EventArgs());

                        Program.ChangeCulture(m_xApplicationSettings.DefaultCulture);
                    }
                }
                catch (Exception ex)
                {
                    // The original exception's message is inserted into the localized text; the
                    // exception itself is not attached as an inner exception.
                    DX.PridaNorException dcex = new DX.PridaNorException(ResourceLookup(ResourceKeyTypes.Exception_InvalidAppSettingsFormatString1, ex.Message));
                    throw dcex;
                }
            }
            else
            {
                DX.PridaNorException dcex = new DX.PridaNorException(ResourceLookup(ResourceKeyTypes.Exception_InvalidAppSettingsVersionFormatString1, xApplicationSettings.Version));
                throw dcex;
            }
        }

        /// <summary>
        /// Save the current associated application settings to the specified file path.
        /// </summary>
        /// <param name="filePath">Settings file path.</param>
        static internal void SaveApplicationSettings(string filePath)
        {
            // Writes the current in-memory settings to the given file; the configuration file is
            // not touched.
            XmlDocument xDoc = DBData.DataTools.EnsureXmlRootObject(m_xApplicationSettings.Element, false);
            xDoc.Save(filePath);
        }

        /// <summary>
        /// Discards every stored setting except the config-file mmol flag and default culture name,
        /// saves, then runs the same refresh and notification sequence as loading from a file.
        /// </summary>
        static internal void ResetAllApplicationSettings()
        {
            m_xApplicationSettings = new DBData.XApplicationSettings();

            m_xApplicationSettings.IsDisplayMMolUnits = m_internalIsDisplayMMolUnits;
            m_xApplicationSettings.DefaultCultureName = m_internalDefaultCultureName;
            DoSaveApplicationSettings();

            DoLoadPatientDisplayInfo();

            //  Fire event for client notification
            DX.EventUtils.FireEventAsync(m_applicationFontSizeChangedEvent, null, new System.EventArgs());

            //  Fire event for client notification
            DX.EventUtils.FireEventAsync(m_displayUnitsChangedEvent, null, new System.EventArgs());

            Program.ChangeCulture(m_xApplicationSettings.DefaultCulture);
        }

        #endregion //---------- ApplicationSettings

        /// <summary>
        /// The support identity values are read by SupportServerLogin, so a change affects only the
        /// next login, not an existing session.
        /// </summary>
        static internal Guid SystemIdForSupport
        {
            get { return m_currentSystemIdForSupport; }
            set { m_currentSystemIdForSupport = value; }
        }

        static internal Guid OurProductId
        {
            get { return m_ourProductId; }
        }

        static internal Guid UserIdForSupport
        {
            get { return m_userIdForSupport; }
            set { m_userIdForSupport = value; }
        }


        /// <summary>
        /// Current support session, or null when there is none.
        /// </summary>
        static internal DBData.Context SupportServerContext
        {
            get { return m_supportContext; }
        }

        /// <summary>
        /// Logs in to the support server, logging out any existing session first.
        /// </summary>
        /// <returns>Boolean</returns>
        static internal bool SupportServerLogin()
        {
            // The result starts false and becomes true after a completed logout, after a completed
            // login, or on a fault whose subcode starts with "<OnlineException"; other failures
            // are logged to the session log.
            bool succeeded = false;

            try
            {
                // Each support method creates its own proxy client; only m_supportContext carries
                // state between calls.
                WebServiceContractsProxy.StudioWebServiceProxyClient supportProxy = new WebServiceContractsProxy.StudioWebServiceProxyClient();

                Guid systemId = Program.SystemIdForSupport;
                Guid userId = Program.UserIdForSupport;
                Guid productId = Program.OurProductId;
                string password = "<support-password>";

                // An existing session is logged out first. Whatever the outcome, the finally
                // clears the context, so the login below always runs.
                if (m_supportContext != null)
                {
                    try
                    {
                        // Attempt to logout first
                        supportProxy.Logout(m_supportContext);
                        succeeded = true;

                        // Logout succeeded so we will attempt to login
                    }
                    catch (System.ServiceModel.FaultException fex)
                    {
                        // "Invalid SessionId" condition generates an exception in this case
                        string code = (fex.Code != null) ? fex.Code.Name : string.Empty;
                        // Code and subcode names are read with null checks and fall back to empty
                        // strings, so the fault message can always be formatted.
                        string subcode = (fex.Code != null && fex.Code.SubCode != null) ? fex.Code.SubCode.Name : string.Empty;
                        string message = string.Format("WebService Fault: Message={0}\r\nCode={1}\r\nSubCode={2}", fex.Message, code, subcode);

                        DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, message));
                        DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, fex.ToString()));
                    }
                    catch (System.Exception ex)
                    {
                        DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, "(Support) While logging out: " + ex.ToString()));
                    }
                    finally
                    {
                        m_supportContext = null;
                    }
                }

                if (m_supportContext == null)
                {
                    // The returned context becomes the session used by logout, authorization and
                    // session checks.
                    m_supportContext = supportProxy.Login(systemId, userId, productId, password);
                    succeeded = true;

                    DX.ProgramContext.Current.AddSessionLogEntry(new DX.LogEntry(DX.LogEntryCategory.Information, "(Support) Session established."));
                }
            }
            catch (System.ServiceModel.FaultException fex)
            {
                // Invalid PWD logs following
                //  While Logging in ..: System.ServiceModel.FaultException: <OnlineException>
                string code = (fex.Code != null) ? fex.Code.Name : string.Empty;
                string subcode = (fex.Code != null && fex.Code.SubCode != null) ? fex.Code.SubCode.Name : string.Empty;
                string message = string.Format("WebService Fault: Message={0}\r\nCode={1}\r\nSubCode={2}", fex.Message, code, subcode);

                // Let's return success for these cases to avoid disabling the web portal upload GUI.
                if (subcode.StartsWith("<OnlineException"))
                {
                    succeeded = true;
                }

                // Fault details are logged twice: first a formatted summary, then the full
                // exception text.
                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, message));
                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, fex.ToString()));
            }
            catch (System.Exception ex)
            {
                // Any other failure, such as a communication error, is logged and leaves the
                // result as it was.
                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, ex.ToString()));
            }

            return succeeded;
        }

        /// <summary>
        /// Logs out of the support server.
        /// </summary>
        static internal void SupportServerLogout()
        {
            // Does nothing without a session. Otherwise it logs out, records the outcome in the
            // session log and clears the context in finally, even if the service call fails.
            if (m_supportContext != null)
            {
                try
                {
                    WebServiceContractsProxy.StudioWebServiceProxyClient supportProxy = new WebServiceContractsProxy.StudioWebServiceProxyClient();

                    supportProxy.Logout(m_supportContext);
                    DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Information, "Support session closed."));
                }
                catch (System.ServiceModel.FaultException fex)
                {
                    string code = (fex.Code != null) ? fex.Code.Name : string.Empty;
                    string subcode = (fex.Code != null && fex.Code.SubCode != null) ? fex.Code.SubCode.Name : string.Empty;
                    string message = string.Format("WebService Fault: Message={0}\r\nCode={1}\r\nSubCode={2}", fex.Message, code, subcode);

                    DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, message));
                    DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, fex.ToString()));
                }
                catch (System.Exception ex)
                {
                    DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, ex.ToString()));
                }
                finally
                {
                    m_supportContext = null;
                }
            }
        }

        /// <summary>
        /// Checks the SupportServer for the receiver authorization of the current session.
        /// </summary>
        /// <param name="serialNumber">String</param>
        /// <returns>Boolean</returns>
        static internal bool SupportServerCheckReceiverAuthorization(string serialNumber)
        {
            // False unless a session exists and the service confirms the serial number; faults and
            // other exceptions are logged and also give false.
            bool success = false;
            try
            {
                if (m_supportContext != null)
                {
                    WebServiceContractsProxy.StudioWebServiceProxyClient supportProxy = new WebServiceContractsProxy.StudioWebServiceProxyClient();
                    success = supportProxy.IsAuthorizedToSendToSupport(m_supportContext, serialNumber);
                }
            }
            catch (System.ServiceModel.FaultException fex)
            {
                string code = (fex.Code != null) ? fex.Code.Name : string.Empty;
                string subcode = (fex.Code != null && fex.Code.SubCode != null) ? fex.Code.SubCode.Name : string.Empty;
                string message = string.Format("WebService Fault: Message={0}\r\nCode={1}\r\nSubCode={2}", fex.Message, code, subcode);

                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, message));
                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, fex.ToString()));
            }
            catch (System.Exception ex)
            {
                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, ex.ToString()));
            }

            return success;
        }

        /// <summary>
        /// Checks the support session and logs in again if it is missing or no longer valid.
        /// </summary>
        static internal void SupportServerCheckSession()
        {
            // Logs in when there is no session, and otherwise asks the service to validate the
            // existing one and logs in again if it is rejected. SupportServerLogin catches its own
            // exceptions, so these handlers see failures of the proxy or of CheckSession, and the
            // login result is not used.
            try
            {
                WebServiceContractsProxy.StudioWebServiceProxyClient supportProxy = new WebServiceContractsProxy.StudioWebServiceProxyClient();
                if (m_supportContext != null)
                {
                    bool validSession = supportProxy.CheckSession(m_supportContext);
                    if (!validSession)
                    {
                        SupportServerLogin();
                    }
                }
                else
                {
                    SupportServerLogin();
                }
            }
            catch (System.ServiceModel.FaultException fex)
            {
                string code = (fex.Code != null) ? fex.Code.Name : string.Empty;
                string subcode = (fex.Code != null && fex.Code.SubCode != null) ? fex.Code.SubCode.Name : string.Empty;
                string message = string.Format("WebService Fault: Message={0}\r\nCode={1}\r\nSubCode={2}", fex.Message, code, subcode);

                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, message));
                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, fex.ToString()));
            }
            catch (System.Exception ex)
            {
                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, ex.ToString()));
            }
        }

        #region Internationalization & ResourceKey methods

        /// <summary>
        /// Provides the text string in the default culture for the specified resource key.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <returns>A formatted string based on the 'Current Language'.</returns>
        static internal string ResourceLookupNoPipe(ResourceKeyTypes resourceKey)
        {
            // Same lookup as the one-argument ResourceLookup; both go straight to the resources
            // manager.
            return m_resourcesManager.Lookup(resourceKey);
        }

        /// <summary>
        /// Provides the text string in the default culture for the specified resource key.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <returns>A formatted string based on the 'Current Language'.</returns>
        static internal string ResourceLookup(ResourceKeyTypes resourceKey)
        {
            return m_resourcesManager.Lookup(resourceKey);
        }

        /// <summary>
        /// Provides the text string in the default culture for the specified resource key.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <param name="args">Optional string format arguments.</param>
        /// <returns>A formatted string based on the 'Current Language'.</returns>
        static internal string ResourceLookup(ResourceKeyTypes resourceKey, params object[] args)
        {
            // The arguments are passed to the manager for formatting, so a text with a {0}
            // placeholder receives args[0].
            return m_resourcesManager.Lookup(resourceKey, args);
        }

        /// <summary>
        /// Occurs when the current culture has changed.
        /// </summary>
        static internal event System.EventHandler CultureChangedEvent
        {
            add { m_cultureChangedEvent = (System.EventHandler)System.Delegate.Combine(m_cultureChangedEvent, value); }
            remove { m_cultureChangedEvent = (System.EventHandler)System.Delegate.Remove(m_cultureChangedEvent, value); }
        }

        /// <summary>
        /// Changes the culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        static internal void ChangeCulture(CultureInfo culture)
        {
            // The manager switches first. The Windows Forms culture and input language then follow
            // the manager's resulting CurrentCulture rather than the argument, and listeners are
            // notified last.
            m_resourcesManager.ChangeCulture(culture);

            System.Windows.Forms.Application.CurrentCulture = m_resourcesManager.CurrentCulture;
            System.Windows.Forms.Application.CurrentInputLanguage = System.Windows.Forms.InputLanguage.FromCulture(m_resourcesManager.CurrentCulture);

            DX.EventUtils.FireEventAsync(m_cultureChangedEvent, null, new System.EventArgs());
        }

        /// <summary>
        /// Gets the supported cultures.
        /// </summary>
        /// <value>The supported cultures.</value>
        static internal List<CultureInfo> SupportedCultures
        {
            get { return m_resourcesManager.SupportedCultures; }
        }

        /// <summary>
        /// Gets the current culture.
        /// </summary>
        /// <value>The user interface culture.</value>
        static internal CultureInfo CurrentCulture
        {
            // The current and UI cultures come from the resources manager, not from the current
            // thread.
            get { return m_resourcesManager.CurrentCulture; }
        }

        /// <summary>
        /// Gets the current UI culture.
        /// </summary>
        /// <value>The user interface culture.</value>
        static internal CultureInfo CurrentUICulture
        {
            get { return m_resourcesManager.CurrentUICulture; }
        }

        private static void DoLoadLanguageDictionary()
        {
            // The ResourcesDictionary section handler must return an XmlElement, otherwise this
            // cast throws and startup stops.
            XmlElement xSupportedCultures = (XmlElement)ConfigurationManager.GetSection(@"ResourcesDictionary");

            m_resourcesManager = new DX.ResourcesManager<ResourceKeyTypes>(xSupportedCultures);
            // DefaultCulture reads the loaded settings, so this step depends on
            // DoLoadApplicationSettings having run first.
            CultureInfo cultureInfo = DefaultCulture;
            ChangeCulture(cultureInfo);
        }

        /// <summary>
        /// Gets the localized enum string.
        /// </summary>
        /// <param name="e">Enum value.</param>
        /// <returns>The localized string value.</returns>
        static internal string GetLocalizedEnumString(System.Enum e)
        {
            // Returns the enum value's own name when it has no localization key, or when the key
            // is not a ResourceKeyTypes member. A key such as "Common_All" returns the localized
            // text.
            string enumValue = e.ToString();

            //  Lookup the LocalizationKeyAttribute on this Enum
            string resourceKeyString = DX.LocalizationKeyAttribute.GetResourceKey(e);
            if (!string.IsNullOrEmpty(resourceKeyString))
            {
                // IsDefined compares against member names case-sensitively, so the attribute text
                // must match a ResourceKeyTypes name exactly.
                if ((System.Enum.IsDefined(typeof(ResourceKeyTypes), resourceKeyString)))
                {
                    // Parse cannot fail here, because IsDefined has just confirmed the name.
                    ResourceKeyTypes resourceKey = (ResourceKeyTypes)Enum.Parse(typeof(ResourceKeyTypes), resourceKeyString);

                    return ResourceLookup(resourceKey);
                }
                else
                {
                    return enumValue;
                }
            }
            else
            {
                return enumValue;
            }
        }

        /// <summary>
        /// Conditional("DEBUG") methods, like the ones below, have their call sites dropped when
        /// DEBUG is not defined, which is also why they must return void.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void DoApplyCultureStringToTitle(ref string applicationTitle)
        {
            string str = ConfigurationManager.AppSettings.Get("ShowCultureInTitleBar");
            // int.Parse throws on a non-numeric ShowCultureInTitleBar value. Only 1 appends the
            // culture's English name in brackets, such as " [English (United States)]".
            if ((!string.IsNullOrEmpty(str)) && (m_resourcesManager != null) && (m_resourcesManager.CurrentCulture != null) && (int.Parse(str) == 1))
            {
                applicationTitle = applicationTitle + " [" + m_resourcesManager.CurrentCulture.EnglishName + "]";
            }

            //  Append the application version to the title
            applicationTitle = applicationTitle + " V" + DX.AssemblyUtils.FileVersion;
        }

        /// <summary>
        /// Check for testing resource values.  These are designated by Item Name suffixes.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void DoApplyTestingResourceSuffix()
        {
            // A missing TestingResourceSuffix key becomes an empty string.
            m_testingResourceSuffix = ConfigurationManager.AppSettings.Get("TestingResourceSuffix");
            if (m_testingResourceSuffix == null)
            {
                m_testingResourceSuffix = string.Empty;
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static internal void DumpResourceUsage()
        {
            // Builds a timestamped name in the Temp folder of the form
            // ResourceDictionary.Usage_yyyy-MM-dd_HHmmss.xml; the quoted characters in the format
            // string are literal separators.
            string filePath = Path.Combine(TemporaryFolderPath, string.Format("ResourceDictionary.Usage_{0}.xml", DateTime.Now.ToString("yyyy'-'MM'-'dd'_'HHmmss")));
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static internal void DumpResourceUsage(string filePath)
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static internal void DumpResourceUsage(string filePath, bool unusedOnly)
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static internal void LoadResourceUsage(string filePath)
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static internal void ClearResourceUsage()
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static internal void ReinitResourceUsage()
        {
            // The culture is captured before the manager is replaced, so the new manager is
            // switched back to it; reading it afterwards would ask the new manager instead.
            CultureInfo cultureInfo = CurrentCulture;
            XmlElement xSupportedCultures = (XmlElement)ConfigurationManager.GetSection(@"ResourcesDictionary");

            m_resourcesManager = new DX.ResourcesManager<ResourceKeyTypes>(xSupportedCultures);
            ChangeCulture(cultureInfo);
        }
        #endregion //---------- Internationalization & ResourceKey methods

        #region TestCode

        [System.Diagnostics.Conditional("DEBUG")]
        static internal void DoExtractSamplePatient()
        {
            // Fixed sample patient ids. For each one, the context and app data files are restored
            // from embedded resources only when they are missing on disk.
            List<Guid> sampleList = new List<Guid>() { new Guid("{2E8C26B6-459E-4B36-B609-DB318FF359D5}"), new Guid("{6F40B54A-84BF-4612-853D-0774EEC94ACC}"), new Guid("{01258CA9-4565-4843-AE69-79823209C7B2}"), new Guid("{75FF5D69-B6EE-4983-A1F0-58488A6B031D}") };

            foreach (Guid patientId in sampleList)
            {
                // Target paths come from the normal path helpers, so restored files land where
                // LoadPatientContext and LoadPatientAppData look for them.
                string patientContextOutFilePath = CalculatePatientContextFilePath(patientId);
                string appDataOutFilePath = CalculatePatientAppDataFilePath(patientId);

                if (!File.Exists(patientContextOutFilePath))
                {
                    byte[] sourceBytes = null;
                    string file = Path.GetFileName(patientContextOutFilePath);
                    string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

                    // The resource name is the namespace prefix plus the target file name. A
                    // missing resource returns null and that file is skipped.
                    Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Pridanor.Tools.DataManager.Resources." + file);
                    if (s != null)
                    {
                        using (s)
                        {
                            sourceBytes = new byte[s.Length];
                            s.Read(sourceBytes, 0, sourceBytes.Length);

                            File.WriteAllBytes(patientContextOutFilePath, sourceBytes);
                        }
                    }
                }

                if (!File.Exists(appDataOutFilePath))
                {
                    byte[] sourceBytes = null;
                    string file = Path.GetFileName(appDataOutFilePath);

                    Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Pridanor.Tools.DataManager.Resources." + file);
                    if (s != null)
                    {
                        using (s)
                        {
                            sourceBytes = new byte[s.Length];
                            s.Read(sourceBytes, 0, sourceBytes.Length);

                            File.WriteAllBytes(appDataOutFilePath, sourceBytes);
                        }
                    }
                }
            }
        }
        #endregion //---------- TestCode

        /// <summary>
        /// All context files regardless of state; the same as passing a null predicate.
        /// </summary>
        static internal List<DBData.XPatientContext> ScanForPatientContextFiles()
        {
            return ScanForPatientContextFiles(null);
        }

        static internal List<DBData.XPatientContext> ScanForActivePatientContextFiles()
        {
            // Keeps only contexts whose IsActive is true.
            return ScanForPatientContextFiles(patient => patient.IsActive);
        }

        static internal List<DBData.XPatientContext> ScanForPatientContextFiles(Predicate<DBData.XPatientContext> predicate)
        {
            List<DBData.XPatientContext> xids = new List<DBData.XPatientContext>();

            DirectoryInfo folderInfo = new DirectoryInfo(Program.PatientDataFolderPath);
            // Scans the patient data folder for names matching {*}.Patient.Context.xml.
            // CalculatePatientContextFilePath must produce names that fit this pattern, or saved
            // patients will not be found.
            DBData.XFolderScan xFoldersScan = DBData.DataTools.ScanFolder(folderInfo, false, true, "{*}.Patient.Context.xml");
            if (xFoldersScan != null)
            {
                string xPath = string.Format("//{0}", "FileInfo");
                // The // XPath finds every FileInfo element at any depth of the scan result, one
                // per matched file.
                XmlNodeList xFilesNodeSet = xFoldersScan.Element.SelectNodes(xPath);

                foreach (XmlElement xItemInfoElement in xFilesNodeSet)
                {
                    DBData.XFileInfo xItemInfo = new DBData.XFileInfo(xItemInfoElement);
                    XmlDocument xDoc = new XmlDocument();
                    // PreserveWhitespace keeps the file's formatting if the document is saved
                    // back.
                    xDoc.PreserveWhitespace = true;
                    xDoc.XmlResolver = null;

                    // A file that cannot be read or parsed is skipped silently, so one bad context
                    // does not hide the others.
                    try
                    {
                        xDoc.Load(xItemInfo.FilePath);
                        DBData.XPatientContext xPatientContext = new DBData.XPatientContext(xDoc.DocumentElement);

                        if ((predicate == null) || (predicate(xPatientContext)))
                        {
                            xids.Add(xPatientContext);
                        }
                    }
                    catch { }
                }
            }

            return xids;
        }

        /// <summary>
        /// Loads the context file for the id. A missing or malformed file throws, so callers that
        /// may lack the file check DoesPatientContextExist first.
        /// </summary>
        static internal DBData.XPatientContext LoadPatientContext(Guid patientId)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.PreserveWhitespace = true;
            xDoc.XmlResolver = null;
            xDoc.Load(CalculatePatientContextFilePath(patientId));

            DBData.XPatientContext xPatientContext = new DBData.XPatientContext(xDoc.DocumentElement);

            return xPatientContext;
        }

        static internal DBData.XPatientAppData LoadPatientAppData(Guid patientId)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.PreserveWhitespace = true;
            xDoc.XmlResolver = null;
            xDoc.Load(CalculatePatientAppDataFilePath(patientId));

            DBData.XPatientAppData xAppData = new DBData.XPatientAppData(xDoc.DocumentElement);

            return xAppData;
        }

        /// <summary>
        /// Throws when the download file is missing; unlike LoadReceiver, there is no existence
        /// check.
        /// </summary>
        static internal XmlDocument LoadReceiverDownload(Guid downloadId)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.PreserveWhitespace = true;
            xDoc.XmlResolver = null;
            xDoc.Load(CalculateReceiverDownloadFilePath(downloadId));

            return xDoc;
        }

        /// <summary>
        /// Returns null when the receiver file does not exist. CalculateReceiverFileName can still
        /// throw for a name with illegal characters.
        /// </summary>
        static internal XmlDocument LoadReceiver(string serialNumber, Guid receiverId)
        {
            XmlDocument xDoc = null;

            string receiverFilePath = CalculateReceiverFilePath(serialNumber, receiverId);
            if (File.Exists(receiverFilePath))
            {
                xDoc = LoadReceiver(receiverFilePath);
            }

            return xDoc;
        }

        static internal XmlDocument LoadReceiver(string receiverFilePath)
        {
            XmlDocument xDoc = null;

            if (File.Exists(receiverFilePath))
            {
                xDoc = new XmlDocument();
                xDoc.PreserveWhitespace = true;
                xDoc.XmlResolver = null;
                xDoc.Load(receiverFilePath);
            }

            return xDoc;
        }

        /// <summary>
        /// Converts parsed receiver records into a new patient app data object. Glucose readings go
        /// into a packed struct array sized to the EGV count, while meter and event records become
        /// XML items. Sensor session and time offset collections are attached empty, and one
        /// blind-transition item is added only for a blinded device.
        /// </summary>
        static internal DBData.XPatientAppData CreateXPatientAppData(RcvrAPI.ReceiverDatabaseRecordsParser records, Guid deviceId, bool isDeviceBlinded)
        {
            DBData.XPatientAppData xAppData = new DBData.XPatientAppData();

            DBData.GlucoseDataStruct[] gds = new DBData.GlucoseDataStruct[records.EgvRecords.Count];
            DX.XCollection<DBData.XMeterData> xMeters = new DX.XCollection<DBData.XMeterData>("MeterDataCollection", xAppData.Element.OwnerDocument);
            DX.XCollection<DBData.XSensorSessionData> xSensorSessions = new DX.XCollection<DBData.XSensorSessionData>("SensorSessionDataCollection", xAppData.Element.OwnerDocument);
            DX.XCollection<DBData.XTimeOffsetData> xTimeOffsets = new DX.XCollection<DBData.XTimeOffsetData>("TimeOffsetDataCollection", xAppData.Element.OwnerDocument);
            DX.XCollection<DBData.XBlindTransitionData> xBlindTransitions = new DX.XCollection<DBData.XBlindTransitionData>("BlindTransitionDataCollection", xAppData.Element.OwnerDocument);
            DX.XCollection<DBData.XEventData> xEvents = new DX.XCollection<DBData.XEventData>("EventDataCollection", xAppData.Element.OwnerDocument);

            int index = 0;
            foreach (RcvrAPI.EGVRecord rcvrRecord in records.EgvRecords)
            {
                // Convert.ToInt16 throws OverflowException for a glucose value outside -32768 to
                // 32767, which stops the whole conversion.
                gds[index] = new DBData.GlucoseDataStruct
                {
                    DeviceId = deviceId,
                    RecordNumber = rcvrRecord.RecordNumber,
                    InternalTime = rcvrRecord.SystemTime,
                    DisplayTime = rcvrRecord.DisplayTime,
                    Value = Convert.ToInt16(rcvrRecord.GlucoseValue)
                };
                ++index;
            }

            foreach (RcvrAPI.MeterRecord rcvrRecord in records.MeterRecords)
            {
                xMeters.Add(new DBData.XMeterData(xMeters.Element.OwnerDocument)
                {
                    DeviceId = deviceId,
                    RecordNumber = rcvrRecord.RecordNumber,
                    InternalTime = rcvrRecord.SystemTime,
                    DisplayTime = rcvrRecord.DisplayTime,
                    MeterTime = rcvrRecord.MeterTime,
                    Value = Convert.ToInt16(rcvrRecord.MeterValue)
                });
            }

            foreach (RcvrAPI.EventRecord rcvrRecord in records.EventRecords)
            {
                int eventValue = 0;
                DBData.EventData.EventType eventType = default(DBData.EventData.EventType);

                // The record's event kind, sub type and raw value are mapped to the app's event
                // type and an int value before the item is built.
                MapEventRecordToEventData(rcvrRecord, out eventValue, out eventType);

                xEvents.Add(new DBData.XEventData(xEvents.Element.OwnerDocument)
                {
                    DeviceId = deviceId,
                    RecordNumber = rcvrRecord.RecordNumber,
                    InternalTime = rcvrRecord.SystemTime,
                    DisplayTime = rcvrRecord.DisplayTime,
                    EventTime = rcvrRecord.EventTime,
                    TypeOfEvent = eventType,
                    Value = eventValue
                });
            }

            //  Upon download completion it is safe to create BlindTransition as indicated by receiver device status.
            if (isDeviceBlinded)
            {
                xBlindTransitions.Add(new DBData.XBlindTransitionData(xBlindTransitions.Element.OwnerDocument)
                {
                    DeviceId = deviceId,
                    IsBlinded = isDeviceBlinded
                });
            }

            // The stored bytes and the ItemCount attribute both come from gds, whose length equals
            // the EGV record count, so the two always agree.
            xAppData.GlucoseDataStructArray = DBData.DataTools.ConvertArrayToBytes(gds);
            xAppData.GlucoseDataArrayElement.SetAttribute("ItemCount", gds.Length);
            xAppData.MeterDataCollection = xMeters;
            xAppData.SensorSessionDataCollection = xSensorSessions;
            xAppData.TimeOffsetDataCollection = xTimeOffsets;
            xAppData.BlindTransitionDataCollection = xBlindTransitions;
            xAppData.EventDataCollection = xEvents;

            return xAppData;
        }

        /// <summary>
        /// Same conversion for R2 records with two differences: glucose comes from Sensor2Records,
        /// and each record number comes from the record's Tag, which must be an R2RAPI.RecordIndex,
        /// or the cast yields null and the access throws.
        /// </summary>
        static internal DBData.XPatientAppData CreateXPatientAppData(R2RAPI.R2DatabaseRecords records, Guid deviceId, bool isDeviceBlinded)
        {
            DBData.XPatientAppData xAppData = new DBData.XPatientAppData();

            DBData.GlucoseDataStruct[] gds = new DBData.GlucoseDataStruct[records.Sensor2Records.Count];
            DX.XCollection<DBData.XMeterData> xMeters = new DX.XCollection<DBData.XMeterData>("MeterDataCollection", xAppData.Element.OwnerDocument);
            DX.XCollection<DBData.XSensorSessionData> xSensorSessions = new DX.XCollection<DBData.XSensorSessionData>("SensorSessionDataCollection", xAppData.Element.OwnerDocument);
            DX.XCollection<DBData.XTimeOffsetData> xTimeOffsets = new DX.XCollection<DBData.XTimeOffsetData>("TimeOffsetDataCollection", xAppData.Element.OwnerDocument);
            DX.XCollection<DBData.XBlindTransitionData> xBlindTransitions = new DX.XCollection<DBData.XBlindTransitionData>("BlindTransitionDataCollection", xAppData.Element.OwnerDocument);
            DX.XCollection<DBData.XEventData> xEvents = new DX.XCollection<DBData.XEventData>("EventDataCollection", xAppData.Element.OwnerDocument);

            int index = 0;
            foreach (R2RAPI.Sensor2Record rcvrRecord in records.Sensor2Records)
            {
                // IndexSameRecords goes through Convert.ToUInt32, which throws OverflowException
                // for a value outside the uint range.
                gds[index] = new DBData.GlucoseDataStruct
                {
                    DeviceId = deviceId,
                    RecordNumber = Convert.ToUInt32((rcvrRecord.Tag as R2RAPI.RecordIndex).IndexSameRecords),
                    InternalTime = rcvrRecord.SystemTime,
                    DisplayTime = rcvrRecord.DisplayTime,
                    Value = Convert.ToInt16(rcvrRecord.GlucoseValue)
                };
                ++index;
            }

            foreach (R2RAPI.MeterRecord rcvrRecord in records.MeterRecords)
            {
                // R2 meter records supply GlucoseTimeStamp as the meter time and GlucoseValue as
                // the reading.
                xMeters.Add(new DBData.XMeterData(xMeters.Element.OwnerDocument)
                {
                    DeviceId = deviceId,
                    RecordNumber = Convert.ToUInt32((rcvrRecord.Tag as R2RAPI.RecordIndex).IndexSameRecords),
                    InternalTime = rcvrRecord.SystemTime,
                    DisplayTime = rcvrRecord.DisplayTime,
                    MeterTime = rcvrRecord.GlucoseTimeStamp,
                    Value = Convert.ToInt16(rcvrRecord.GlucoseValue)
                });
            }

            foreach (R2RAPI.EventRecord rcvrRecord in records.EventRecords)
            {
                int eventValue = 0;
                DBData.EventData.EventType eventType = default(DBData.EventData.EventType);

                MapEventRecordToEventData(rcvrRecord, out eventValue, out eventType);

                xEvents.Add(new DBData.XEventData(xEvents.Element.OwnerDocument)
                {
                    DeviceId = deviceId,
                    RecordNumber = Convert.ToUInt32((rcvrRecord.Tag as R2RAPI.RecordIndex).IndexSameRecords),
                    InternalTime = rcvrRecord.SystemTime,
                    DisplayTime = rcvrRecord.DisplayTime,
                    EventTime = rcvrRecord.EventTimeStamp,
                    TypeOfEvent = eventType,
                    Value = eventValue
                });
            }

            //  Upon download completion it is safe to create BlindTransition as indicated by receiver device status.
            if (isDeviceBlinded)
            {
                xBlindTransitions.Add(new DBData.XBlindTransitionData(xBlindTransitions.Element.OwnerDocument)
                {
                    DeviceId = deviceId,
                    IsBlinded = isDeviceBlinded
                });
            }

            xAppData.GlucoseDataStructArray = DBData.DataTools.ConvertArrayToBytes(gds);
            xAppData.GlucoseDataArrayElement.SetAttribute("ItemCount", gds.Length);
            xAppData.MeterDataCollection = xMeters;
            xAppData.SensorSessionDataCollection = xSensorSessions;
            xAppData.TimeOffsetDataCollection = xTimeOffsets;
            xAppData.BlindTransitionDataCollection = xBlindTransitions;
            xAppData.EventDataCollection = xEvents;

            return xAppData;
        }

        /// <summary>
        /// A receiver's user event becomes the event kind GetEventDescription describes (the sub type
        /// picks the exercise intensity or the health kind) and its value: grams of carbs, hundredths
        /// of insulin units or minutes of exercise. An unknown kind or sub type becomes Other.
        /// </summary>
        static internal void MapEventRecordToEventData(RcvrAPI.EventRecord record, out int eventValue, out DBData.EventData.EventType eventType)
        {
            MapEventRecordToEventData(record.EventType, record.EventSubType, record.EventValue, out eventValue, out eventType);
        }

        static internal void MapEventRecordToEventData(R2RAPI.EventRecord record, out int eventValue, out DBData.EventData.EventType eventType)
        {
            MapEventRecordToEventData(record.EventType, record.EventSubType, record.EventValue, out eventValue, out eventType);
        }

        /// <summary>
        /// Shared mapping for both receiver families. Other is set first, so kinds and sub types
        /// without a case keep it, and the value passes through unchanged: Exercise with sub type
        /// Heavy and value 45 gives EventExerciseHeavy and 45, while Health with an unlisted sub
        /// type gives Other.
        /// </summary>
        static void MapEventRecordToEventData(Pridanor.Receiver.Common.UserEvent kind, byte subType, uint value, out int eventValue, out DBData.EventData.EventType eventType)
        {
            // Convert.ToInt32 throws OverflowException for a value above int.MaxValue.
            eventValue = Convert.ToInt32(value);
            eventType = DBData.EventData.EventType.Other;

            switch (kind)
            {
                case Pridanor.Receiver.Common.UserEvent.Carbs:
                    eventType = DBData.EventData.EventType.EventCarbs;
                    break;
                case Pridanor.Receiver.Common.UserEvent.Insulin:
                    eventType = DBData.EventData.EventType.EventInsulin;
                    break;
                case Pridanor.Receiver.Common.UserEvent.Exercise:
                    switch ((Pridanor.Receiver.Common.Exercise)subType)
                    {
                        // Null and Light share a case, so an exercise entered without an intensity
                        // counts as light.
                        case Pridanor.Receiver.Common.Exercise.Null:
                        case Pridanor.Receiver.Common.Exercise.Light: eventType = DBData.EventData.EventType.EventExercise; break;
                        case Pridanor.Receiver.Common.Exercise.Medium: eventType = DBData.EventData.EventType.EventExerciseMedium; break;
                        case Pridanor.Receiver.Common.Exercise.Heavy: eventType = DBData.EventData.EventType.EventExerciseHeavy; break;
                    }
                    break;
                case Pridanor.Receiver.Common.UserEvent.Health:
                    switch ((Pridanor.Receiver.Common.Health)subType)
                    {
                        case Pridanor.Receiver.Common.Health.Illness: eventType = DBData.EventData.EventType.EventHealthIllness; break;
                        case Pridanor.Receiver.Common.Health.Stress: eventType = DBData.EventData.EventType.EventHealthStress; break;
                        case Pridanor.Receiver.Common.Health.HighSymptoms: eventType = DBData.EventData.EventType.EventHealthHighSymptoms; break;
                        case Pridanor.Receiver.Common.Health.LowSymptoms: eventType = DBData.EventData.EventType.EventHealthLowSymptoms; break;
                        case Pridanor.Receiver.Common.Health.Cycle: eventType = DBData.EventData.EventType.EventHealthCycle; break;
                        case Pridanor.Receiver.Common.Health.Alcohol: eventType = DBData.EventData.EventType.EventHealthAlcohol; break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a localized one-line description; types without a case, including Other, keep the
        /// Unknown text. Insulin is stored in hundredths, so 250 shows as 2.5 units, formatted in
        /// the thread's current culture. Exercise minutes appear in parentheses only when non-zero;
        /// otherwise the text ends with a space.
        /// </summary>
        static internal string GetEventDescription(DBData.EventData record)
        {
            string eventDesc = ResourceLookup(ResourceKeyTypes.Common_Unknown);

            switch (record.TypeOfEvent)
            {
                case DBData.EventData.EventType.EventCarbs:
                    eventDesc = string.Format("{0} {1} {2}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Carbs), record.Value, ResourceLookup(ResourceKeyTypes.Common_Grams));
                    break;
                case DBData.EventData.EventType.EventInsulin:
                    eventDesc = string.Format("{0} {1} {2}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Insulin), Convert.ToDouble(record.Value) / 100.0, ResourceLookup(ResourceKeyTypes.Common_Units));
                    break;
                case DBData.EventData.EventType.EventExercise:
                    string exercise = ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_ExerciseType_Light);
                    string minutesDesc = string.Empty;
                    if (record.Value != 0)
                    {
                        minutesDesc = string.Format("({0} {1})", record.Value, ResourceLookup(ResourceKeyTypes.Common_Minutes));
                    }

                    eventDesc = string.Format("{0} {1} {2}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Exercise), exercise, minutesDesc);
                    break;
                case DBData.EventData.EventType.EventExerciseMedium:
                    exercise = ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_ExerciseType_Medium);
                    minutesDesc = string.Empty;
                    if (record.Value != 0)
                    {
                        minutesDesc = string.Format("({0} {1})", record.Value, ResourceLookup(ResourceKeyTypes.Common_Minutes));
                    }

                    eventDesc = string.Format("{0} {1} {2}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Exercise), exercise, minutesDesc);
                    break;
                case DBData.EventData.EventType.EventExerciseHeavy:
                    exercise = ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_ExerciseType_Heavy);
                    minutesDesc = string.Empty;
                    if (record.Value != 0)
                    {
                        minutesDesc = string.Format("({0} {1})", record.Value, ResourceLookup(ResourceKeyTypes.Common_Minutes));
                    }

                    eventDesc = string.Format("{0} {1} {2}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Exercise), exercise, minutesDesc);
                    break;
                case DBData.EventData.EventType.EventHealthAlcohol:
                    eventDesc = string.Format("{0} {1}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health), ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_HealthType_Alcohol));
                    break;
                case DBData.EventData.EventType.EventHealthCycle:
                    eventDesc = string.Format("{0} {1}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health), ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_HealthType_Cycle));
                    break;
                case DBData.EventData.EventType.EventHealthHighSymptoms:
                    eventDesc = string.Format("{0} {1}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health), ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_HealthType_HighSymptoms));
                    break;
                case DBData.EventData.EventType.EventHealthIllness:
                    eventDesc = string.Format("{0} {1}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health), ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_HealthType_Illness));
                    break;
                case DBData.EventData.EventType.EventHealthLowSymptoms:
                    eventDesc = string.Format("{0} {1}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health), ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_HealthType_LowSymptoms));
                    break;
                case DBData.EventData.EventType.EventHealthStress:
                    eventDesc = string.Format("{0} {1}", ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_EventType_Health), ResourceLookup(ResourceKeyTypes.Enum_ReceiverApi_HealthType_Stress));
                    break;
            }

            return eventDesc;
        }

        /// <summary>
        /// Stamps a new CacheId on every save, so even an unchanged context differs afterwards,
        /// then overwrites the file named by the context id.
        /// </summary>
        static internal void SavePatientContext(DBData.XPatientContext xPatientContext)
        {
            xPatientContext.CacheId = Guid.NewGuid();
            string filePath = CalculatePatientContextFilePath(xPatientContext.Id);

            var xDoc = DBData.DataTools.EnsureXmlRootObject(xPatientContext.Element);
            xDoc.Save(filePath);
        }

        /// <summary>
        /// Overwrites the app data file named by the object's id; unlike SavePatientContext, no id
        /// is stamped.
        /// </summary>
        static internal void SavePatientAppData(DBData.XPatientAppData xPatientAppData)
        {
            string filePath = CalculatePatientAppDataFilePath(xPatientAppData.Id);

            var xDoc = DBData.DataTools.EnsureXmlRootObject(xPatientAppData.Element);
            xDoc.Save(filePath);
        }

        static internal void SaveReceiverDownload(DX.XObject xReceiverDownload)
        {
            string filePath = CalculateReceiverDownloadFilePath(xReceiverDownload.Id);

            var xDoc = DBData.DataTools.EnsureXmlRootObject(xReceiverDownload.Element);
            xDoc.Save(filePath);
        }

        /// <summary>
        /// Saves a merged receiver document under a name built from its serial number and receiver
        /// id. Only Receiver and R2Receiver documents are accepted; downloads, patient files and
        /// unknown content throw before anything is written.
        /// </summary>
        static internal void SaveReceiver(XmlDocument xReceiver)
        {
            string serialNumber = string.Empty;
            Guid receiverId = Guid.Empty;
            ReceiverFileType rcvType = GetReceiverFileType(xReceiver);
            switch (rcvType)
            {
                case ReceiverFileType.R2Receiver:
                    {
                        uint receiverNumber = 0;
                        // R2 files carry a numeric receiver number, which is converted into the
                        // serial number string that file names use.
                        R2RAPI.R2ReceiverTools.GetUniqueReceiverIdentifierFromDownloadFile(xReceiver, out receiverNumber, out receiverId);
                        serialNumber = R2RAPI.R2ReceiverTools.ConvertReceiverNumberToSerialNumberString(receiverNumber);
                        break;
                    }
                case ReceiverFileType.Receiver:
                    {
                        RcvrAPI.DownloadReceiverHelper.GetUniqueReceiverIdentifierFromDownloadFile(xReceiver, out serialNumber, out receiverId);
                        break;
                    }
                case ReceiverFileType.R2Download:
                case ReceiverFileType.ReceiverDownload:
                    {
                        // A single download is rejected here, because this method stores only
                        // merged receiver documents.
                        throw new DX.PridaNorException("XML Download file encountered while expecting XML Receiver file.");
                    }
                case ReceiverFileType.Patient:
                    {
                        throw new DX.PridaNorException("XML Patient file encountered while expecting XML Receiver file.");
                    }
                default:
                    {
                        throw new DX.PridaNorException("Unknown XML file contents encountered while expecting XML Receiver file.");
                    }
            }

            string filePath = CalculateReceiverFilePath(serialNumber, receiverId);

            var xDoc = DBData.DataTools.EnsureXmlRootObject(xReceiver.DocumentElement);
            xDoc.Save(filePath);
        }

        /// <summary>
        /// The patient is archived before any file is removed. The internal flag embeds the context
        /// as stored even for private patients, and GeneratePatientFile throws if the context file
        /// is missing, in which case nothing is deleted.
        /// </summary>
        static internal void DeletePatient(Guid patientId)
        {
            //  Create patient archive with Tombstone file from associated files.
            string tombstoneFilePath = CalculatePatientArchiveFilePath(patientId);
            // XmlDocument.Save overwrites an earlier archive that has the same name.
            XmlDocument xDoc = GeneratePatientFile(patientId, true);
            xDoc.Save(tombstoneFilePath);

            //  Determine files to delete.
            List<string> fileList = new List<string>();
            fileList.Add(CalculatePatientAppDataFilePath(patientId));
            fileList.Add(CalculatePatientContextFilePath(patientId));

            // The receiver path must be worked out now, while the context file naming the receiver
            // still exists; it is empty when there is no context.
            string receiverFilePath = CalculateReceiverFilePath(patientId);
            fileList.Add(receiverFilePath);

            if (!string.IsNullOrEmpty(receiverFilePath) && File.Exists(receiverFilePath))
            {
                // Download ids come from the receiver's history, so the download files listed
                // there are deleted along with the patient.
                XmlDocument xRcvr = LoadReceiver(receiverFilePath);
                if (xRcvr != null)
                {
                    //  Trace download files as well
                    List<System.Guid> downloadIds = GetDownloadHistoryIdList(xRcvr);

                    foreach (Guid id in downloadIds)
                    {
                        fileList.Add(CalculateReceiverDownloadFilePath(id));
                    }
                }
            }

            //  Delete orphaned file entries.
            foreach (string fileItem in fileList)
            {
                if (!string.IsNullOrEmpty(fileItem) && File.Exists(fileItem))
                {
                    File.Delete(fileItem);
                }
            }
        }

        static internal List<string> ScanForDoctorNamesUsed()
        {
            List<DBData.XPatientContext> xPatientContexts = ScanForPatientContextFiles();
            List<string> doctorNamesUsed = ScanForDoctorNamesUsed(xPatientContexts);
            return doctorNamesUsed;
        }

        /// <summary>
        /// Collects distinct doctor names in first-seen order and skips empty ones;
        /// StringUtils.IsUniqueName decides uniqueness against the names gathered so far.
        /// </summary>
        static internal List<string> ScanForDoctorNamesUsed(IEnumerable<DBData.XPatientContext> patientList)
        {
            List<string> doctorList = new List<string>();

            foreach (DBData.XPatientContext xPatientContext in patientList)
            {
                DBData.XPatientInformation xPatientInfo = xPatientContext.PatientInformation;
                if ((!string.IsNullOrEmpty(xPatientInfo.DoctorsName)) && DX.StringUtils.IsUniqueName(xPatientInfo.DoctorsName, doctorList))
                {
                    doctorList.Add(xPatientInfo.DoctorsName);
                }
            }

            return doctorList;
        }

        /// <summary>
        /// A missing context file is passed on as null, which yields the default target range
        /// instead of an exception.
        /// </summary>
        static internal DBData.GlucoseRange GetPatientTargetGlucoseRange(Guid patientId)
        {
            DBData.GlucoseRange gr = null;

            DBData.XPatientContext xPatientContext = null;
            if (Program.DoesPatientContextExist(patientId))
            {
                xPatientContext = LoadPatientContext(patientId);
            }

            gr = GetPatientTargetGlucoseRange(xPatientContext);

            return gr;
        }

        static internal XmlDocument GeneratePatientFile(Guid patientId)
        {
            return GeneratePatientFile(patientId, false);
        }

        static internal XmlDocument GeneratePatientFile(Guid patientId, bool isInternalSave)
        {
            // Loads the context from disk first, so it throws when the context file is missing.
            return GeneratePatientFile(LoadPatientContext(patientId), isInternalSave);
        }

        /// <summary>
        /// Builds an export document rooted at PatientFile that carries the patient, device, serial
        /// and privacy attributes, then nests the app data, the context and any receiver and
        /// download files as XFileInfo items with their contents attached.
        /// </summary>
        static internal XmlDocument GeneratePatientFile(DBData.XPatientContext xPatient, bool isInternalSave)
        {
            Guid patientId = xPatient.Id;
            string serialNumber = xPatient.LastSerialNumber;
            Guid deviceId = xPatient.LastDeviceId;
            bool keepPrivate = xPatient.KeepPrivate;

            XmlDocument xDoc = DBData.DataTools.CreateApplicationXmlDocument("PatientFile", false);
            DX.XObject xPatientFile = new DX.XObject(xDoc.DocumentElement);

            // Computer details are deidentified unless the Windows domain name equals the fixed
            // name compared here, ignoring case.
            if (string.Compare(Environment.UserDomainName, "PRIDANOR", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                DBData.DataTools.DeidentifyComputerInfo(xDoc.DocumentElement);
            }

            xPatientFile.SetAttribute("PatientId", patientId);
            xPatientFile.SetAttribute("DeviceId", deviceId);
            xPatientFile.SetAttribute("SerialNumber", serialNumber);
            xPatientFile.SetAttribute("KeepPrivate", keepPrivate);

            DX.XObject xPatientData = new DX.XObject("PatientAppData", xDoc);
            DX.XObject xPatientContext = new DX.XObject("PatientContext", xDoc);
            DX.XObject xDeviceData = new DX.XObject("DeviceData", xDoc);

            xPatientFile.AppendChild(xPatientData);
            xPatientFile.AppendChild(xPatientContext);
            xPatientFile.AppendChild(xDeviceData);

            DX.XObject xReceivers = new DX.XObject("ReceiverFiles", xDoc);
            DX.XObject xDownloads = new DX.XObject("DownloadFiles", xDoc);

            xDeviceData.AppendChild(xReceivers);
            xDeviceData.AppendChild(xDownloads);

            FileInfo fiAppData = new FileInfo(CalculatePatientAppDataFilePath(patientId));
            FileInfo fiContext = new FileInfo(CalculatePatientContextFilePath(patientId));

            // The app data always goes in as stored; only the context is subject to
            // deidentification.
            DBData.XFileInfo xAppData = DBData.DataTools.GetXFileInfo(fiAppData, xDoc);
            DBData.XFileInfo xContext = DBData.DataTools.GetXFileInfo(fiContext, xDoc);

            xPatientData.AppendChild(xAppData);
            xPatientContext.AppendChild(xContext);

            DBData.DataTools.AttachFileContents(xAppData, false);

            // The context is embedded as stored when the patient is not private, or when the file
            // is for internal use such as the archive DeletePatient writes. Otherwise a
            // deidentified copy is saved to a temporary file, read back as bytes and the temporary
            // file deleted.
            if (!keepPrivate || isInternalSave)
            {
                //  Dump patient context xml file data data into XFileInfo
                DBData.DataTools.AttachFileContents(xContext, false);
            }
            else
            {
                //  Deidentify the patient's data before creating patient archive file
                string tempPatientContextFile = Path.Combine(TemporaryFolderPath, DX.CommonTools.ConvertToString(Guid.NewGuid()));
                // The copy is reloaded from disk, so deidentifying it leaves the passed-in context
                // untouched.
                DBData.XPatientContext xDestinationPatient = LoadPatientContext(patientId);
                xDestinationPatient.PatientInformation.Deidentify();
                xDestinationPatient.Element.OwnerDocument.Save(tempPatientContextFile);

                //  Dump temporary deidentified patient context xml file data into XFileInfo
                byte[] bytes = File.ReadAllBytes(tempPatientContextFile);
                DBData.DataTools.AttachFileContents(xContext, bytes, false);
                File.Delete(tempPatientContextFile);
            }

            // Receiver and download files are optional. Without a receiver file for the last
            // serial number and device id, both DeviceData lists stay empty, and download files
            // missing on disk are skipped.
            string receiverfilePath = CalculateReceiverFilePath(serialNumber, deviceId);
            if (File.Exists(receiverfilePath))
            {
                FileInfo fiReceiver = new FileInfo(receiverfilePath);
                DBData.XFileInfo xReceiver = DBData.DataTools.GetXFileInfo(fiReceiver, xDoc);
                xReceiver.SetAttribute("SerialNumber", serialNumber);
                xReceiver.Id = deviceId;
                DBData.DataTools.AttachFileContents(xReceiver, false);

                xReceivers.AppendChild(xReceiver);

                //  Unfortunately this is the KEY provider of the device and downloads ids
                //  since they are not stored elsewhere as XPatientContext values.
                XmlDocument xRcvr = LoadReceiver(serialNumber, deviceId);
                List<System.Guid> downloadIds = GetDownloadHistoryIdList(xRcvr);

                foreach (Guid downloadId in downloadIds)
                {
                    string downloadFilePath = CalculateReceiverDownloadFilePath(downloadId);
                    if (File.Exists(downloadFilePath))
                    {
                        FileInfo fiDownload = new FileInfo(downloadFilePath);
                        DBData.XFileInfo xDownloadFileInfo = DBData.DataTools.GetXFileInfo(fiDownload, xDoc);
                        xDownloadFileInfo.Id = downloadId;
                        DBData.DataTools.AttachFileContents(xDownloadFileInfo, false);

                        xDownloads.AppendChild(xDownloadFileInfo);
                    }
                }
            }

            return xDoc;
        }

        /// <summary>
        /// Uses the patient's stored target range, renamed to the localized Target text, or the
        /// default target range when there is no context or no stored range.
        /// </summary>
        static internal DBData.GlucoseRange GetPatientTargetGlucoseRange(DBData.XPatientContext xPatientContext)
        {
            DBData.GlucoseRange gr = null;

            if ((xPatientContext != null) && xPatientContext.PatientSettings.TargetGlucoseRange.IsNotNull())
            {
                gr = new DBData.GlucoseRange(xPatientContext.PatientSettings.TargetGlucoseRange);
                gr.Name = ResourceLookup(ResourceKeyTypes.Common_Target);
            }
            else
            {
                gr = GenerateDefaultTargetGlucoseRange();
            }

            return gr;
        }

        static internal void SetPatientTargetGlucoseRange(Guid patientId, DBData.GlucoseRange glucoseRange)
        {
            DBData.XPatientContext xPatientContext = LoadPatientContext(patientId);
            SetPatientTargetGlucoseRange(xPatientContext, glucoseRange);
            // Loads, updates and saves in one step; the save also stamps a new CacheId.
            SavePatientContext(xPatientContext);
        }

        /// <summary>
        /// Writes the range into the context's own document and stamps both the settings and the
        /// context modification times; the caller must save, as the Guid overload does.
        /// </summary>
        static internal void SetPatientTargetGlucoseRange(DBData.XPatientContext x_patient_context, DBData.GlucoseRange glucoseRange)
        {
            DBData.XGlucoseRange xTargetGlucoseRange = new DBData.XGlucoseRange(glucoseRange.ToXml(x_patient_context.Element.OwnerDocument));
            x_patient_context.PatientSettings.TargetGlucoseRange = xTargetGlucoseRange;
            x_patient_context.PatientSettings.DateModified = DateTimeOffset.Now;
            x_patient_context.DateModified = DateTimeOffset.Now;
        }

        static internal DBData.GlucoseRange GenerateDefaultTargetGlucoseRange()
        {
            return GenerateDefaultTargetGlucoseRange(false);
        }

        /// <summary>
        /// Returns the saved default target unless internal defaults are requested. Otherwise, or
        /// when nothing is saved, it uses the DefaultTargetGlucoseMinValue and
        /// DefaultTargetGlucoseMaxValue keys, falling back to 80 to 130.
        /// </summary>
        static internal DBData.GlucoseRange GenerateDefaultTargetGlucoseRange(bool useInternalDefaults)
        {
            DBData.GlucoseRange gr = null;

            if (!useInternalDefaults)
            {
                //  attempt to get saved default target glucose range
                try
                {
                    // A stored range that fails to read is logged and ignored, so the config keys
                    // are used instead.
                    DBData.XGlucoseRange xGr = m_xApplicationSettings.DefaultTargetGlucoseRange;
                    if ((xGr != null) && xGr.IsNotNull())
                    {
                        gr = new DBData.GlucoseRange(xGr);
                        gr.Name = ResourceLookup(ResourceKeyTypes.Common_Target);
                    }
                }
                catch (Exception ex) //  ignore errors parsing default target glucose range from configuration values
                {
                    DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, ex.ToString()));
                }
            }

            if (gr == null)
            {
                double minValue = 80.0;
                double maxValue = 130.0;

                try
                {
                    string minSetting = ConfigurationManager.AppSettings.Get("DefaultTargetGlucoseMinValue");
                    string maxSetting = ConfigurationManager.AppSettings.Get("DefaultTargetGlucoseMaxValue");

                    //  Verify the config file values - use hard-coded defaults if test fails.
                    if (!string.IsNullOrEmpty(minSetting))
                    {
                        // Parsed with the invariant culture, so "85.5" works under any UI culture,
                        // while "85,5" reads as 855 and then fails the range check.
                        minValue = Convert.ToDouble(minSetting, CultureInfo.InvariantCulture.NumberFormat);
                    }
                    if (!string.IsNullOrEmpty(maxSetting))
                    {
                        maxValue = Convert.ToDouble(maxSetting, CultureInfo.InvariantCulture.NumberFormat);
                    }

                    // Each bound must lie in 39 to 401 and min must be below max; any violation or
                    // parse error resets both to 80 and 130. For example, min 140 with no max key
                    // fails because 140 is not below the default 130.
                    if ((minValue < 39.0) || (minValue > 401.0) || (maxValue < 39.0) || (maxValue > 401.0) || (minValue >= maxValue))
                    {
                        throw new DX.PridaNorException("Invalid values specified in application config file for DefaultTargetGlucoseMin/MaxValue");
                    }
                }
                catch
                {
                    minValue = 80.0; //  exception
                    maxValue = 130.0;   //  exception
                }

                // The result always uses exclusive bounds and the localized Target name.
                gr = new DBData.GlucoseRange(ResourceLookup(ResourceKeyTypes.Common_Target), DBData.MinRangeOperator.GreaterThan, minValue, DBData.MaxRangeOperator.LessThan, maxValue);
            }
            return gr;
        }

        /// <summary>
        /// Loads the patient's time-of-day ranges; if there are some but the default nighttime
        /// range is missing, that range is inserted. No context or no ranges gives the generated
        /// default list.
        /// </summary>
        static internal List<DBData.TimeOfDayRange> GetPatientTimesOfTheDay(Guid patientId)
        {
            List<DBData.TimeOfDayRange> list = new List<DBData.TimeOfDayRange>();

            DBData.XPatientContext xPatientContext = null;
            if (Program.DoesPatientContextExist(patientId))
            {
                xPatientContext = LoadPatientContext(patientId);
            }

            if ((xPatientContext != null) && xPatientContext.PatientSettings.TimeOfTheDayRanges.IsNotNull())
            {
                DBData.TimeOfDayRange modelTodRange;
                foreach (DBData.XTimeOfDayRange todRange in xPatientContext.PatientSettings.TimeOfTheDayRanges)
                {
                    modelTodRange = new DBData.TimeOfDayRange(todRange);
                    list.Add(modelTodRange);
                }

                //  If we have some ranges defined, handle default nighttime ranges.
                if (list.Count > 0)
                {
                    //  Verify the nighttime range is present
                    if (!list.Exists(range => (range.Id == DBData.TimeOfDayRange.DefaultNighttimeRangeId)))
                    {
                        // Index 0 puts the nighttime range ahead of the stored ranges.
                        list.Insert(0, DBData.TimeOfDayRange.GenerateDefaultNighttimeRange());
                    }
                }
            }

            if (list.Count == 0)
            {
                list = GenerateDefaultTimesOfDayList();
            }

            return list;
        }

        static internal void SetPatientTimesOfTheDay(Guid patientId, List<DBData.TimeOfDayRange> timesOfTheDay)
        {
            DBData.XPatientContext xPatientContext = LoadPatientContext(patientId);
            SetPatientTimesOfTheDay(xPatientContext, timesOfTheDay);
            SavePatientContext(xPatientContext);
        }

        static internal void SetPatientTimesOfTheDay(DBData.XPatientContext xPatientContext, List<DBData.TimeOfDayRange> timesOfTheDay)
        {
            // The stored ranges are cleared before the new ones are added, so the given list fully
            // replaces them in its own order.
            xPatientContext.PatientSettings.TimeOfTheDayRanges.Element.RemoveAll();

            DBData.XTimeOfDayRange xTodRange;
            foreach (DBData.TimeOfDayRange dataRange in timesOfTheDay)
            {
                xTodRange = new DBData.XTimeOfDayRange(dataRange.ToXml(xPatientContext.Element.OwnerDocument));
                xPatientContext.PatientSettings.TimeOfTheDayRanges.Add(xTodRange);
            }

            xPatientContext.PatientSettings.DateModified = DateTimeOffset.Now;
            xPatientContext.DateModified = DateTimeOffset.Now;
        }

        #region ClinicalActivationCode methods
        /// <summary>
        /// An empty code is rejected without asking the activation provider.
        /// </summary>
        static internal bool IsClinicalActivationCodeValid(string activationCode)
        {
            bool isValidCode = false;

            DX.IActivationServiceProvider activationProvider = new DX.ActivationCodeGenerator();

            if (!string.IsNullOrEmpty(activationCode))
            {
                isValidCode = activationProvider.IsValidActivationCode(activationCode);
            }

            return isValidCode;
        }

        static internal string GetClinicalActivationRequestKey()
        {
            DX.IActivationServiceProvider activationProvider = new DX.ActivationCodeGenerator();

            string activationRequestKey = activationProvider.GetRequestKey();

            return activationRequestKey;
        }
        #endregion //---------- ClinicalActivationCode methods

        static internal string CalculatePatientSystemDisplayName(Guid patientId)
        {
            DBData.XPatientContext xPatientContext = LoadPatientContext(patientId);
            DBData.XPatientInformation xPatient = xPatientContext.PatientInformation;

            string ret = CalculatePatientSystemDisplayName(xPatient);
            return ret;
        }

        /// <summary>
        /// Joins up to five configured fields with the four separators in slot order: field1,
        /// separator1, field2 and so on to field5. A separator is added even when the field beside
        /// it is unset. Without a first field, the name is Initials-PatientNumber, e.g. AB-12.
        /// </summary>
        static internal string CalculatePatientSystemDisplayName(DBData.XPatientInformation xPatient)
        {
            if ((PatientFieldInfoList == null) || (PatientFieldInfoList.Count == 0) || (PatientFieldInfoList[0] == null))
            {
                return xPatient.Initials + "-" + xPatient.PatientNumber.ToString();
            }
            else
            {
                string computedFileName = string.Empty;
                try
                {
                    DX.ColumnInfoAttribute fieldInfo1 = (PatientFieldInfoList.Count >= 1) ? PatientFieldInfoList[0] : null;
                    DX.ColumnInfoAttribute fieldInfo2 = (PatientFieldInfoList.Count >= 2) ? PatientFieldInfoList[1] : null;
                    DX.ColumnInfoAttribute fieldInfo3 = (PatientFieldInfoList.Count >= 3) ? PatientFieldInfoList[2] : null;
                    DX.ColumnInfoAttribute fieldInfo4 = (PatientFieldInfoList.Count >= 4) ? PatientFieldInfoList[3] : null;
                    DX.ColumnInfoAttribute fieldInfo5 = (PatientFieldInfoList.Count >= 5) ? PatientFieldInfoList[4] : null;

                    string separator1 = (PatientFieldSeparatorList.Count >= 1) ? PatientFieldSeparatorList[0] : null;
                    string separator2 = (PatientFieldSeparatorList.Count >= 2) ? PatientFieldSeparatorList[1] : null;
                    string separator3 = (PatientFieldSeparatorList.Count >= 3) ? PatientFieldSeparatorList[2] : null;
                    string separator4 = (PatientFieldSeparatorList.Count >= 4) ? PatientFieldSeparatorList[3] : null;

                    string computedDisplayName = string.Empty;

                    if (fieldInfo1 != null)
                    {
                        // GetValue reads the named property from the patient. A null value makes
                        // ToString throw and sends the method to the Initials-PatientNumber
                        // fallback.
                        computedDisplayName += fieldInfo1.PropertyDescriptor.GetValue(xPatient).ToString();
                    }
                    if (separator1 != null)
                    {
                        computedDisplayName += separator1;
                    }

                    if (fieldInfo2 != null)
                    {
                        computedDisplayName += fieldInfo2.PropertyDescriptor.GetValue(xPatient).ToString();
                    }
                    if (separator2 != null)
                    {
                        computedDisplayName += separator2;
                    }

                    if (fieldInfo3 != null)
                    {
                        computedDisplayName += fieldInfo3.PropertyDescriptor.GetValue(xPatient).ToString();
                    }
                    if (separator3 != null)
                    {
                        computedDisplayName += separator3;
                    }

                    if (fieldInfo4 != null)
                    {
                        computedDisplayName += fieldInfo4.PropertyDescriptor.GetValue(xPatient).ToString();
                    }
                    if (separator4 != null)
                    {
                        computedDisplayName += separator4;
                    }

                    if (fieldInfo5 != null)
                    {
                        computedDisplayName += fieldInfo5.PropertyDescriptor.GetValue(xPatient).ToString();
                    }

                    computedFileName = computedDisplayName;
                }
                catch
                {
                    computedFileName = xPatient.Initials + "-" + xPatient.PatientNumber.ToString();
                }

                return computedFileName;
            }
        }

        #region File naming

        /// <summary>
        /// Archive files live in the Archived folder under the patient's display-based file name
        /// with the .Patient suffix.
        /// </summary>
        static internal string CalculatePatientArchiveFilePath(Guid patientId)
        {
            // CalculatePatientFileName loads the context, so an archive path can be built only
            // while the context file exists.
            string filename = CalculatePatientFileName(patientId);

            string foldername = PatientArchiveFolderPath;
            string outPath = Path.Combine(foldername, filename);

            return outPath;
        }

        /// <summary>
        /// Calculates the name of the patient file.
        /// </summary>
        /// <param name="patientId">The patient id.</param>
        /// <returns>The full patient file name with extensions (no file path).</returns>
        static internal string CalculatePatientFileName(Guid patientId)
        {
            string filenameBase = CalculatePatientFileNameNoExtension(patientId);
            // Appends the suffix, so "AB-12 {SN1-1A2B3C4D}" becomes "AB-12
            // {SN1-1A2B3C4D}.Patient".
            string filename = string.Format("{0}.Patient", filenameBase);

            return filename;
        }

        static internal string CalculatePatientFileName(DBData.XPatientInformation xPatient)
        {
            string filenameBase = CalculatePatientFileNameNoExtension(xPatient);
            string filename = string.Format("{0}.Patient", filenameBase);

            return filename;
        }

        /// <summary>
        /// Builds the unique receiver identifier, then ".Support-", then the last eight hex digits
        /// of a new random Guid, so two calls for the same patient give different names.
        /// </summary>
        static internal string CalculatePatientSupportFileName(DBData.XPatientContext xPatientContext)
        {
            string serialNumber = Pridanor.ReceiverApi.DownloadReceiverHelper.MakeUniqueReceiverIdentifier(xPatientContext.LastSerialNumber, xPatientContext.LastDeviceId);
            string guid12 = Guid.NewGuid().ToString("N").Substring(24).ToUpper();

            string filename = string.Format("{0}.Support-{1}.Patient", serialNumber, guid12);
            return filename;
        }

        /// <summary>
        /// Calculates the name of the patient file.
        /// </summary>
        /// <param name="patientId">The patient id.</param>
        /// <returns>The file patient filename without extension and no file path.</returns>
        static internal string CalculatePatientFileNameNoExtension(Guid patientId)
        {
            DBData.XPatientContext xPatientContext = LoadPatientContext(patientId);
            DBData.XPatientInformation xPatient = xPatientContext.PatientInformation;
            return CalculatePatientFileNameNoExtension(xPatient);
        }

        static internal string CalculatePatientFileNameNoExtension(DBData.XPatientInformation xPatient)
        {
            // The "N" format gives 32 hex digits, so Substring(24) keeps the last eight,
            // upper-cased.
            string shortId = xPatient.Id.ToString("N").Substring(24).ToUpper();
            string systemDisplayName = Program.CalculatePatientSystemDisplayName(xPatient);

            string temp = string.Empty;
            // When SerialNumber is already a display field it is not repeated. Otherwise serial
            // and short id are joined, so display AB-12, serial SN1 and short id 1A2B3C4D give
            // "AB-12 {SN1-1A2B3C4D}"; the tripled braces in the format emit literal braces.
            bool hasSerialNumberDefinition = PatientFieldInfoList.Exists(item => ((item != null) && (item.PropertyDescriptor.Name == "SerialNumber")));
            if (!hasSerialNumberDefinition)
            {
                temp = string.Format("{0}-{1}", xPatient.SerialNumber, shortId);
            }
            else
            {
                temp = shortId;
            }

            string filename = string.Format("{0} {{{1}}}", systemDisplayName, temp);
            // EnsureValidFileName runs on the combined name, since display fields and separators
            // may hold characters that file names cannot contain.
            filename = DX.StringUtils.EnsureValidFileName(filename);

            return filename;
        }

        /// <summary>
        /// Context and app data files sit side by side in PatientDataFolderPath, named by the
        /// converted id plus .Patient.Context.xml or .Patient.AppData.xml.
        /// </summary>
        static internal string CalculatePatientContextFilePath(Guid patientId)
        {
            string filename = string.Format("{0}.Patient.Context.xml", DX.CommonTools.ConvertToString(patientId));
            string filePath = Path.Combine(PatientDataFolderPath, filename);

            return filePath;
        }

        static internal string CalculatePatientAppDataFilePath(Guid patientId)
        {
            string filename = string.Format("{0}.Patient.AppData.xml", DX.CommonTools.ConvertToString(patientId));
            string filePath = Path.Combine(PatientDataFolderPath, filename);

            return filePath;
        }

        static internal string CalculateReceiverDownloadFilePath(Guid downloadId)
        {
            // Download files sit in DeviceDataFolderPath, named by the converted id plus
            // .ReceiverDownload.
            string filename = string.Format("{0}.ReceiverDownload", DX.CommonTools.ConvertToString(downloadId));
            string filePath = Path.Combine(DeviceDataFolderPath, filename);

            return filePath;
        }

        /// <summary>
        /// Returns an empty string, not an exception, when the patient has no context file; callers
        /// such as DeletePatient test for that.
        /// </summary>
        static internal string CalculateReceiverFilePath(Guid patientId)
        {
            string filePath = string.Empty;

            if (Program.DoesPatientContextExist(patientId))
            {
                DBData.XPatientContext xPatientContext = LoadPatientContext(patientId);
                filePath = CalculateReceiverFilePath(xPatientContext);
            }

            return filePath;
        }

        static internal string CalculateReceiverFileName(string serialNumber, Guid receiverId)
        {
            //  This is a compound filename of serialNumber and guid.
            //  Concatenate the leading zeros on the serial number with the Guid.
            //  And gives us a safe file name with no special characters.

            string filename = string.Format("{0}.Receiver", RcvrAPI.DownloadReceiverHelper.MakeUniqueReceiverIdentifier(serialNumber, receiverId));

            // The combined name is checked, and a name with characters not valid in file names
            // throws with that name in the message.
            if (!DX.StringUtils.IsNameValidFileName(filename))
            {
                throw new DX.PridaNorException(ResourceLookup(ResourceKeyTypes.Exception_ReceiverFileIllegalCharsFormatString1, filename));
            }

            return filename;
        }

        static internal string CalculateReceiverFilePath(string serialNumber, Guid receiverId)
        {
            string filename = CalculateReceiverFileName(serialNumber, receiverId);
            // Receiver files share the device data folder with the download files.
            string filePath = Path.Combine(DeviceDataFolderPath, filename);

            return filePath;
        }

        static internal string CalculateReceiverFilePath(DBData.XPatientContext xPatientContext)
        {
            // The receiver is the last one recorded on the context, identified by serial number
            // and device id.
            string serialNumber = xPatientContext.LastSerialNumber;
            Guid receiverId = xPatientContext.LastDeviceId;
            return CalculateReceiverFilePath(serialNumber, receiverId);
        }

        static internal bool DoesPatientContextExist(Guid patientId)
        {
            return File.Exists(CalculatePatientContextFilePath(patientId));
        }

        static internal bool DoesPatientAppDataExist(Guid patientId)
        {
            return File.Exists(CalculatePatientAppDataFilePath(patientId));
        }
        #endregion

        /// <summary>
        /// ReceiverDownload roots are told apart by attributes, checked in this order: DownloadType
        /// "Merged" means Receiver and any other DownloadType means ReceiverDownload; then
        /// IsMergedReceiver means R2Receiver; then a firmware revision under ReceiverData means
        /// R2Download; otherwise Unknown. A PatientFile root is Patient, and a null document or any
        /// other root is Unknown.
        /// </summary>
        static internal ReceiverFileType GetReceiverFileType(XmlDocument xDocument)
        {
            ReceiverFileType rcvType = ReceiverFileType.Unknown;

            if (xDocument != null)
            {
                DX.XObject xObject = new DX.XObject(xDocument.DocumentElement);

                if (xObject.IsNotNull())
                {
                    string elementName = xObject.Element.Name;

                    if (elementName == "ReceiverDownload")
                    {
                        if (xObject.HasAttribute("DownloadType"))
                        {
                            string downloadType = RcvrAPI.DownloadReceiverHelper.GetDownloadType(xDocument);
                            if (downloadType == "Merged")
                            {
                                rcvType = ReceiverFileType.Receiver;
                            }
                            else
                            {
                                rcvType = ReceiverFileType.ReceiverDownload;
                            }
                        }
                        else if (xObject.HasAttribute("IsMergedReceiver"))
                        {
                            rcvType = ReceiverFileType.R2Receiver;
                        }
                        else if (xObject.HasXPathAttribute("ReceiverData/FirmwareHeader/@Revision"))
                        {
                            rcvType = ReceiverFileType.R2Download;
                        }
                    }
                    else if (elementName == "PatientFile")
                    {
                        rcvType = ReceiverFileType.Patient;
                    }
                    else
                    {
                        rcvType = ReceiverFileType.Unknown;
                    }
                }
            }

            return rcvType;
        }

        /// <summary>
        /// Only Receiver and R2Receiver documents have a download history; every other type returns
        /// null, not an empty list.
        /// </summary>
        public static List<Guid> GetDownloadHistoryIdList(XmlDocument xReceiver)
        {
            List<Guid> ids = null;

            ReceiverFileType type = GetReceiverFileType(xReceiver);
            if (type == ReceiverFileType.Receiver)
            {
                ids = RcvrAPI.DownloadReceiverHelper.GetDownloadHistoryIdList(xReceiver);
            }
            else if (type == ReceiverFileType.R2Receiver)
            {
                ids = R2RAPI.R2ReceiverTools.GetDownloadHistoryIdList(xReceiver);
            }

            return ids;
        }

        /// <summary>
        /// Same dispatch as GetDownloadHistoryIdList, but returns the history entries themselves;
        /// null for other types.
        /// </summary>
        public static List<DX.XObject> GetDownloadHistoryList(XmlDocument xReceiver)
        {
            List<DX.XObject> ids = null;

            ReceiverFileType type = GetReceiverFileType(xReceiver);
            if (type == ReceiverFileType.Receiver)
            {
                ids = RcvrAPI.DownloadReceiverHelper.GetDownloadHistoryList(xReceiver);
            }
            else if (type == ReceiverFileType.R2Receiver)
            {
                ids = R2RAPI.R2ReceiverTools.GetDownloadHistoryList(xReceiver);
            }

            return ids;
        }

        #region DateTime Helpers
        /// <summary>
        /// Truncates a DateTime value to minutes.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        static internal DateTime TruncateDateTimeToMinutes(DateTime dt)
        {
            // Drops seconds and smaller parts, so 10:42:37.5 becomes 10:42:00. The new value's
            // Kind is Unspecified whatever the Kind of the input.
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
        }
        #endregion

        #region GenerateDefaults
        static internal List<DBData.TimeOfDayRange> GenerateDefaultTimesOfDayList()
        {
            return DBData.TimeOfDayRange.GenerateDefaultTimesOfDayList();
        }

        static internal DBData.TimeOfDayRange GenerateDefaultNighttimeRange()
        {
            return DBData.TimeOfDayRange.GenerateDefaultNighttimeRange();
        }

        static internal List<DBData.GlucoseRange> GenerateDefaultGlucoseRangeList()
        {
            return DBData.GlucoseRange.GenerateDefaultGlucoseRangeList();
        }

        static internal List<DBData.GlucoseRange> GeneratePredefinedTargetGlucoseRangeList()
        {
            // The Default entry copies the default target range's operators and bounds, so it
            // follows the saved default or the config keys. The other three use fixed bounds:
            // Fasting 80 to 100, PreMeal 70 to 130, PostMeal 131 to 200.
            DBData.GlucoseRange defaultTargetRange = Program.GenerateDefaultTargetGlucoseRange();
            DBData.GlucoseRange grDefault = new DBData.GlucoseRange(ResourceLookup(ResourceKeyTypes.Common_Default), defaultTargetRange.MinOperator, defaultTargetRange.MinValue, defaultTargetRange.MaxOperator, defaultTargetRange.MaxValue);
            // Each predefined range gets a fixed Id, the same every time the list is generated.
            grDefault.Id = new Guid("{00000011-0000-0000-0000-000000000000}");

            DBData.GlucoseRange grFasting = new DBData.GlucoseRange(ResourceLookup(ResourceKeyTypes.Common_Fasting), DBData.MinRangeOperator.GreaterThan, 80.0, DBData.MaxRangeOperator.LessThan, 100.0);
            grFasting.Id = new Guid("{00000012-0000-0000-0000-000000000000}");

            DBData.GlucoseRange grPreMeal = new DBData.GlucoseRange(ResourceLookup(ResourceKeyTypes.Common_PreMeal), DBData.MinRangeOperator.GreaterThan, 70.0, DBData.MaxRangeOperator.LessThan, 130.0);
            grPreMeal.Id = new Guid("{00000013-0000-0000-0000-000000000000}");

            DBData.GlucoseRange grPostMeal = new DBData.GlucoseRange(ResourceLookup(ResourceKeyTypes.Common_PostMeal), DBData.MinRangeOperator.GreaterThan, 131.0, DBData.MaxRangeOperator.LessThan, 200.0);
            grPostMeal.Id = new Guid("{00000014-0000-0000-0000-000000000000}");

            List<DBData.GlucoseRange> list = new List<DBData.GlucoseRange>();
            list.Add(grDefault);
            list.Add(grFasting);
            list.Add(grPreMeal);
            list.Add(grPostMeal);

            return list;
        }

        static internal List<DBData.GlucoseRange> GenerateGlucoseTargetLowHighListFromTarget(double lowValue, double highValue)
        {
            return DBData.GlucoseRange.GenerateGlucoseTargetLowHighListFromTarget(lowValue, highValue);
        }

        static internal List<DBData.GlucoseRange> GenerateGlucoseTargetLowHighListFromTarget(DBData.GlucoseRange target)
        {
            return DBData.GlucoseRange.GenerateGlucoseTargetLowHighListFromTarget(target);
        }
        #endregion //---------- GenerateDefaults

        #region IsPatientContextCurrentlyBlinded

        /// <summary>
        /// Determines whether a given patient's EGV records are blinded into HighestReading records and displayed as such.
        /// </summary>
        /// <param name="patientContext">Patient Context</param>
        /// <returns>
        /// Returns TRUE is patient's GlucoseGraph records are blinded.
        /// Returns FALSE is clinical features are activated and we have chosen to override the patient's record blinding.
        /// </returns>
        static internal bool IsPatientContextCurrentlyBlinded(PatientContext patientContext)
        {
            // Reads IsBlinded from the context and applies the override rule of the overload
            // below.
            return Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded);
        }

        /// <summary>
        /// Data stays blinded unless all three hold: it is blinded, clinical features are activated
        /// and forced display of blinded data is on.
        /// </summary>
        static internal bool IsPatientContextCurrentlyBlinded(bool isDataBlinded)
        {
            bool isBlinded = isDataBlinded;
            if (isBlinded && AreClinicalFeaturesActivated && Program.IsForceDisplayOfBlindedData)
            {
                isBlinded = false;
            }

            return isBlinded;
        }
        #endregion

        #region  GenerateDefaultQuickPrintConfigurationList

        /// <summary>
        /// Builds the three default quick print configurations, numbers 1 to 3, inside the settings
        /// document so they can later be stored there.
        /// </summary>
        static internal DX.XCollection<DBData.XQuickPrintConfiguration> GenerateDefaultQuickPrintConfigurationList()
        {
            DX.XCollection<DBData.XQuickPrintConfiguration> xConfigurations = new DX.XCollection<DBData.XQuickPrintConfiguration>("QuickPrintConfigurations", m_xApplicationSettings.Element.OwnerDocument);

            xConfigurations.Add(GenerateDefaultQuickPrintConfiguration(1, xConfigurations.Element.OwnerDocument));
            xConfigurations.Add(GenerateDefaultQuickPrintConfiguration(2, xConfigurations.Element.OwnerDocument));
            xConfigurations.Add(GenerateDefaultQuickPrintConfiguration(3, xConfigurations.Element.OwnerDocument));

            return xConfigurations;
        }

        static internal DBData.XQuickPrintConfiguration GenerateDefaultQuickPrintConfiguration(int configurationNumber, XmlDocument ownerDocument)
        {
            DBData.XQuickPrintConfiguration xConfiguration = new DBData.XQuickPrintConfiguration(ownerDocument);

            // Each number fixes the Id, name, description, report sections (all on), view sizes
            // and success period: 1 uses 7 days and Weekly, 2 uses 30 and Monthly, 3 uses 90 and
            // Quarterly.
            switch (configurationNumber)
            {
                case 1:
                    {
                        xConfiguration.Id = new Guid("{00000001-0000-0000-0000-000000000000}");
                        xConfiguration.ConfigurationNumber = configurationNumber;

                        xConfiguration.Name = ResourceLookup(ResourceKeyTypes.Common_LastWeek);
                        xConfiguration.Description = ResourceLookup(ResourceKeyTypes.QuickPrintLaunchWindow_LastWeekDesc);

                        xConfiguration.IsIncludePatternReport = true;
                        xConfiguration.IsIncludeGlucoseTrend = true;
                        xConfiguration.IsIncludeHourlyStats = true;
                        xConfiguration.IsIncludeHourlyTrend = true;
                        xConfiguration.IsIncludeDistribution = true;
                        xConfiguration.IsIncludeDailyStats = true;
                        xConfiguration.IsIncludeSuccessReport = true;
                        xConfiguration.IsIncludeGlucoseTrendStrip = true;

                        xConfiguration.PatternReportViewSize = 7;
                        xConfiguration.GlucoseTrendViewSize = 7;
                        xConfiguration.GlucoseTrendStripViewSize = 7;
                        xConfiguration.HourlyStatsViewSize = 7;
                        xConfiguration.HourlyTrendViewSize = 7;
                        xConfiguration.DistributionViewSize = 7;
                        xConfiguration.DailyStatsViewSize = 7;

                        xConfiguration.SuccessChartPeriodOption = Program.SuccessChartPeriodOptions.Weekly;

                        break;
                    }
                case 2:
                    {
                        xConfiguration.Id = new Guid("{00000002-0000-0000-0000-000000000000}");
                        xConfiguration.ConfigurationNumber = configurationNumber;

                        xConfiguration.Name = ResourceLookup(ResourceKeyTypes.Common_LastMonth);
                        xConfiguration.Description = ResourceLookup(ResourceKeyTypes.QuickPrintLaunchWindow_LastMonthDesc);

                        xConfiguration.IsIncludePatternReport = true;
                        xConfiguration.IsIncludeGlucoseTrend = true;
                        xConfiguration.IsIncludeHourlyStats = true;
                        xConfiguration.IsIncludeHourlyTrend = true;
                        xConfiguration.IsIncludeDistribution = true;
                        xConfiguration.IsIncludeDailyStats = true;
                        xConfiguration.IsIncludeSuccessReport = true;
                        xConfiguration.IsIncludeGlucoseTrendStrip = true;

                        xConfiguration.PatternReportViewSize = 30;
                        xConfiguration.GlucoseTrendViewSize = 30;
                        xConfiguration.GlucoseTrendStripViewSize = 30;
                        xConfiguration.HourlyStatsViewSize = 30;
                        xConfiguration.HourlyTrendViewSize = 30;
                        xConfiguration.DistributionViewSize = 30;
                        xConfiguration.DailyStatsViewSize = 30;

                        xConfiguration.SuccessChartPeriodOption = Program.SuccessChartPeriodOptions.Monthly;

                        break;
                    }
                case 3:
                    {
                        xConfiguration.Id = new Guid("{00000003-0000-0000-0000-000000000000}");
                        xConfiguration.ConfigurationNumber = configurationNumber;

                        xConfiguration.Name = ResourceLookup(ResourceKeyTypes.Common_LastQuarter);
                        xConfiguration.Description = ResourceLookup(ResourceKeyTypes.QuickPrintLaunchWindow_LastQuarterDesc);

                        xConfiguration.IsIncludePatternReport = true;
                        xConfiguration.IsIncludeGlucoseTrend = true;
                        xConfiguration.IsIncludeHourlyStats = true;
                        xConfiguration.IsIncludeHourlyTrend = true;
                        xConfiguration.IsIncludeDistribution = true;
                        xConfiguration.IsIncludeDailyStats = true;
                        xConfiguration.IsIncludeSuccessReport = true;
                        xConfiguration.IsIncludeGlucoseTrendStrip = true;

                        xConfiguration.PatternReportViewSize = 90;
                        // Both glucose trend views stay at 30, the largest size
                        // GlucoseTrendViewSizeCollection offers.
                        xConfiguration.GlucoseTrendViewSize = 30;
                        xConfiguration.GlucoseTrendStripViewSize = 30;
                        xConfiguration.HourlyStatsViewSize = 90;
                        xConfiguration.HourlyTrendViewSize = 90;
                        xConfiguration.DistributionViewSize = 90;
                        xConfiguration.DailyStatsViewSize = 90;

                        xConfiguration.SuccessChartPeriodOption = Program.SuccessChartPeriodOptions.Quarterly;

                        break;
                    }
            }

            return xConfiguration;
        }

        #endregion //---------- GenerateDefaultQuickPrintConfigurationList

        /// <summary>
        ///   Counts the days with glucose.
        /// </summary>
        /// <param name="readingsPerDay">The readings per day.</param>
        /// <param name="dateTimeStartCriteria">The date time start criteria.</param>
        /// <param name="dateTimeEndCriteria">The date time end criteria.</param>
        /// <returns></returns>
        internal static int CountDaysWithGlucose(Dictionary<DateTime, int> readingsPerDay, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            // Counts calendar days, start to end inclusive, that have a non-zero reading count;
            // dictionary keys must be midnight dates to match. Starting at 14:00 on day D and
            // ending at 09:00 on day D+2 checks D, D+1 and D+2.
            DateTime startDate = dateTimeStartCriteria.Date;
            TimeSpan difference = dateTimeEndCriteria.Date - startDate;

            int daysWithGlucose = 0;
            // When the end date is before the start date, Days is negative, the loop does not run
            // and the count is 0.
            for (int day = 0; day < difference.Days + 1; day++)
            {
                DateTime checkedDate = startDate.AddDays(day);
                int readingsValue = 0;
                if (readingsPerDay.TryGetValue(checkedDate, out readingsValue) && (readingsValue != 0))
                {
                    daysWithGlucose++;
                }
            }

            return daysWithGlucose;
        }

        /// <summary>
        ///   Gets the r2 receiver information.
        /// </summary>
        /// <param name="owner">The owner window for error messages.</param>
        /// <param name="virtualR2Port">The virtual R2 port.</param>
        /// <returns></returns>
        internal static DX.XObject GetQuickR2ReceiverInfo(Window owner, R2RAPI.UsbComPort virtualR2Port)
        {
            // Opens the R2 receiver on the given port, reads the BIOS and firmware headers,
            // hardware configuration, database revision and settings, and returns them as
            // attributes of an R2ReceiverInfo object. It returns null quietly when the firmware
            // connection is refused.
            DX.XObject xResult = null;
            Guid receiverInstanceId = Guid.Empty;

            try
            {
                // The using block disposes the API on every path, including exceptions.
                using (R2RAPI.API api = new R2RAPI.API(virtualR2Port))
                {
                    if (api.ConnectToFirmware(true))
                    {
                        uint biosHeader = api.ReadBiosHeader();

                        R2RAPI.R2FWHeader fwHeader = api.ReadFirmwareHeader();

                        // Hardware Configuration
                        R2RAPI.HardwareConfiguration hardwareConfiguration = api.ReadHardwareConfiguration();
                        uint receiverId = hardwareConfiguration.ReceiverId;
                        receiverInstanceId = hardwareConfiguration.ReceiverInstanceId;
                        uint firmwareRevision = fwHeader.m_revision;

                        // Database and Settings Records
                        uint revision = api.ReadDatabaseRevision();
                        R2RAPI.SettingsRecord settingsRecord = api.ReadSettings();

                        xResult = new DX.XObject("R2ReceiverInfo");
                        xResult.SetAttribute("BiosHeader", biosHeader);
                        xResult.SetAttribute("ReceiverId", receiverId);
                        // The serial number string is derived from the hardware receiver id by the
                        // same conversion SaveReceiver uses.
                        xResult.SetAttribute("SerialNumber", R2RAPI.R2ReceiverTools.ConvertReceiverNumberToSerialNumberString(receiverId));
                        xResult.SetAttribute("ReceiverInstanceId", receiverInstanceId);
                        xResult.SetAttribute("FirmwareRevision", firmwareRevision);

                        xResult.SetAttribute("DatabaseRevision", revision);
                        xResult.SetAttribute("PortNumber", virtualR2Port.PortNumber);
                        xResult.SetAttribute("DisplayMode", settingsRecord.DisplayMode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read failure returns null after showing the error in the owner window and
                // writing the full exception to the session log.
                xResult = null;

                MessageWindow.Show(owner, ResourceLookup(ResourceKeyTypes.CommonMessage_CouldNotReadR2ReceiverExceptionPrefix) + ex.Message);

                DX.ProgramContext.Current.AddSessionLogEntrySync(new DX.LogEntry(DX.LogEntryCategory.Error, ex.ToString()));
            }

            return xResult;
        }
    }
}
