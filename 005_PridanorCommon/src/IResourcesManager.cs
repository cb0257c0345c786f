/*
 * Contract for localized resource lookup keyed either by T or by a raw string. Each key kind has
 * four Lookup shapes: plain, with format arguments, for an explicit culture, and with both.
 * Culture handling covers a supported list, a default fallback, mapping a requested culture or
 * name to a supported one, and a current culture that ChangeCulture replaces.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Pridanor.Common
{
    public interface IResourcesManager<T>
    {
        /// <summary>
        /// The resource data is exposed as an XmlElement rather than as typed entries.
        /// </summary>
        XmlElement              ResourcesDictionary         { get; }

        List<CultureInfo>       SupportedCultures           { get; }
        /// <summary>
        /// With enumDefinedOnly left at its default of false, keys not defined by T may be included
        /// as well.
        /// </summary>
        List<string>            ResourceKeys(bool enumDefinedOnly = false);
        CultureInfo             DefaultFallbackCulture      { get; }
        /// <summary>
        /// Reports whether user overrides of resource values are allowed.
        /// </summary>
        bool                    IsUserOverridesAllowed      { get; }

        bool                    IsSupportedCulture(CultureInfo culture);
        bool                    IsSupportedCulture(string cultureName);
        CultureInfo             GetMappedCulture(CultureInfo culture);
        CultureInfo             GetMappedCulture(string cultureName);
        /// <summary>
        /// Returns the full mapping entry as a MappedCultureEntry, where GetMappedCulture returns
        /// only the culture.
        /// </summary>
        MappedCultureEntry      GetMappedCultureEntry(CultureInfo culture);

        CultureInfo             CurrentCulture              { get; }
        CultureInfo             CurrentUICulture            { get; }

        void                    ChangeCulture(CultureInfo culture);

        // Overloaded lookup functions
        string Lookup(T resourceKey);
        string Lookup(T resourceKey, params object[] args);
        string Lookup(T resourceKey, CultureInfo culture);
        string Lookup(T resourceKey, CultureInfo culture, params object[] args);
        string Lookup(string resourceKey);
        string Lookup(string resourceKey, params object[] args);
        string Lookup(string resourceKey, CultureInfo culture);
        string Lookup(string resourceKey, CultureInfo culture, params object[] args);
    }
}
