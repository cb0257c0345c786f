namespace Pridanor.Common {
    using System;

    /// <summary>
    /// This class holds values and constants that are commonly used throughout G5 systems.  This class was original designed
    /// to hold values that are common across various clients and systems.  In order to not break clients, some values defined here
    /// will continue to show up in the expert settings UI.  New values should NOT be added to this class without consensus that this
    /// set of values is common across most of the system.
    /// </summary>
    public abstract class CommonValues
    {
        #region Guids

        /// <summary>
        /// Represents that no account (privacy, guid, etc...) has been configured.
        /// </summary>
        public static readonly Guid NoneId = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Represents that all accounts (privacy, guid, etc...) have been configured.
        /// </summary>
        public static readonly Guid AllId = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Represents any account (privacy, guid, etc...)
        /// </summary>
        public static readonly Guid AnyId = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Represents the id of the Administrator group
        /// </summary>
        public static readonly Guid AdministratorsId = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// ID that is empty.  This assists with a lot of issues that we are currently having to support
        /// </summary>
        public static readonly Guid R2EmptyId = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Empty date time.
        /// </summary>
        public static DateTime EmptyDateTime = new DateTime(599264352000000000);
        /// <summary>
        /// Empty date time offset.
        /// </summary>
        public static DateTimeOffset EmptyDateTimeOffset = new DateTimeOffset(EmptyDateTime, TimeSpan.Zero);
        /// <summary>
        /// Empty time span.
        /// </summary>
        public static TimeSpan EmptyTimeSpan = new TimeSpan(0, 0, 0);

        /// <summary>
        /// To convert mg/dL to mmol/L, divide the glucose concentration in mg/dL by the conversion factor 18.02.
        /// </summary>
        public const double MmolConversionFactor = 18.02;

        /// <summary>
        /// The unique My Pridanor system id.
        /// </summary>
        public static readonly Guid SystemIdForMyPridanor = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for global.  This is being used by SWSS as the system for tokens created by new apps.  This 
        /// token has no data besides the identity.
        /// </summary>
        public static readonly Guid SystemIdForGlobal = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for share.  Share is the new Fusion/Next-Gen backend source of patient data.
        /// </summary>
        public static readonly Guid SystemIdForShare = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for the Pridanor Data Post App Compat.
        /// </summary>
        public static readonly Guid SystemIdForApplicationCompatibility = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for the Pridanor Data Post AIS.
        /// </summary>
        public static readonly Guid SystemIdForShareDataSync = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for the Pridanor Data Post AIS.
        /// </summary>
        public static readonly Guid SystemIdForDataPostExtractor = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for the Pridanor Data Post Event Proxy.
        /// </summary>
        public static readonly Guid SystemIdForDeviceEventProxy = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for legal side tool.
        /// </summary>
        public static readonly Guid SystemIdForLegal = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for DUAM Services.
        /// </summary>
        public static readonly Guid SystemIdForUserAccountManagement = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// System id for Data Post Query.
        /// </summary>
        public static readonly Guid SystemIdForDataPostQuery = new Guid("E10920D0-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Share Consumer
        /// </summary>
        public static readonly Guid AccountIdForPridanorSharePublisherApp_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Share Consumer
        /// </summary>
        public static readonly Guid AccountIdForPridanorSharePublisherApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileApp_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile App.  This is the publisher for the G6.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileG6App_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile App.  This is the publisher for the G6.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileG6App_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile App.  This is the publisher for the G5 10k.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobile10KApp_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor CGM Mobile App.  This is the publisher for the G5 10k.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobile10KApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile App OUS.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileApp_OUS_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile App OUS.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileApp_OUS_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Share Subscriber App.  This is the subscriber.
        /// </summary>
        public static readonly Guid AccountIdForPridanorShareSubscriberApp_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Share Subscriber App.  This is the subscriber.
        /// </summary>
        public static readonly Guid AccountIdForPridanorShareSubscriberApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Share Subscriber Outside the US App.  This is the subscriber.
        /// </summary>
        public static readonly Guid AccountIdForPridanorShareSubscriberApp_OUS_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor Share Subscriber Outside the US App.  This is the subscriber.
        /// </summary>
        public static readonly Guid AccountIdForPridanorShareSubscriberApp_OUS_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Fusion App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorFusionApp_US_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Fusion App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorFusionApp_US_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor, New Orion iOS US App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorNewOrionApp_US_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor, New Orion iOS US App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorNewOrionApp_US_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor, New Orion iOS OUS App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorNewOrionApp_OUS_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor, New Orion iOS OUS App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorNewOrionApp_OUS_TEST = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor CGM Mobile G7 OUS App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileG7_OUS_App_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile G7 OUS App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileG7_OUS_App_TEST = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor CGM Mobile G7 US App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileG7_US_App_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile G7 US App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorCgmMobileG7_US_App_TEST = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor CGM Mobile Simplicity US App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorSimplicityMobile_US_App_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor CGM Mobile Simplicity US App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorSimplicityMobile_US_App_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Apple Watch follow app.
        /// </summary>
        public static readonly Guid AccountIdForPridanorAppleWatchFollow_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Apple Watch follow app.
        /// </summary>
        public static readonly Guid AccountIdForPridanorAppleWatchFollow_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Apple Watch follow app that connects to OUS patient accounts.
        /// </summary>
        public static readonly Guid AccountIdForPridanorAppleWatchFollow_OUS_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Apple Watch follow app that connects to OUS patient accounts.
        /// </summary>
        public static readonly Guid AccountIdForPridanorAppleWatchFollow_OUS_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for the 'firmware update tool'. This is owned by the Firmware Update Team.
        /// </summary>
        public static readonly Guid AccountIdForFirmwareUpdateTool = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor App Compatibility Admin App.
        /// </summary>
        public static readonly Guid AccountIdForPridanorAppCompatibilityAdminApp = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for the Pridanor Share Service Worker App.
        /// </summary>
        public static readonly Guid AccountIdForPridanorShareServiceWorker = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for the internal business accounts.
        /// </summary>
        public static readonly Guid AccountIdForPridanorShareInternalBusiness = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Bulk Data Publisher Phone App; no glucose data, MACs only.
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataPublisherPhoneApp_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Bulk Data Publisher Phone App; no glucose data, MACs only.
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataPublisherPhoneApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Bulk Data G6 Publisher Phone App; no glucose data, MACs only.
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataPublisherG6PhoneApp_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Bulk Data G6 Publisher Phone App; no glucose data, MACs only.
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataPublisherG6PhoneApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Bulk Data Publisher Uploader and Bulk Data Publisher Locked Uploader App; no protection, status, glucose/position ages.
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataPublisherUploaderApp_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Bulk Data Publisher Uploader and Bulk Data Publisher Locked Uploader App; no protection, status, glucose/position ages.
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataPublisherUploaderApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Bulk Data Publisher Uploader and Bulk Data Publisher Locked Uploader App OUS; no protection, status, glucose/position ages.
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataPublisherUploaderApp_OUS_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Pridanor Bulk Data Publisher Uploader and Bulk Data Publisher Locked Uploader App OUS; no protection, status, glucose/position ages.
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataPublisherUploaderApp_OUS_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Glucose LordaTor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForLordaTorBulkDataConsumer_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Glucose LordaTor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForLordaTorBulkDataConsumer_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account Password for Glucose LordaTor Bulk Data Consumers
        /// </summary>
        public static readonly string PasswordForLordaTorBulkDataConsumer_TEST = "";

        /// <summary>
        /// Account ID for Glucose LordaTor Bulk Data Consumers OUS
        /// </summary>
        public static readonly Guid AccountIdForLordaTorBulkDataConsumer_OUS_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for Glucose LordaTor Bulk Data Consumers OUS
        /// </summary>
        public static readonly Guid AccountIdForLordaTorBulkDataConsumer_OUS_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account Password for Glucose LordaTor Bulk Data Consumers OUS
        /// </summary>
        public static readonly string PasswordForLordaTorBulkDataConsumer_OUS_TEST = "";

        /// <summary>
        /// Account ID for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataConsumer_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataConsumer_TEST = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Test account password for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly string PasswordForPridanorBulkDataConsumer_TEST = "";

        /// <summary>
        /// Account ID for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataReports_US_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataReports_US_TEST = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Test account password for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly string PasswordForPridanorBulkDataReports_US_TEST = "";

        /// <summary>
        /// Account ID for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataReports_OUS_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForPridanorBulkDataReports_OUS_TEST = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Test account password for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly string PasswordForPridanorBulkDataReports_OUS_TEST = "";

        /// <summary>
        /// Account ID for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForDataLakeBulkDataConsumer_US_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly Guid AccountIdForDataLakeBulkDataConsumer_US_TEST = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Test account password for Pridanor Bulk Data Consumers
        /// </summary>
        public static readonly string PasswordForDataLakeBulkDataConsumer_US_TEST = "";

        /// <summary>
        /// Account ID for Pridanor Testing Admin Accounts.
        /// </summary>
        public static readonly Guid AccountIdForPridanorTestingAdmin = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account username for Pridanor Testing Admin Accounts.
        /// </summary>
        public static readonly string UsernameForPridanorTestingAdmin = "";
        /// <summary>
        /// Account password for Pridanor Testing Admin Accounts.
        /// </summary>
        public static readonly string PasswordForPridanorTestingAdmin = "";

        /// <summary>
        /// Account ID for Pridanor UAM Account used internally by Services
        /// </summary>
        public static readonly Guid AccountIdForPridanorUAMServices_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for Pridanor UAM Account used internally by Services
        /// </summary>
        public static readonly Guid AccountIdForPridanorUAMServices_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for the GoCap1 App that queries share for patients
        /// </summary>
        public static readonly Guid AccountIdForPridanorGoCap1App_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Account ID for the GoCap1 App that queries share for patients
        /// </summary>
        public static readonly Guid AccountIdForPridanorGoCap1App_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Test account ID for Atom Executive Demo App
        /// </summary>
        public static readonly Guid AccountIdForPridanorAtomExecutiveDemoApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for the G5 Android App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorExplorer1AndroidApp_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Account ID for the G5 Android App.  This is the publisher.
        /// </summary>
        public static readonly Guid AccountIdForPridanorExplorer1AndroidApp_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        #endregion

        #region Product/Software IDs

        /// <summary>
        /// Pridanor Product ID for the Share Support Tool Mac UI Tool.
        /// </summary>
        public static readonly Guid ProductIdForShareSupportTool_PROD = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Share Support Tool Mac UI Tool.
        /// </summary>
        public static readonly Guid ProductIdForShareSupportTool_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Share Admin Tool Mac UI Tool.
        /// </summary>
        public static readonly Guid ProductIdForShareAdminTool_PROD = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// Pridanor Product ID for the Share Admin Tool Mac UI Tool.
        /// </summary>
        public static readonly Guid ProductIdForShareAdminTool_TEST = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Share Service Worker App.
        /// </summary>
        public static readonly Guid ProductIdForShareServiceWorker = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Pridanor Bulk Data Consumer (Pridanor ESP, LordaTor).
        /// </summary>
        public static readonly Guid ProductIdForPridanorBulkDataConsumer = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the App Compat Admin Tool Mac UI Tool.
        /// </summary>
        public static readonly Guid ProductIdForAppCompatibilityAdminTool = new Guid("00000000-0000-0000-0000-000000000000");


        /// <summary>
        /// Pridanor Product ID for Share Publisher Client.
        /// </summary>
        public static readonly Guid ProductIdForSharePublisherClient = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for Share Subscriber Client.
        /// </summary>
        public static readonly Guid ProductIdForShareSubscriberClient = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for Global Studio site.
        /// </summary>
        public static readonly Guid ProductIdForGlobalPridaNorStudio = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Clinical Trials Tool (used currently to set firmware intervals on transmitter clinic trial tool).
        /// </summary>
        public static readonly Guid ProductIdForClinicalTrialsTool = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Firmware Update Tool (G5). This tool is used by the 10k launch change, new mount launch change, and all other custom scripted launch changes that would need to update firmware.
        /// </summary>
        public static readonly Guid ProductIdForFirmwareUpdateTool = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Firmware Update Mac Tool (G5). This is the new Mac installer.
        /// </summary>
        public static readonly Guid ProductIdForFirmwareUpdateMacTool = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Global Support Repository (GSR, referred to in the UAM as Global Data Repository) which is where physicians can retrieve billing and transmitter usage data.
        /// </summary>
        public static readonly Guid ProductIdForGlobalSupportRepository = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Pridanor Product ID for the Global Study Data Tool (the replacement for the Clinical Study Data Tool)
        /// </summary>
        public static readonly Guid ProductIdForGlobalStudyDataTool = new Guid("00000000-0000-0000-0000-000000000000");

        #endregion
    }
}
