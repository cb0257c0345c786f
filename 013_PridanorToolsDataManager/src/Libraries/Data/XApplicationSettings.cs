/*
 * Typed view over the Data Manager's "ApplicationSettings" XML element. Each property reads or
 * writes one attribute or child element of the wrapped node, so changes land directly in the XML.
 * The parameterless constructor starts a fresh set with version "1", a new Id, both timestamps set
 * to now, and default patient display options. The XmlElement constructor wraps settings already
 * loaded. A few getters supply a default when the attribute is absent (font size 12,
 * "ImageAndText" tabs, en-US culture).
 */
using System;
using System.Globalization;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// The Data Manager's settings: the "ApplicationSettings" section of its configuration file (display
    /// options, glucose ranges, Quick Print presets, patient display options). Version "1".
    /// </summary>
    public class XApplicationSettings : XObject
    {
        public const string Tag = "ApplicationSettings";

        private const double DefaultApplicationFontSize = 12.0;

        public XApplicationSettings() : base(Tag)
        {
            this.Version = "1";
            this.Id = Guid.NewGuid();
            this.DateCreated = DateTimeOffset.Now;
            // Both timestamps start equal, and no setter in this class updates DateModified; the
            // caller has to change it.
            this.DateModified = this.DateCreated;
            this.PatientDisplayOptions = new XPatientDisplayOptions();
        }

        public XApplicationSettings(XmlElement element) : base(element)
        {
        }

        public string Version
        {
            get { return GetAttribute<string>("Version"); }
            set { SetAttribute("Version", value); }
        }

        public DateTimeOffset DateCreated
        {
            get { return GetAttribute<DateTimeOffset>("DateCreated"); }
            set { SetAttribute("DateCreated", value); }
        }

        public DateTimeOffset DateModified
        {
            get { return GetAttribute<DateTimeOffset>("DateModified"); }
            set { SetAttribute("DateModified", value); }
        }

        public double ApplicationFontSize
        {
            // The default applies only on reading and nothing is written, so a file without the
            // attribute keeps following the default until it is set.
            get { return HasAttribute("ApplicationFontSize") ? GetAttribute<double>("ApplicationFontSize") : DefaultApplicationFontSize; }
            set { SetAttribute("ApplicationFontSize", value); }
        }

        /// <summary>
        /// "ImageAndText" (when not set), "ImageOnly" or "TextOnly".
        /// </summary>
        public string ApplicationTabAppearance
        {
            // As with the font size, the default is not stored; any string can be set, and the
            // getter returns it as it is.
            get { return HasAttribute("ApplicationTabAppearance") ? GetAttribute<string>("ApplicationTabAppearance") : "ImageAndText"; }
            set { SetAttribute("ApplicationTabAppearance", value); }
        }

        public string DefaultChartAfterDownload
        {
            get { return GetAttribute<string>("DefaultChartAfterDownload"); }
            set { SetAttribute("DefaultChartAfterDownload", value); }
        }

        public string DefaultCultureName
        {
            get { return GetAttribute<string>("DefaultCultureName"); }
            set { SetAttribute("DefaultCultureName", value); }
        }

        /// <summary>
        /// The culture of DefaultCultureName, en-US when none is set.
        /// </summary>
        public CultureInfo DefaultCulture
        {
            // A new CultureInfo is built on each read; a name that is not a known culture makes
            // CultureInfo throw CultureNotFoundException here.
            get { return new CultureInfo(string.IsNullOrEmpty(this.DefaultCultureName) ? "en-US" : this.DefaultCultureName); }
            // Only the culture's name is kept, for example "fr-FR", not the culture object.
            set { this.DefaultCultureName = value.Name; }
        }

        public bool IsDisplayMMolUnits
        {
            get { return GetAttribute<bool>("IsDisplayMMolUnits"); }
            set { SetAttribute("IsDisplayMMolUnits", value); }
        }

        public bool IsDisplayWebPortal
        {
            get { return GetAttribute<bool>("IsDisplayWebPortal"); }
            set { SetAttribute("IsDisplayWebPortal", value); }
        }

        public bool IsPatientDataExportFormatXml
        {
            get { return GetAttribute<bool>("IsPatientDataExportFormatXml"); }
            set { SetAttribute("IsPatientDataExportFormatXml", value); }
        }

        public bool IsAutoLoadPatientAtStartup
        {
            get { return GetAttribute<bool>("IsAutoLoadPatientAtStartup"); }
            set { SetAttribute("IsAutoLoadPatientAtStartup", value); }
        }

        public bool IsPromptForResetAfterDownload
        {
            get { return GetAttribute<bool>("IsPromptForResetAfterDownload"); }
            set { SetAttribute("IsPromptForResetAfterDownload", value); }
        }

        public bool IsForceDisplayOfBlindedData
        {
            get { return GetAttribute<bool>("IsForceDisplayOfBlindedData"); }
            set { SetAttribute("IsForceDisplayOfBlindedData", value); }
        }

        /// <summary>
        /// IsNull when no default target range was saved.
        /// </summary>
        public XGlucoseRange DefaultTargetGlucoseRange
        {
            // The range sits one level down, inside a "DefaultTargetGlucoseRange" wrapper element,
            // which the setter writes through SetContainedChild.
            get { return GetXPathChild<XGlucoseRange>("DefaultTargetGlucoseRange/" + XGlucoseRange.Tag); }
            set { SetContainedChild("DefaultTargetGlucoseRange", value); }
        }

        public XCollection<XGlucoseRange> GlucoseRangeFilters
        {
            get { return GetChild<XCollection<XGlucoseRange>>("GlucoseRangeFilters"); }
            set { SetChild(value); }
        }

        public XCollection<XGlucoseRange> PredefinedTargetGlucoseRanges
        {
            get { return GetChild<XCollection<XGlucoseRange>>("PredefinedTargetGlucoseRanges"); }
            set { SetChild(value); }
        }

        public XCollection<XQuickPrintConfiguration> QuickPrintConfigurations
        {
            get { return GetChild<XCollection<XQuickPrintConfiguration>>("QuickPrintConfigurations"); }
            set { SetChild(value); }
        }

        public XPatientDisplayOptions PatientDisplayOptions
        {
            // The parameterless constructor sets this child, so freshly created settings always
            // have patient display options.
            get { return GetChild<XPatientDisplayOptions>(XPatientDisplayOptions.Tag); }
            set { SetChild(value); }
        }
    }
}
