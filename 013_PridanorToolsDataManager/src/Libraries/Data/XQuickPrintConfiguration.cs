/*
 * Keeps a Quick Print preset as one XML element, each property reading or writing the attribute of
 * the same name through XObject's GetAttribute and SetAttribute, so nothing is cached in this
 * class. A new preset gets a fresh Id and the current time, while one built on an existing element
 * keeps whatever that element holds. The four day-of-week lists are stored as comma-joined enum
 * names and parsed back by DoGetDaysOfWeek, which turns a missing attribute into every DaysOfWeek
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A Quick Print preset (1 - 3): which reports to print, each with its number of days and days of the
    /// week. Kept in the application settings' QuickPrintConfigurations. (In this assembly, not in
    /// Pridanor.Common.Data's, because its SuccessChartPeriodOption is the program's own enum.)
    /// </summary>
    public partial class XQuickPrintConfiguration : XObject
    {
        /// <summary>
        /// Element name given to the base constructor when a new preset is created.
        /// </summary>
        public const string Tag = "QuickPrintConfiguration";

        /// <summary>
        /// Uses a new XmlDocument of its own as owner; pass the settings document to the other
        /// constructor when the element is to be added to that document.
        /// </summary>
        public XQuickPrintConfiguration() : this(new XmlDocument())
        {
        }

        public XQuickPrintConfiguration(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
            // Only newly created presets get these two values, and no setter in this class renews
            // DateModified afterwards.
            this.Id = Guid.NewGuid();
            this.DateModified = DateTimeOffset.Now;
        }

        /// <summary>
        /// Wraps an existing element; no attribute is assigned here, so Id, DateModified and every
        /// other value are those the element already holds.
        /// </summary>
        public XQuickPrintConfiguration(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// Stored as given: no range is checked in this class.
        /// </summary>
        public int ConfigurationNumber
        {
            get { return GetAttribute<int>("ConfigurationNumber"); }
            set { SetAttribute("ConfigurationNumber", value); }
        }

        public string Name
        {
            get { return GetAttribute<string>("Name"); }
            set { SetAttribute("Name", value); }
        }

        public DateTimeOffset DateModified
        {
            get { return GetAttribute<DateTimeOffset>("DateModified"); }
            set { SetAttribute("DateModified", value); }
        }

        public bool IsIncludePatternReport
        {
            get { return GetAttribute<bool>("IsIncludePatternReport"); }
            set { SetAttribute("IsIncludePatternReport", value); }
        }

        public bool IsIncludeGlucoseTrend
        {
            get { return GetAttribute<bool>("IsIncludeGlucoseTrend"); }
            set { SetAttribute("IsIncludeGlucoseTrend", value); }
        }

        public bool IsIncludeGlucoseTrendStrip
        {
            get { return GetAttribute<bool>("IsIncludeGlucoseTrendStrip"); }
            set { SetAttribute("IsIncludeGlucoseTrendStrip", value); }
        }

        public bool IsIncludeHourlyStats
        {
            get { return GetAttribute<bool>("IsIncludeHourlyStats"); }
            set { SetAttribute("IsIncludeHourlyStats", value); }
        }

        public bool IsIncludeHourlyTrend
        {
            get { return GetAttribute<bool>("IsIncludeHourlyTrend"); }
            set { SetAttribute("IsIncludeHourlyTrend", value); }
        }

        public bool IsIncludeDistribution
        {
            get { return GetAttribute<bool>("IsIncludeDistribution"); }
            set { SetAttribute("IsIncludeDistribution", value); }
        }

        public bool IsIncludeDailyStats
        {
            get { return GetAttribute<bool>("IsIncludeDailyStats"); }
            set { SetAttribute("IsIncludeDailyStats", value); }
        }

        public bool IsIncludeSuccessReport
        {
            get { return GetAttribute<bool>("IsIncludeSuccessReport"); }
            set { SetAttribute("IsIncludeSuccessReport", value); }
        }

        public bool IsDailyStatsDisplayEmptyDays
        {
            get { return GetAttribute<bool>("IsDailyStatsDisplayEmptyDays"); }
            set { SetAttribute("IsDailyStatsDisplayEmptyDays", value); }
        }

        public bool IsDailyStatsDisplayPieCharts
        {
            get { return GetAttribute<bool>("IsDailyStatsDisplayPieCharts"); }
            set { SetAttribute("IsDailyStatsDisplayPieCharts", value); }
        }

        public bool IsIgnoreDisplayTimeAdjustments
        {
            get { return GetAttribute<bool>("IsIgnoreDisplayTimeAdjustments"); }
            set { SetAttribute("IsIgnoreDisplayTimeAdjustments", value); }
        }

        public bool IsIgnoreDisplayTimeAdjustmentsForStrips
        {
            get { return GetAttribute<bool>("IsIgnoreDisplayTimeAdjustmentsForStrips"); }
            set { SetAttribute("IsIgnoreDisplayTimeAdjustmentsForStrips", value); }
        }

        public int PatternReportViewSize
        {
            get { return GetAttribute<int>("PatternReportViewSize"); }
            set { SetAttribute("PatternReportViewSize", value); }
        }

        public int GlucoseTrendViewSize
        {
            get { return GetAttribute<int>("GlucoseTrendViewSize"); }
            set { SetAttribute("GlucoseTrendViewSize", value); }
        }

        public int GlucoseTrendStripViewSize
        {
            get { return GetAttribute<int>("GlucoseTrendStripViewSize"); }
            set { SetAttribute("GlucoseTrendStripViewSize", value); }
        }

        public int HourlyStatsViewSize
        {
            get { return GetAttribute<int>("HourlyStatsViewSize"); }
            set { SetAttribute("HourlyStatsViewSize", value); }
        }

        public int HourlyTrendViewSize
        {
            get { return GetAttribute<int>("HourlyTrendViewSize"); }
            set { SetAttribute("HourlyTrendViewSize", value); }
        }

        public int DistributionViewSize
        {
            get { return GetAttribute<int>("DistributionViewSize"); }
            set { SetAttribute("DistributionViewSize", value); }
        }

        public int DailyStatsViewSize
        {
            get { return GetAttribute<int>("DailyStatsViewSize"); }
            set { SetAttribute("DailyStatsViewSize", value); }
        }

        /// <summary>
        /// Stored apart from HourlyStatsDaysOfTheWeek: nothing in this class keeps the list to one
        /// day when this is false, and the same holds for the other three flag and list pairs
        /// below.
        /// </summary>
        public bool HourlyStatsDaysOfTheWeekIsMultipleSelect
        {
            get { return GetAttribute<bool>("HourlyStatsDaysOfTheWeekIsMultipleSelect"); }
            set { SetAttribute("HourlyStatsDaysOfTheWeekIsMultipleSelect", value); }
        }

        /// <summary>
        /// All days of the week unless set.
        /// </summary>
        public List<DaysOfWeek> HourlyStatsDaysOfTheWeek
        {
            get { return DoGetDaysOfWeek("HourlyStatsDaysOfTheWeek"); }
            // Stores the values joined by commas, each written as its enum name, e.g. two values A
            // and B give "A,B"; an empty list stores an empty attribute, which reads back as an
            // empty list rather than all days, and a null list makes string.Join throw.
            set { SetAttribute("HourlyStatsDaysOfTheWeek", string.Join(",", value)); }
        }

        public bool HourlyTrendDaysOfTheWeekIsMultipleSelect
        {
            get { return GetAttribute<bool>("HourlyTrendDaysOfTheWeekIsMultipleSelect"); }
            set { SetAttribute("HourlyTrendDaysOfTheWeekIsMultipleSelect", value); }
        }

        /// <summary>
        /// All days of the week unless set.
        /// </summary>
        public List<DaysOfWeek> HourlyTrendDaysOfTheWeek
        {
            get { return DoGetDaysOfWeek("HourlyTrendDaysOfTheWeek"); }
            set { SetAttribute("HourlyTrendDaysOfTheWeek", string.Join(",", value)); }
        }

        public bool DistributionDaysOfTheWeekIsMultipleSelect
        {
            get { return GetAttribute<bool>("DistributionDaysOfTheWeekIsMultipleSelect"); }
            set { SetAttribute("DistributionDaysOfTheWeekIsMultipleSelect", value); }
        }

        /// <summary>
        /// All days of the week unless set.
        /// </summary>
        public List<DaysOfWeek> DistributionDaysOfTheWeek
        {
            get { return DoGetDaysOfWeek("DistributionDaysOfTheWeek"); }
            set { SetAttribute("DistributionDaysOfTheWeek", string.Join(",", value)); }
        }

        public bool DailyStatsDaysOfTheWeekIsMultipleSelect
        {
            get { return GetAttribute<bool>("DailyStatsDaysOfTheWeekIsMultipleSelect"); }
            set { SetAttribute("DailyStatsDaysOfTheWeekIsMultipleSelect", value); }
        }

        /// <summary>
        /// All days of the week unless set.
        /// </summary>
        public List<DaysOfWeek> DailyStatsDaysOfTheWeek
        {
            get { return DoGetDaysOfWeek("DailyStatsDaysOfTheWeek"); }
            set { SetAttribute("DailyStatsDaysOfTheWeek", string.Join(",", value)); }
        }

        /// <summary>
        /// Backs the four day lists: an absent attribute means every day and a present one is
        /// parsed entry by entry, so each call builds a new list and changing the returned list
        /// does not change the preset until it is assigned back.
        /// </summary>
        private List<DaysOfWeek> DoGetDaysOfWeek(string name)
        {
            if (!HasAttribute(name))
            {
                // Every value DaysOfWeek declares, in the order Enum.GetValues returns them,
                // sorted by their numeric value.
                return Enum.GetValues(typeof(DaysOfWeek)).Cast<DaysOfWeek>().ToList();
            }
            // Splits on commas and drops empty entries, so "A,,B" gives [A, B] and "" an empty
            // list; each entry goes through Enum.Parse, which throws for a name DaysOfWeek does
            // not have and compares names case-sensitively.
            return GetAttribute(name).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(item => (DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), item)).ToList();
        }
    }
}
