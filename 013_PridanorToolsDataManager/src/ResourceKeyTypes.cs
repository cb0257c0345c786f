/*
 * Declares the enumeration whose members name localized text entries for windows, menus, prompts,
 * status lines, tooltips, exceptions, reports and charts, grouped under block comments by the area
 * that shows them. No member is given an explicit value, so each takes an int equal to its
 * position counted from zero, starting with None at 0. The value of every key therefore depends on
 * how many members come before it, not on its prefix or on the comments around it. The type has no
 * flags attribute, so its values run consecutively and stand one at a time rather than as bit
 * combinations.
 */
namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Keys that identify the localized resource strings.
    /// </summary>
    public enum ResourceKeyTypes
    {
        //
        // Do not remove these constants. These are reserved as the first constants.
        //
        None,
        /// <summary>
        /// Takes the value 1 because it is the second member; if None were removed, this key would
        /// become 0 and Common_OK would move from 3 to 2, and every later key would shift down by
        /// one with it.
        /// </summary>
        EmptyString,

        /// <summary>
        /// Numbered 2 even though it sits above the block comment that opens the Common group;
        /// comments and blank lines have no effect on numbering, so the Common_OK that follows is
        /// 3.
        /// </summary>
        Common_UnhandledExceptionPrefix,

        //
        // The following all pertain to the Common namespace.
        //
        Common_OK,
        /// <summary>
        /// Each member adds one to the value before it, so Common_Cancel is 4 and Common_Print is
        /// 12; an insertion anywhere above a key changes that key's number while its name stays the
        /// same.
        /// </summary>
        Common_Cancel,
        Common_Yes,
        Common_No,
        Common_Close,
        Common_Done,
        Common_New,
        Common_Edit,
        Common_Remove,
        Common_Print,

        /// <summary>
        /// Common_Date is 13, and this run continues without gaps up to Common_WithAllDaysOfTheWeek
        /// at 37, since no member in between assigns its own value.
        /// </summary>
        Common_Date,
        Common_Value,
        Common_DaysOfTheWeek,
        Common_Patient,
        Common_Days,
        Common_Start,
        Common_PercentInTarget,
        Common_MeanGlucose,
        Common_PercentInLow,
        Common_Low,
        Common_High,
        Common_PercentInHigh,
        Common_NumberOfReadings,
        Common_Average,
        /// <summary>
        /// Common_StandardDeviation (27) and Common_SD on the next line (28) are separate members;
        /// neither is assigned the other's value, so they compare unequal and each names its own
        /// entry.
        /// </summary>
        Common_StandardDeviation,
        Common_SD,
        Common_Median,
        Common_Target,
        Common_All,
        Common_ResetAll,
        Common_Comment,
        Common_None,
        Common_MultipleSelect,
        Common_WithDaysOfTheWeek,
        Common_WithAllDaysOfTheWeek,

        Common_Weekdays,
        Common_Weekends,

        Common_PatternReport,
        Common_SuccessReport,

        /// <summary>
        /// Common_GlucoseRange and Common_GlucoseRanges differ only by a final letter but are
        /// distinct members, numbered 42 and 43.
        /// </summary>
        Common_GlucoseRange,
        Common_GlucoseRanges,
        Common_NoData,
        Common_Hypoglycemia,
        Common_Hyperglycemia,

        /// <summary>
        /// Common_MilligramPerDeciLiter (47) and Common_MillimolesPerLiter (48) are adjacent;
        /// moving either one changes both of their values and the values of every member after
        /// them.
        /// </summary>
        Common_MilligramPerDeciLiter,
        Common_MillimolesPerLiter,

        Common_End,
        Common_Description,
        Common_NumberOfDays,
        Common_GlucoseTrendChart,
        Common_GlucoseTrendStripCharts,
        Common_TimesOfTheDay,
        Common_ModalDayTrendChart,
        Common_ModalDayStatsChart,
        Common_GlucoseDistributionChart,
        Common_DailyStatisticsChart,
        Common_Save,
        Common_Delete,

        Common_GlucoseDistribution,
        Common_Distribution,
        Common_Mean,
        Common_Quartile25,
        Common_Quartile75,
        /// <summary>
        /// The five abbreviation keys from here through
        /// Common_AbbreviationOfPercentageCoefficientOfVariation take the consecutive values 66 to
        /// 70.
        /// </summary>
        Common_AbbreviationOfStandardDeviation,
        Common_AbbreviationOfEstimatedStandardDeviation,
        Common_AbbreviationOfInterQuartileRange,
        Common_AbbreviationOfStandardErrorOfMean,
        Common_AbbreviationOfPercentageCoefficientOfVariation,

        Common_Name,
        Common_Min,
        Common_Max,
        /// <summary>
        /// C# identifiers are case-sensitive, so Common_and must be written with this exact
        /// lowercase suffix wherever it is referenced.
        /// </summary>
        Common_and,
        Common_Default,
        Common_NotSet,
        Common_Totals,
        Common_AbbreviationOfStatistic,
        Common_Customize,
        Common_AllDay,
        Common_Copy,
        /// <summary>
        /// Common_CopyOf, Common_CopyNumOf, Common_CopyNumOfPrefix and Common_CopyNumOfPostfix are
        /// four independent members numbered 82 to 85; the enum itself does not link any of them to
        /// the others.
        /// </summary>
        Common_CopyOf,
        Common_CopyNumOf,
        Common_CopyNumOfPrefix,
        Common_CopyNumOfPostfix,
        Common_AddDefaults,

        Common_Id,
        Common_Display,

        Common_AllWeek,
        Common_ExportData,
        Common_GlucoseTrend,
        Common_BlindedChartTitleSuffix,
        Common_CustomCriteriaTimesOfTheDay,
        Common_CustomCriteriaAllTimesOfTheDay,
        Common_CustomCriteriaGlucoseValues,
        Common_CustomCriteriaAllGlucoseValues,

        Common_Range,
        Common_PercentReading,
        Common_Confidential,

        /// <summary>
        /// The nine time-of-day keys from Common_Nighttime (100) to Common_LateEvening (108) have a
        /// numeric order that follows this listing exactly.
        /// </summary>
        Common_Nighttime,
        Common_EarlyMorning,
        Common_BeforeBreakfast,
        Common_AfterBreakfast,
        Common_BeforeLunch,
        Common_AfterLunch,
        Common_BeforeDinner,
        Common_AfterDinner,
        Common_LateEvening,

        Common_Grams,
        Common_Units,
        Common_Minutes,

        Common_Unknown,
        Common_TargetGlucoseRange,
        Common_TargetChart,
        Common_Male,
        Common_Female,
        Common_NoDataFound,
        Common_Event,
        Common_View,
        Common_Configure,
        Common_Finished,
        Common_Statistic,
        Common_Sensor,
        Common_Meter,
        Common_UnknownError,
        Common_Multiple,
        Common_NA,
        Common_EditPatient,
        Common_DisplayPieCharts,
        Common_DisplayEmptyDays,
        Common_QuickPrintConfiguration,
        Common_LastWeek,
        Common_LastMonth,
        Common_LastQuarter,
        Common_ResetToDefault,
        Common_IgnoreDisplayTimeAdjustments,
        Common_Empty,
        Common_SystemDisplayName,
        /// <summary>
        /// Common_NofMFormatString2 is numbered 139 like any other member; the enum itself does not
        /// count or check placeholders in the text that a key retrieves.
        /// </summary>
        Common_NofMFormatString2,
        Common_Fasting,
        Common_PreMeal,
        /// <summary>
        /// Common_PostMeal, at 142, is the last Common_ key; the next member starts a new prefix
        /// but keeps the same numbering at 143.
        /// </summary>
        Common_PostMeal,


        //
        // The following all pertain to the namespace PridaNor.ReceiverApi
        // and the combobox controls.
        //
        Enum_ReceiverApi_EventType_Carbs,
        /// <summary>
        /// The event type keys run from Carbs at 143 to Health at 146, the exercise levels take 147
        /// to 149 and the health types take 150 to 155.
        /// </summary>
        Enum_ReceiverApi_EventType_Exercise,
        Enum_ReceiverApi_EventType_Insulin,
        Enum_ReceiverApi_EventType_Health,

        Enum_ReceiverApi_ExerciseType_Light,
        Enum_ReceiverApi_ExerciseType_Medium,
        Enum_ReceiverApi_ExerciseType_Heavy,

        Enum_ReceiverApi_HealthType_Stress,
        Enum_ReceiverApi_HealthType_Illness,
        Enum_ReceiverApi_HealthType_Alcohol,
        Enum_ReceiverApi_HealthType_Cycle,
        Enum_ReceiverApi_HealthType_LowSymptoms,
        Enum_ReceiverApi_HealthType_HighSymptoms,

        /// <summary>
        /// The seven day keys run from Sundays to Saturdays, the same order System.DayOfWeek uses
        /// with Sunday as 0, so Sundays is 156 and each later day adds one, ending with Saturdays
        /// at 162.
        /// </summary>
        Enum_Common_DaysOfWeek_Sundays,
        Enum_Common_DaysOfWeek_Mondays,
        Enum_Common_DaysOfWeek_Tuesdays,
        Enum_Common_DaysOfWeek_Wednesdays,
        Enum_Common_DaysOfWeek_Thursdays,
        Enum_Common_DaysOfWeek_Fridays,
        Enum_Common_DaysOfWeek_Saturdays,



        //
        // The following resource strings have common messages such as prompts to the user
        // questions asking the user if they want to do something, etc.
        // These strings do not have a direct association to a specific namespace or object.
        //
        CommonMessage_ConfirmationDeleteMultipleSelectedItemsFormatString1,
        /// <summary>
        /// The CommonMessage_ keys begin at 163 with the member above and continue through
        /// CommonMessage_CouldNotReadR2ReceiverExceptionPrefix at 200; grouping by prefix is only a
        /// naming convention and gives no separate numeric range.
        /// </summary>
        CommonMessage_ConfirmationDeleteSelectedItemFormatString1,
        CommonMessage_ConfirmReset,
        CommonMessage_ConfirmDelete,
        CommonMessage_DeleteAllRanges,
        CommonMessage_ReuseAndResetPrompt,
        CommonMessage_ReuseAndResetPromptTitle,
        CommonMessage_TransferProgressPercentageStatusFormatString1,
        CommonMessage_TransferProgressStatusFormatString1,

        CommonMessage_CreatingSupportRecordStatus,
        CommonMessage_SupportRecordCreationFailureMessage,
        CommonMessage_FeatureNotAvailableContactTechSupport,
        CommonMessage_UnableToConnectTechSupport,
        CommonMessage_EnsureInternetConnection,

        CommonMessage_ConfirmRemoveA1cRecordsFormatString1,
        CommonMessage_ConfirmRemoveA1cRecord,

        CommonMessage_ConfirmRemoveSelectedPatientsFormatString1,
        CommonMessage_ConfirmChangeTargetOnSelectedPatientsFormatString1,
        CommonMessage_ConfirmRemovePatient,
        CommonMessage_ConfirmChangeTargetForPatients,

        CommonMessage_ConfirmUpdateImportPatientFormatString1,
        CommonMessage_ConfirmUpdateImportPatient,
        CommonMessage_PatientFilesSavedAndCopied,
        CommonMessage_PatientFilesSaved,

        CommonMessage_ConfirmResetAllSettings,
        CommonMessage_ResetAllSettings,

        CommonMessage_ReceiverInUnblindedMode,
        CommonMessage_ReceiverInBlindedMode,

        CommonMessage_PleaseWaitUntilOperationHasFinished,
        CommonMessage_ErrorFormatString1,
        CommonMessage_NameAlreadyExists,

        CommonMessage_EnterName,
        CommonMessage_PrintConfigurationFormatString1,

        CommonMessage_AnotherInstanceRunningTitle,
        CommonMessage_AnotherInstanceRunning,

        CommonMessage_ReceiverNotCompatibleWithApplication,

        CommonMessage_ErrorLoadingPreviousPatient,
        CommonMessage_CouldNotReadR2ReceiverExceptionPrefix,

        //
        // The following resource strings pertain to the Receiver manager.
        //
        ReceiverMessage_DriverAlreadyIntalled,
        /// <summary>
        /// The ReceiverMessage_ keys occupy 201 to 206. Renaming any member, including the one
        /// above as written, breaks every reference to it by name at compile time.
        /// </summary>
        ReceiverMessage_NoReceiverAttached,
        ReceiverMessage_ErrorMultipleReceiversAttachedFormatString1,
        ReceiverMessage_ReceiverSNAttachedFormatString1,
        ReceiverMessage_AttachedReceiverNotResponding,
        ReceiverMessage_R2ComPortAlreadyInUse,



        //
        // The following resource strings pertain to SetupHelper
        //
        SetupHelper_PromptForDriverIfSevenPlusOwner,
        /// <summary>
        /// The four SetupHelper_ keys take 207 to 210; each prompt and its title sit side by side
        /// with adjacent values.
        /// </summary>
        SetupHelper_PromptForDriverIfSevenPlusOwnerTitle,

        SetupHelper_DriverSkippedAdminRightsRequired,
        SetupHelper_DriverSkippedAdminRightsRequiredTitle,



        //
        // The following resource strings pertain to status messages.
        //
        StatusMessage_ReadingAttachedReceiverErrorMultPatientsFormatString1,
        /// <summary>
        /// The StatusMessage_ keys span 211 to 239, making this the largest single run after the
        /// Common and MainWindow groups.
        /// </summary>
        StatusMessage_LoadingPatientFileErrorMultPatientsFormatString1,
        StatusMessage_ImportingDM3PatientsFormatString1,
        StatusMessage_ImportingReceiverFileErrorMultPatientsFormatString1,
        StatusMessage_ReadingAttachedReceiverProcessing,
        StatusMessage_ReadingAttachedReceiverMessageFormatString1,
        StatusMessage_ReadingAttachedReceiverNoNewInfo,
        StatusMessage_Canceled,
        StatusMessage_Done,
        StatusMessage_Connecting,
        StatusMessage_Settings,
        StatusMessage_Database,
        StatusMessage_EventLog,
        StatusMessage_ErrorLog,
        StatusMessage_Validating,
        StatusMessage_Saving,
        StatusMessage_RebootingPleaseWait,
        StatusMessage_ResetStepProgressFormatString1,
        /// <summary>
        /// The reset status keys from StatusMessage_ResetLocatingPort to
        /// StatusMessage_ResetFinished take eleven consecutive values, 229 to 239, in the order
        /// listed, directly after StatusMessage_ResetStepProgressFormatString1 at 228.
        /// </summary>
        StatusMessage_ResetLocatingPort,
        StatusMessage_ResetOpeningReceiver,
        StatusMessage_ResetReadingPriorSettings,
        StatusMessage_ResetErasingRecords,
        StatusMessage_ResetErasingEvents,
        StatusMessage_ResetErasingErrors,
        StatusMessage_ResetUpdatingTime,
        StatusMessage_ResetUpdatingConfiguration,
        StatusMessage_ResetReadingSettings,
        StatusMessage_ResetWritingSettings,
        StatusMessage_ResetFinished,



        //
        // The following toolTips are common to most controls.
        //
        CommonToolTip_NumDaysToView,
        /// <summary>
        /// The CommonToolTip_ keys take 240 to 246, and the singular and plural day variants are
        /// separate members with their own values.
        /// </summary>
        CommonToolTip_NumDayEarlierFormatString1,
        CommonToolTip_NumDayLaterFormatString1,
        CommonToolTip_NumDaysEarlierFormatString1,
        CommonToolTip_NumDaysLaterFormatString1,
        CommonToolTip_JumpToDateFormatString1,
        CommonToolTip_PleaseChooseAPatient,



        //
        // The following resource strings pertain to exceptions.
        //

        Exception_FailedReadingPacket,
        /// <summary>
        /// The Exception_ keys span 247, for the member above, through
        /// Exception_UnableToLocateReceiver at 285.
        /// </summary>
        Exception_CommunicationPortNotFound,
        Exception_TimedOutWaitingForReceiverResponse,
        Exception_TransferAbortAfterPacketTimeout,
        Exception_SupportRecordAlreadyExists,

        Exception_DM3PatientDatabaseFolderInvalid,
        Exception_ActivationCodeGenerator_InValidRequestId,
        Exception_InvalidUrlFormatString1,

        Exception_ComputerNotConfigVerbFileTypeFormatString2,
        Exception_ReceiverFileIllegalCharsFormatString1,

        Exception_AttachedReceiverMissingProperId,
        Exception_UnexpectedContentPatientFile,

        Exception_FolderLocCanNotBeSetSysRoot,
        Exception_FolderLocCanNotBeSetSysDirFormatString1,
        Exception_FolderLocCanNotBeSetProgramFilesFormatString1,
        Exception_FolderLocationDoesNotExist,

        Exception_ErrorFailedToLoadAppSettingsDefaultRecovered,
        Exception_InvalidAppSettingsFormatString1,
        Exception_InvalidAppSettingsVersionFormatString1,

        Exception_AttachedReceiverChangedBeforeReset,
        Exception_FailedToReconnectToReceiverAfterReboot,
        Exception_FailedToReconnectToSameReceiverAfterReboot,

        Exception_NotLoggedInToPridanorSupportServer,

        /// <summary>
        /// The three signature verification keys are numbered 270 to 272 and have nothing tying
        /// them together beyond their adjacent values.
        /// </summary>
        Exception_DataManager_DM3PatientManifestSignatureVerificationFailure,
        Exception_DataManager_DM3PatientDownloadHistorySignatureVerificationFailure,
        Exception_DataManager_DM3PatientDatabaseSignatureVerificationFailure,

        /// <summary>
        /// Values follow the listing order rather than the name prefix. The R2UpdateWorker and
        /// R2ResetWorker keys interleave between 273 and 281, so no single numeric range holds all
        /// the keys of either prefix.
        /// </summary>
        Exception_R2UpdateWorker_UnableToConnectReceiverBios,
        Exception_R2ResetWorker_ReceiverNotAttached,
        Exception_R2ResetWorker_UnableToConnectReceiver,
        Exception_R2ResetWorker_ResetHaltedStepFormatString2,
        Exception_R2UpdateWorker_UnableToEraseDatabase,
        Exception_R2UpdateWorker_UnableToReconnectReceiver,
        Exception_R2UpdateWorker_UnableToEraseEvent,
        Exception_R2UpdateWorker_UnableToEraseError,
        Exception_R2UpdateWorker_UnknownSettingFormat,

        Exception_FailedToOpenConnection,
        Exception_FailedToFindReceiver,
        Exception_ComPortInUseByAnotherApp,
        Exception_UnableToLocateReceiver,



        //
        // The following resource strings pertain to the ResetReceiverToolWindow class
        // and the EditA1cRecordWindow class.
        //
        ResetReceiverToolWindow_Title,
        /// <summary>
        /// The ResetReceiverToolWindow_ keys take 286 to 295 and the EditA1cRecordWindow_ keys take
        /// 296 to 301, both under one block comment.
        /// </summary>
        ResetReceiverToolWindow_ResetReceiver,
        ResetReceiverToolWindow_AttachReceiverInstruction,
        ResetReceiverToolWindow_PressResetReceiverInstructionFormatString1,
        ResetReceiverToolWindow_ResetFailedStatus,
        ResetReceiverToolWindow_ResetCompleteStatus,
        ResetReceiverToolWindow_ResetInProgressStatus,
        ResetReceiverToolWindow_WaitToCloseInstruction,
        ResetReceiverToolWindow_ResetConfirmationMessage,
        ResetReceiverToolWindow_ResetConfirmationMessageTitle,

        EditA1cRecordWindow_Title,
        EditA1cRecordWindow_A1cDate,
        EditA1cRecordWindow_A1cPercentage,
        EditA1cRecordWindow_ValidateOnlyDigitsDecimalOnePlace,
        EditA1cRecordWindow_ValidateA1cValueRangeMinMaxFormatString2,
        EditA1cRecordWindow_ValidateA1cDateRangeMinMaxFormatString2,

        
        //
        // The following resource strings pertain to the EditGlucoseRange
        // UI.
        //
        EditGlucoseRangeWindow_Title,
        /// <summary>
        /// The EditGlucoseRangeWindow_ keys run from the title at 302 to 307.
        /// </summary>
        EditGlucoseRangeWindow_QuickPick,
        EditGlucoseRangeWindow_QuickPickToolTip,
        EditGlucoseRangeWindow_RangeValidationMaxIsLessThanMinMessage,
        EditGlucoseRangeWindow_RangeValidationMinMaxCannotBeSameMessage,
        EditGlucoseRangeWindow_PleaseSpecifyAValueBetweenStringFormat2,



        //
        // The following resource strings pertain to the EditTimeOfDay
        // UI.
        //
        EditTimeOfDayRangeWindow_Title,
        /// <summary>
        /// The EditTimeOfDayRangeWindow_ keys run from the title at 308 to 311.
        /// </summary>
        EditTimeOfDayRangeWindow_SpansMidnight,
        EditTimeOfDayRangeWindow_StartEndValuesCanNotBeTheSame,
        EditTimeOfDayRangeWindow_RequiresMinDurationFormatString1,



        //
        // The following resource strings pertain to the ExportPatientData
        // UI.
        //
        ExportPatientDataWindow_Title,
        /// <summary>
        /// The ExportPatientDataWindow_ keys run from the title at 312 to 319.
        /// </summary>
        ExportPatientDataWindow_SelectDates,
        ExportPatientDataWindow_ExportAll,
        ExportPatientDataWindow_NumberOfWeeks,
        ExportPatientDataWindow_CustomDates,
        ExportPatientDataWindow_StartDate,
        ExportPatientDataWindow_FinishDate,
        ExportPatientDataWindow_KeepPrivateToolTip,



        //
        // The following resource strings pertain to the MainWindow
        //
        MainWindow_ImportDM3PatientsPromptTitle,
        /// <summary>
        /// The MainWindow_ run starts at 320 with the member above and is the largest group in the
        /// type, ending at 460.
        /// </summary>
        MainWindow_ImportDM3PatientsPromptFormatString1,
        MainWindow_EmptyDM3PatientNotSupported,

        MainWindow_ChoosePatientManuallyAfterTaskFormatString1,
        MainWindow_ChoosePatientManuallyAfterTaskTitle,

        MainWindow_ImportDM3PatientTitle,
        MainWindow_ImportFoundDM3PatientsPromptFormatString1,
        MainWindow_NoDM3PatientsFound,
        MainWindow_LocateDM3PatientDatabaseTitlePrompt,

        MainWindow_MenuTools_ImportDM3PatientDatabase,
        MainWindow_MenuTools_DriversForPridanorReceivers,
        MainWindow_MenuTools_CheckR2Driver,
        MainWindow_MenuTools_CheckG4Driver,

        MainWindow_MatchesFoundFormatString1,

        MainWindow_MostSignificatLowFoundFormatString1,
        MainWindow_MostSignificatHighFoundFormatString1,

        MainWindow_CalibrationsPerDay,
        MainWindow_SensorUsage,
        MainWindow_TargetRange,
        MainWindow_NighttimeRange,
        MainWindow_Nighttime_NL_Lows,
        MainWindow_Nighttime_NL_Highs,
        MainWindow_Daytime_NL_Lows,
        MainWindow_Daytime_NL_Highs,

        MainWindow_AverageGlucose,
        MainWindow_NoSignificantIssuesDetected,
        /// <summary>
        /// FontSize_FormatString1 does not share the MainWindow_ prefix, yet it sits at 346 between
        /// MainWindow_NoSignificantIssuesDetected (345) and MainWindow_Home (347); its placement,
        /// not its prefix, sets its number.
        /// </summary>
        FontSize_FormatString1,

        MainWindow_Home,
        MainWindow_PatternTabText,
        MainWindow_ModalDayStats,
        MainWindow_ModalDayTrend,
        MainWindow_DailyStats,
        MainWindow_A1cRecords,
        MainWindow_Patients,
        MainWindow_Options,

        MainWindow_MenuFile,
        MainWindow_MenuFile_QuickPrint,
        MainWindow_MenuFile_Exit,
        MainWindow_MenuTools,
        MainWindow_MenuTools_ResetReceiverDatabase,
        MainWindow_MenuTools_ActivateClinicalFeatures,
        MainWindow_MenuTools_BlindUnblindReceiver,
        MainWindow_MenuTools_DisplayBlindedData,
        MainWindow_MenuHelp,
        MainWindow_MenuHelp_About,
        MainWindow_MenuHelp_OnlineHelp,
        MainWindow_MenuHelp_SoftwareLicenseAgreement,

        MainWindow_GlucoseRangeFilter,

        MainWindow_PrintReport,
        MainWindow_ViewReport,
        MainWindow_PrintStripReport,
        MainWindow_ViewStripReport,
        MainWindow_Image,

        MainWindow_PercentIn_NL_Target,
        MainWindow_PercentIn_NL_Low,
        MainWindow_PercentIn_NL_High,
        MainWindow_NumberOf_NL_Readings,
        MainWindow_Min_NL_Value,
        MainWindow_Max_NL_Value,
        MainWindow_Standard_NL_Deviation,
        MainWindow_25Percent,
        MainWindow_75Percent,
        /// <summary>
        /// The statistic label keys from MainWindow_PercentIn_NL_Target (373) to
        /// MainWindow_CoefficientOfVariation (385) are ordinary members; the _NL_ parts are simply
        /// part of their names.
        /// </summary>
        MainWindow_InterQuartileRange,
        MainWindow_EstimatedStandardDeviation,
        MainWindow_StandardErrorOfMean,
        MainWindow_CoefficientOfVariation,

        MainWindow_SelectAsCurrent,
        MainWindow_EditPatientTargetRange,
        MainWindow_RemovePatient,

        MainWindow_SendPatientFileToSupport,
        MainWindow_LoadPatientFile,
        MainWindow_SavePatientFile,
        MainWindow_DatePatientCreated,
        MainWindow_LastDeviceDownload,

        MainWindow_ExpandAllOptions,
        MainWindow_CollapseAllOptions,
        MainWindow_GlucoseDisplayUnits,
        MainWindow_ChooseDisplayUnits,

        MainWindow_PatientDataExport,
        MainWindow_ChooseExportFileFormat,
        MainWindow_ExportAsXML,
        MainWindow_ExportAsTab,

        MainWindow_DefaultChartReport,
        MainWindow_ChooseChart,
        MainWindow_ModalDayStatistics,
        MainWindow_DailyStatistics,
        MainWindow_ChooseQuickPrint,
        MainWindow_HealthCareProfessionals,
        MainWindow_AutoLoadPreviousPatient,
        MainWindow_PromptToResetReceiverAfterDownload,

        MainWindow_DefaultTargetRange,
        MainWindow_EditDefault,
        MainWindow_PatientDisplay,
        MainWindow_ChoosePatientFields,
        MainWindow_GlucoseRangeLists,
        MainWindow_ConfigureGlucoseRangeFilters,
        MainWindow_GlucoseRangeFilters,
        MainWindow_ConfigureTargetGlucoseRanges,
        MainWindow_PredefinedTargetRanges,

        MainWindow_ApplicationAppearance,
        MainWindow_DisplayPridanorWebPortal,
        MainWindow_ApplicationFontSize,
        MainWindow_DefaultCulture,

        MainWindow_TabAppearance,
        MainWindow_ImageAndText,
        MainWindow_ImageOnly,
        MainWindow_TextOnly,

        MainWindow_ManageOptionsAndSettings,
        MainWindow_SaveAllSettingsToFile,
        MainWindow_LoadSettingsFromFile,
        MainWindow_ResetAllSettingsToDefaults,

        MainWindow_PromptAttachReceiverInstallation,
        MainWindow_PromptTitlePreinstallPridanorDriverSucceeded,
        MainWindow_PromptPleaseAttachReceiverToCompleteInstallation,
        MainWindow_PromptTitleDriverAlreadyPreInstalled,
        MainWindow_PromptForVcpDriver,
        MainWindow_PromptTitleDriverRequired,
        MainWindow_PromptAdminRequiredToInstallDriver,
        MainWindow_PromptTitleAdminRequiredToInstallDriver,

        MainWindow_PromptOkToUnblind,
        MainWindow_PromptOkToBlind,

        MainWindow_PromptReportPeparedPrint,
        MainWindow_PromptTitleOkToPrint,
        MainWindow_GlucoseTrendDisplayedSettingsFormatString5,
        MainWindow_ChooseFolderForExportedData,
        MainWindow_ChooseFolderForPatientFiles,

        MainWindow_UnblindAttachedReceiver,
        MainWindow_BlindAttachedReceiver,
        MainWindow_BlindUnblindReceiver,


        MainWindow_GlucoseTrendBlinded,
        MainWindow_GlucoseTrendBlindedFormatString1,
        MainWindow_GlucoseTrendNoValuesInSelectedDates,
        MainWindow_GlucoseTrendNoValuesInSelectedDatesFormatString1,
        MainWindow_GlucoseTrendFormatString1,
        MainWindow_GlucoseTrendNoPatientSelected,
        MainWindow_GlucoseTrendNoReceiverData,
        MainWindow_GlucoseTrendNoReceiverDataFormatString1,

        MainWindow_DateRange1,
        MainWindow_DateRange2,

        MainWindow_PatternDaysWithSensorToolTip,
        /// <summary>
        /// MainWindow_PatternCalibrationUsageToolTip closes the MainWindow_ run at 460, and the two
        /// window titles that follow take 461 and 462.
        /// </summary>
        MainWindow_PatternCalibrationUsageToolTip,



        //
        // The following resource strings pertain to the ManageGlucoseRangesWindow
        //
        ManageGlucoseRangesWindow_Title,



        //
        // The following resource strings pertain to the ManageTimeOfDayRangesWindow
        //
        ManageTimesOfTheDayWindow_Title,



        //
        // The following resource strings pertain to the QuickPrintConfiguration
        // UI.
        //
        QuickPrintConfigurationWindow_Title,
        /// <summary>
        /// The QuickPrintConfigurationWindow_ keys take 463 to 465; the blank line before
        /// PeriodType leaves no gap in the numbering.
        /// </summary>
        QuickPrintConfigurationWindow_SelectReportsAndOptions,

        QuickPrintConfigurationWindow_PeriodType,



        //
        // The following resource strings pertain to the QuickPrintLaunchWindow
        //
        QuickPrintLaunchWindow_Title,
        /// <summary>
        /// The QuickPrintLaunchWindow_ keys run from the title at 466 to 469.
        /// </summary>
        QuickPrintLaunchWindow_LastWeekDesc,
        QuickPrintLaunchWindow_LastMonthDesc,
        QuickPrintLaunchWindow_LastQuarterDesc,



        //
        // The following resource strings pertain to the PatientInfo UI.
        //
        PatientInfo_PatientNumber,
        /// <summary>
        /// The PatientInfo_ keys span 470 to 494, one value for each field label in the listing.
        /// </summary>
        PatientInfo_FirstName,
        PatientInfo_MiddleName,
        PatientInfo_LastName,
        PatientInfo_Initials,
        PatientInfo_DisplayName,
        PatientInfo_DoctorsName,
        PatientInfo_PatientId,
        PatientInfo_PatientIdentifier,
        PatientInfo_OtherIdentifier,
        PatientInfo_DateOfBirth,
        PatientInfo_Gender,
        PatientInfo_EMailAddress,
        PatientInfo_PhoneNumber,
        PatientInfo_PhoneExtension,
        PatientInfo_KeepPatientPrivate,
        PatientInfo_Comments,
        PatientInfo_SerialNumber,
        PatientInfo_SiteIdentifier,
        PatientInfo_StudyIdentifier,
        PatientInfo_ReceiverInformation,
        PatientInfo_DateOfLastDownload,
        PatientInfo_DateCreated,
        PatientInfo_DateModified,
        PatientInfo_BackgroundInformation,



        //
        // The following resource strings pertain to the ExportData class.
        //
        ExportData_DoneWritingXmlFileMessage,
        /// <summary>
        /// The ExportData_ keys take 495 to 497, and the FileFilter_ keys after them take 498 to
        /// 505.
        /// </summary>
        ExportData_DoneWritingTabFileMessage,
        ExportData_FileWrittenMessage,



        //
        // The following resource strings pertain to the OpenFileDialog
        // fileFilters.
        //
        FileFilter_ExportedData,
        FileFilter_XMLFiles,
        FileFilter_AllFiles,
        FileFilter_TextFiles,
        FileFilter_PatientFiles,
        FileFilter_DM3PatientFiles,
        FileFilter_DM3PatientDatabase,
        FileFilter_ApplicationSettings,



        //
        // The following resources strings pretain to importing and exporting of Patients.
        //
        ImportExportPatient_PatientAlreadyExistsMessage,
        /// <summary>
        /// The ImportExportPatient_ keys take 506 to 508.
        /// </summary>
        ImportExportPatient_OverwritePatientTitleMessage,
        ImportExportPatient_OverwriteReceiverInformationMessage,



        //
        // The following resource strings pertain to the SoftwareLicenseWindow
        //
        SoftwareLicenseWindow_Title,

        /// <summary>
        /// The blank line above does not leave a gap, so SoftwareLicenseWindow_Title is 509 and
        /// this key is 510.
        /// </summary>
        SoftwareLicenseWindow_DenyAgreementOption,
        SoftwareLicenseWindow_AcceptAgreementOption,

        //
        // The following resource strings pertain to the ClinicalActivationWindow
        //
        ClinicalActivationWindow_Title,
        /// <summary>
        /// The ClinicalActivationWindow_ keys run from the title at 512 to 517.
        /// </summary>
        ClinicalActivationWindow_ActivationKeyLabel,
        ClinicalActivationWindow_ActivationInstructionLabel,
        ClinicalActivationWindow_EnterActivationCodeLabel,
        ClinicalActivationWindow_InvalidActivationCodeMessage,
        ClinicalActivationWindow_InvalidActivationCodeLengthMessage,



        //
        // The following resource strings pertain to the HelpAboutWindow
        //
        HelpAboutWindow_Copyright,
        /// <summary>
        /// The HelpAboutWindow_ keys take 518 to 521, and EditPatientWindow_Title follows at 522.
        /// </summary>
        HelpAboutWindow_VersionFormatString1,
        HelpAboutWindow_Usage,
        HelpAboutWindow_Support,



        //
        // The following resource strings pertain to the EditPatientWindow
        //
        EditPatientWindow_Title,



        //
        // The following resource strings pertain to the PatternReport
        //
        PatternReport_PatternReportTitle,
        /// <summary>
        /// The PatternReport_ keys span 523 to 551, including the consideration keys from 534
        /// onward.
        /// </summary>
        PatternReport_SelectedDatesFormatString3,
        PatternReport_BlindedTitle,
        PatternReport_PatternsTitleFormatString1,
        PatternReport_NoPatientSelectedTitle,
        PatternReport_NoReceiverDataTitle,

        PatternReport_NighttimeLows,
        PatternReport_DaytimeLows,
        PatternReport_NighttimeHighs,
        PatternReport_DaytimeHighs,
        PatternReport_PatternInsightsSummary,

        PatternReport_SomePossibleConsiderations,
        PatternReport_SeeGraphAboveFootnote,
        PatternReport_ConsiderOvernightBasal,
        PatternReport_ConsiderOvernightBasal_NighttimeHighs,
        PatternReport_ConsiderEveningExercise,
        PatternReport_ConsiderDinnerInsulin,
        PatternReport_ConsiderBasalAdjustment,
        PatternReport_ConsiderMealTimeInsulin,
        PatternReport_ConsiderCarbCounting,
        PatternReport_ConsiderEffectsOfActivities,
        PatternReport_ConsiderDelayedAbsorption,
        PatternReport_ConsiderBedtimeHigh,
        PatternReport_ConsiderTimingOfInsulin,
        PatternReport_ConsiderMealTimeCorrection,
        PatternReport_Interpretation,
        PatternReport_CalibrationsPerDay,
        PatternReport_AverageGlucose,
        PatternReport_Statistics,



        //
        // The following resource strings pertain to the GlucoseDistribution ComplexChart
        //
        GlucoseStrip_StripReportTitle,
        /// <summary>
        /// GlucoseTrendChart_EventsFormatString4 sits under the GlucoseDistribution heading, after
        /// GlucoseStrip_StripReportTitle at 552, and takes 553; its neighbours, not its prefix,
        /// decide its value.
        /// </summary>
        GlucoseTrendChart_EventsFormatString4,

        GlucoseDistributionChart_PercentageGlucoseRanges,
        GlucoseDistributionChart_GlucoseStatistics,
        GlucoseDistributionChart_TotalNumberOfReadingsFormatString1,
        GlucoseDistributionChart_Readings,
        GlucoseDistributionChart_GlucosePercentageStatistics,
        GlucoseDistributionChart_GlucosePercentageStatisticsFormatString2,
        GlucoseDistributionChart_ForAllDates,
        GlucoseDistributionChart_AllDayTotals,
        GlucoseDistributionChart_NoReceiverData,
        GlucoseDistributionChart_NoPatientSelected,

        
        //
        // The following resource strings pertain to the HourlyStatisticsChart ComplexChart
        //
        HourlyStatisticsChart_SeriesLegend,


        //
        // The following resource strings pertain to the ModalDayTrendChart ComplexChart
        //
        ModalDayTrendChart_BlindedText,
        /// <summary>
        /// The ModalDayTrendChart_ and ModalDayStatsChart_ keys alternate, so each Stats key is
        /// exactly one more than its Trend counterpart, for example the blinded texts at 565 and
        /// 566 and the chart titles at 575 and 576.
        /// </summary>
        ModalDayStatsChart_BlindedText,
        ModalDayTrendChart_CustomCriteriaFromToDateFormatString2,
        ModalDayStatsChart_CustomCriteriaFromToDateFormatString2,
        ModalDayTrendChart_CustomCriteriaAllDates,
        ModalDayStatsChart_CustomCriteriaAllDates,
        ModalDayTrendChart_NoDataChartTitle,
        ModalDayStatsChart_NoDataChartTitle,
        ModalDayTrendChart_NoPatientSelected,
        ModalDayStatsChart_NoPatientSelected,
        ModalDayTrendChart_ChartTitleFormatString1,
        ModalDayStatsChart_ChartTitleFormatString1,


        //
        // The following resource strings pertain to the DailyStatisticsChart ComplexChart
        //

        DailyStatisticsChart_WithGlucose,
        /// <summary>
        /// The DailyStatisticsChart_ keys run from 577 to 581.
        /// </summary>
        DailyStatisticsChart_DaysCalculated,
        DailyStatisticsChart_NoReceiverData,
        DailyStatisticsChart_Blinded,
        DailyStatisticsChart_NoPatientSelected,


        //
        // The following resource strings pertain to the SuccessReport
        //
        SuccessReport_Quarterly,
        /// <summary>
        /// The SuccessReport_ keys span 582 to 600, with the three period names first at 582 to
        /// 584.
        /// </summary>
        SuccessReport_Monthly,
        SuccessReport_Weekly,
        SuccessReport_MySuccessReportHeader,
        SuccessReport_ColumnDisplayNamePeriod,
        SuccessReport_AverageGlucoseValuesChartTitle,
        SuccessReport_KeySuccessMetricsChartTitle,
        SuccessReport_AverageGlucoseStatisticsTab,
        SuccessReport_ImprovementStatisticsTab,
        SuccessReport_ChangeColumnHeader,
        SuccessReport_DaysSensorUsed,
        SuccessReport_FirstQuarterStartDateLabel,
        SuccessReport_SecondQuarterStartDateLabel,
        SuccessReport_FirstMonthStartDateLabel,
        SuccessReport_SecondMonthStartDateLabel,
        SuccessReport_FirstWeekStartDateLabel,
        SuccessReport_SecondWeekStartDateLabel,
        SuccessReport_A1cPercentage,
        SuccessReport_PercentInPrefix,


        //
        // The following resource strings pertain to the SupportTool agreement.
        //
        SupportAgreementWindow_Title,
        /// <summary>
        /// The SupportAgreementWindow_ keys take 601 to 603.
        /// </summary>
        SupportAgreementWindow_NoAuthorize,
        SupportAgreementWindow_YesAuthorize,


        //
        // The following resource strings pertain to the SupportToolWindow
        //
        SupportToolWindow_Title,
        /// <summary>
        /// The SupportToolWindow_ keys run from the title at 604 to
        /// SupportToolWindow_ReadyToTransfer at 614.
        /// </summary>
        SupportToolWindow_TransferInProgress,
        SupportToolWindow_SendToProductSupport,
        SupportToolWindow_ReceiverNotAuthorizedMessage,
        SupportToolWindow_PatientMissingReceiverFiles,
        SupportToolWindow_CommunicationErrorMessage,

        SupportToolWindow_FailedPreparingSupportFileTitle,
        SupportToolWindow_ProductSupportRecordCreatedTitle,
        SupportToolWindow_ProductSupportRecordCreatedMessage,
        SupportToolWindow_SupportFilePrepared,
        SupportToolWindow_ReadyToTransfer,



        //
        // Program.cs
        // The following resource strings pertain to the Program main entry point.
        //
        Program_ReceiverDriverUpdateRecommended,
        /// <summary>
        /// The Program_ keys take 615 to 626, with the uninstall group first and the install group
        /// after it.
        /// </summary>
        Program_UninstallOldDriver,
        Program_UninstallOldDriverAdminRightsRequired,
        Program_WindowsVistaRunAsAdministrator,
        Program_ContactPridaNorSupportToUninstallOldDriver,
        Program_ReceiverDriverUninstall,
        Program_DriverUninstallFailedOrCancelled,
        
        Program_ReceiverDriverRequired,
        Program_ReceiverDriverInstallation,
        Program_InstallDriverRunAsAdministrator,
        Program_ContactPridaNorSupportToInstallDriver,
        /// <summary>
        /// This is the last member, at 626, so the type names 627 values. C# allows the trailing
        /// comma, and it lets a new member be added after this line without editing it. Adding
        /// members only at the end is the one kind of change that keeps every existing value the
        /// same.
        /// </summary>
        Program_FinishDriverInstallation,
    }
}
