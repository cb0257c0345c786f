/*
 * Builds two parallel string lists that pair a merge-field name with its value for a quick-print
 * report of one patient. DoCreateQuickPrintMergeFields allocates both lists and fills them with
 * three kinds of entries: patient and device data read from the patient context, run-time values
 * such as the application title, version and current time, and localized label and header text
 * looked up by resource key. It then passes the same lists to DoAddPatternReportMergeFields, which
 * appends pattern-report text. Every name is added next to its value, so index i of one list
 * always matches index i of the other, and callers must keep that pairing when they read the
 * lists.
 */
namespace Pridanor.Tools.DataManager
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml.Serialization;
    using Pridanor;
    using Pridanor.Common;
    using Common.Data;
    using Pridanor.FileTransfer;
    using System.Windows.Controls.Primitives;
    using Common;
    using Calendar = System.Windows.Controls.Calendar;
    using CalendarDateChangedEventArgs = System.Windows.Controls.CalendarDateChangedEventArgs;
    using DataGrid = System.Windows.Controls.DataGrid;
    using Point = System.Drawing.Point;
    

    #endregion

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Methods

        /// <summary>
        /// Creates the merge field names and values for quick print.
        /// </summary>
        private void DoCreateQuickPrintMergeFields(XPatientContext xPatient, out List<string> mergeNames, out List<string> mergeValues)
        {
            // Both out lists are new on every call, so nothing from an earlier report carries
            // over. Each later step adds one name and then one value, which keeps the two lists
            // the same length.
            mergeNames = new List<string>();
            mergeValues = new List<string>();

            // Patient fields come first. xPatient and its PatientInformation are dereferenced
            // without a null check, so a null value for either throws before any list is returned.
            mergeNames.Add("PatientId");
            mergeValues.Add(CommonTools.ConvertToString(xPatient.Id));
            mergeNames.Add("FirstName");
            mergeValues.Add(xPatient.PatientInformation.FirstName);
            mergeNames.Add("LastName");
            mergeValues.Add(xPatient.PatientInformation.LastName);
            mergeNames.Add("MiddleName");
            mergeValues.Add(xPatient.PatientInformation.MiddleName);
            mergeNames.Add("Initials");
            mergeValues.Add(xPatient.PatientInformation.Initials);
            mergeNames.Add("DisplayName");
            mergeValues.Add(xPatient.PatientInformation.DisplayName);
            mergeNames.Add("PatientNumber");
            // PatientNumber is converted with ToString. The string properties around it are added
            // as they are, so any of them that is null goes into the value list as null.
            mergeValues.Add(xPatient.PatientInformation.PatientNumber.ToString());
            mergeNames.Add("PatientIdentifier");
            mergeValues.Add(xPatient.PatientInformation.PatientIdentifier);
            mergeNames.Add("OtherIdentifier");
            mergeValues.Add(xPatient.PatientInformation.OtherIdentifier);
            mergeNames.Add("GenderString");
            mergeValues.Add(xPatient.PatientInformation.GenderString);
            mergeNames.Add("DoctorsName");
            mergeValues.Add(xPatient.PatientInformation.DoctorsName);
            mergeNames.Add("Comments");
            mergeValues.Add(xPatient.PatientInformation.Comments);
            mergeNames.Add("EMail");
            mergeValues.Add(xPatient.PatientInformation.EMail);
            mergeNames.Add("PhoneNumber");
            mergeValues.Add(xPatient.PatientInformation.PhoneNumber);
            mergeNames.Add("PhoneExtension");
            mergeValues.Add(xPatient.PatientInformation.PhoneExtension);
            mergeNames.Add("DateCreated");
            // DateTime.ToString with no arguments formats with the current thread culture, so the
            // same timestamp can print differently on machines with different regional settings.
            mergeValues.Add(xPatient.PatientInformation.DateCreated.ToString());
            mergeNames.Add("DateModified");
            mergeValues.Add(xPatient.PatientInformation.DateModified.ToString());
            mergeNames.Add("SerialNumber");
            mergeValues.Add(xPatient.PatientInformation.SerialNumber);
            mergeNames.Add("ReceiverInstance");
            // The value comes from the patient's LastDeviceId, but it is stored under the name
            // ReceiverInstance.
            mergeValues.Add(CommonTools.ConvertToString(xPatient.LastDeviceId));
            mergeNames.Add("DateLastDownload");
            // LastDownloadTimeStamp is formatted with plain ToString, like the created and
            // modified dates above.
            mergeValues.Add(xPatient.LastDownloadTimeStamp.ToString());
            mergeNames.Add("AppName");
            mergeValues.Add(Program.GetApplicationTitle());
            mergeNames.Add("AppVersion");
            // The version is read from the Windows Forms Application class, which is why that
            // class is written out with its full name here.
            mergeValues.Add(System.Windows.Forms.Application.ProductVersion);
            mergeNames.Add("ReportDateTime");
            // The value is the local time at the moment this method runs, not a time stored with
            // the patient, so two prints of the same patient show different values.
            mergeValues.Add(DateTime.Now.ToString());
            mergeNames.Add("PatientDisplay");
            mergeValues.Add(Program.CalculatePatientSystemDisplayName(xPatient.PatientInformation));
            // The name is added before the branch so that exactly one value is added on either
            // path and the two lists stay aligned.
            mergeNames.Add("DateOfBirth");
            // CommonValues.EmptyDateTime marks a date of birth that is not set. In that case the
            // field is blank, and no placeholder date is printed.
            if (xPatient.PatientInformation.DateOfBirth == CommonValues.EmptyDateTime)
            {
              mergeValues.Add(string.Empty);
            }
            else
            {
              // ToShortDateString uses the current culture's short date pattern, for example
              // 3/4/1980 or 04.03.1980.
              mergeValues.Add(xPatient.PatientInformation.DateOfBirth.ToShortDateString());
            }
            // From here on, values are localized text from Program.ResourceLookup rather than
            // patient data.
            mergeNames.Add("Confidential");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));

            // Adds 24 column headers, one for each hour of the day, in hour order.
            for (int lsi = 0; lsi < 24; ++lsi)
            {
              // The name is one-based while the hour is zero-based. For example, lsi = 0 gives the
              // name Header_Hour1 with the text for 00:00, and lsi = 23 gives Header_Hour24 with
              // the text for 23:00.
              mergeNames.Add(string.Format(CultureInfo.CurrentCulture, "{0}Hour{1}", "Header_", lsi + 1));
              // TimeOfDayRange.ConvertToHourOfTheDayString turns each whole-hour TimeSpan into the
              // header text, so the hour format is decided there and not in this method.
              mergeValues.Add(TimeOfDayRange.ConvertToHourOfTheDayString(TimeSpan.FromHours(lsi)));
            }

            // Label entries follow. Each one gives a template the localized caption to show beside
            // the matching patient field added above.
            mergeNames.Add("PatientLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Patient));
            mergeNames.Add("FirstNameLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_FirstName));
            mergeNames.Add("LastNameLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_LastName));
            mergeNames.Add("MiddleNameLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_MiddleName));
            mergeNames.Add("InitialsLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Initials));
            mergeNames.Add("PatientNumberLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PatientNumber));
            mergeNames.Add("PatientIdentifierLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PatientIdentifier));
            mergeNames.Add("DoctorsNameLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DoctorsName));
            mergeNames.Add("ReceiverInformation");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_ReceiverInformation));
            mergeNames.Add("SerialNumberLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_SerialNumber));
            mergeNames.Add("DateOfLastDownloadLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DateOfLastDownload));
            mergeNames.Add("GenderLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Gender));
            mergeNames.Add("DateOfBirthLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DateOfBirth));
            // The name NickNameLabel is filled from the DisplayName resource key, so a template
            // that uses this name shows the display-name caption.
            mergeNames.Add("NickNameLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DisplayName));
            mergeNames.Add("EMailLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_EMailAddress));
            mergeNames.Add("PhoneNumberLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PhoneNumber));
            mergeNames.Add("PhoneExtensionLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PhoneExtension));
            mergeNames.Add("DateInfoCreatedLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DateCreated));
            mergeNames.Add("DateInfoModifiedLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DateModified));
            mergeNames.Add("OtherIdentifierLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_OtherIdentifier));
            mergeNames.Add("CommentsLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Comments));
            mergeNames.Add("BackgroundInfoLabel");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatientInfo_BackgroundInformation));
            mergeNames.Add("Range");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Range));
            mergeNames.Add("PercentReading");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_PercentReading));
            // Both NoOfReading and Header_Count, added further down, use Common_NumberOfReadings,
            // so both names show the same text. Mean, Header_Mean, Median and Header_Median also
            // share keys in the same way.
            mergeNames.Add("NoOfReading");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_NumberOfReadings));
            mergeNames.Add("Mean");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Mean));
            mergeNames.Add("Median");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Median));
            mergeNames.Add("SD");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_SD));
            // The Header_ entries are table column captions. Templates look them up by these exact
            // names, so renaming one here breaks any template that uses the old name.
            mergeNames.Add("Header_Date");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Date));
            mergeNames.Add("Header_Event");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Event));
            mergeNames.Add("Header_Stat");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStatistic));
            mergeNames.Add("Header_Total");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Totals));
            mergeNames.Add("Header_TargetChart");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_TargetChart));
            mergeNames.Add("Header_PercentInTarget");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_PercentInTarget));
            mergeNames.Add("Header_PercentInLow");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_PercentInLow));
            mergeNames.Add("Header_PercentInHigh");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_PercentInHigh));
            mergeNames.Add("Header_Count");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_NumberOfReadings)); 
            mergeNames.Add("Header_MinValue");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Min));
            mergeNames.Add("Header_Mean");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Mean));
            mergeNames.Add("Header_Max");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Max));
            mergeNames.Add("Header_SD");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStandardDeviation));
            mergeNames.Add("Header_Quartile25");
            // The quartile headers are built here and not looked up. The number is formatted in
            // the current culture and the culture's percent symbol is appended, for example 25%,
            // so cultures with a different percent symbol get that symbol instead.
            mergeValues.Add(Convert.ToString(25, CultureInfo.CurrentCulture) + NumberFormatInfo.CurrentInfo.PercentSymbol);
            mergeNames.Add("Header_Median");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Median));
            mergeNames.Add("Header_Quartile75");
            // This is the same construction as the 25 quartile header, giving for example 75%.
            mergeValues.Add(Convert.ToString(75, CultureInfo.CurrentCulture) + NumberFormatInfo.CurrentInfo.PercentSymbol);
            mergeNames.Add("Header_IQR");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfInterQuartileRange));
            mergeNames.Add("Header_EstimatedStandardDeviation");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfEstimatedStandardDeviation));
            mergeNames.Add("Header_SEOfMean");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStandardErrorOfMean));
            mergeNames.Add("Header_PercentCoVar");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfPercentageCoefficientOfVariation));
            mergeNames.Add("ChangeColumnHeader");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_ChangeColumnHeader));
            mergeNames.Add("Comment");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Comment));
            // The report-title entries give each report type its localized heading. Some titles
            // are taken from MainWindow or Common resource keys instead of keys named after the
            // report.
            mergeNames.Add("PatternReportTitle");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_PatternReportTitle));
            mergeNames.Add("DailyStatsReportTitle");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.MainWindow_DailyStatistics));
            mergeNames.Add("GlucoseTrendReportTitle");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseTrend));
            mergeNames.Add("HourlyStatsReportTitle");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.MainWindow_ModalDayStatistics));
            mergeNames.Add("HourlyTrendReportTitle");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.MainWindow_ModalDayTrend));
            mergeNames.Add("SuccessReportTitle");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_MySuccessReportHeader));
            mergeNames.Add("DistributionReportTitle");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseDistribution));

            // The pattern-report entries are appended last, to the same list instances. Their
            // positions therefore follow all the entries above, and both lists must already exist
            // when this call is made.
            DoAddPatternReportMergeFields(mergeNames, mergeValues);
        }

        /// <summary>
        /// Appends localized pattern-report text, one name and one value for each entry, to the
        /// lists it is given. It is static and reads only resources, so it does not depend on the
        /// patient or on any window state. Both lists must be non-null and already the same length
        /// if the pairing is to hold.
        /// </summary>
        private static void DoAddPatternReportMergeFields(List<string> mergeNames, List<string> mergeValues)
        {
            // The first four entries are headings for low and high readings during the night and
            // during the day.
            mergeNames.Add("NighttimeLows");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_NighttimeLows));

            mergeNames.Add("DaytimeLows");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_DaytimeLows));

            mergeNames.Add("NighttimeHighs");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_NighttimeHighs));

            mergeNames.Add("DaytimeHighs");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_DaytimeHighs));

            // The summary heading and the Consider entries below are advisory text blocks that a
            // template can place under the pattern findings.
            mergeNames.Add("PatternInsightsSummary");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_PatternInsightsSummary));

            mergeNames.Add("SomePossibleConsiderations");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_SomePossibleConsiderations));

            mergeNames.Add("SeeGraphAboveFootnote");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_SeeGraphAboveFootnote));

            mergeNames.Add("ConsiderOvernightBasal");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderOvernightBasal));

            // This entry uses a separate resource key from ConsiderOvernightBasal above, so the
            // night-time-highs wording can differ from the general wording.
            mergeNames.Add("ConsiderOvernightBasal_NTH");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderOvernightBasal_NighttimeHighs));

            mergeNames.Add("ConsiderEveningExercise");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderEveningExercise));

            mergeNames.Add("ConsiderDinnerInsulin");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderDinnerInsulin));

            mergeNames.Add("ConsiderBasalAdjustment");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderBasalAdjustment));

            mergeNames.Add("ConsiderMealTimeInsulin");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderMealTimeInsulin));

            mergeNames.Add("ConsiderCarbCounting");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderCarbCounting));

            mergeNames.Add("ConsiderEffectsOfActivities");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderEffectsOfActivities));

            mergeNames.Add("ConsiderDelayedAbsorption");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderDelayedAbsorption));

            mergeNames.Add("ConsiderBedtimeHigh");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderBedtimeHigh));

            mergeNames.Add("ConsiderTimingOfInsulin");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderTimingOfInsulin));

            mergeNames.Add("ConsiderMealTimeCorrection");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_ConsiderMealTimeCorrection));

            // The rest of the entries are the interpretation heading and statistic captions used
            // by the pattern report's summary table.
            mergeNames.Add("Interpretation");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_Interpretation));

            // The name CalsPerDay is filled from the PatternReport_CalibrationsPerDay key.
            mergeNames.Add("CalsPerDay");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_CalibrationsPerDay));

            mergeNames.Add("AvgGlucLbl");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_AverageGlucose));

            mergeNames.Add("Statistics");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.PatternReport_Statistics));

            // The target-range caption comes from a MainWindow resource key, not a PatternReport
            // key, so changing that key's text also changes it wherever the main window shows it.
            mergeNames.Add("TrgtRngLbl");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.MainWindow_TargetRange));

            mergeNames.Add("Nighttime");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Nighttime));

            mergeNames.Add("StdDevLbl");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_StandardDeviation));

            // SensorUsage is the last pair added. After this call returns, both lists hold the
            // same number of entries, and the caller receives them through the out parameters of
            // DoCreateQuickPrintMergeFields.
            mergeNames.Add("SensorUsage");
            mergeValues.Add(Program.ResourceLookup(ResourceKeyTypes.MainWindow_SensorUsage));
        }

        #endregion
    }
}
