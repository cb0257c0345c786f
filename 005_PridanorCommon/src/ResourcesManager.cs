/*
 * Loads every Culture element of a resources dictionary into a per-culture key-to-text table at
 * construction, then picks the fallback culture and the current culture. Lookups use only those
 * tables. A requested culture is first mapped to a supported one: exact name, then same language,
 * then the fallback. The enum T supplies typed keys whose member names are the entry keys, and
 * optional validation checks that each culture defines all of them. The XML is read only in the
 * constructor, so later edits to ResourcesDictionary are not seen by lookups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Pridanor.Common
{
    /// <summary>
    /// Looks up localized strings in a resources dictionary of this form:
    /// <code>
    /// &lt;ResourcesDictionary defaultCulture="en-US" allowUserOverrides="false"&gt;
    ///   &lt;Culture name="en-US"&gt;
    ///     &lt;Entry key="Common_OK"&gt;OK&lt;/Entry&gt;
    ///   &lt;/Culture&gt;
    /// &lt;/ResourcesDictionary&gt;
    /// </code>
    /// A key missing in the requested culture is looked up in the fallback culture; a key missing there
    /// too gives the key itself.
    /// </summary>
    public class ResourcesManager<T> : IResourcesManager<T>
    {
        /// <summary>
        /// Maps a culture name to that culture's key-to-text table; culture names compare ignoring
        /// case, while keys inside a table compare exactly (default comparer).
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> m_entries = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly bool m_trace;

        public ResourcesManager(XmlElement resourcesDictionary, bool validate = false, bool trace = false, CultureInfo culture = null)
        {
            ResourcesDictionary = resourcesDictionary;
            SupportedCultures = new List<CultureInfo>();
            m_trace = trace;

            // Only direct Culture children are read; a repeated culture name replaces the earlier
            // table in m_entries but adds a second SupportedCultures item.
            foreach (XmlElement xCulture in resourcesDictionary.SelectNodes("Culture"))
            {
                CultureInfo supported = new CultureInfo(xCulture.GetAttribute("name"));
                Dictionary<string, string> entries = new Dictionary<string, string>();
                foreach (XmlElement xEntry in xCulture.SelectNodes("Entry"))
                {
                    // A repeated key keeps the text of its last Entry.
                    entries[xEntry.GetAttribute("key")] = xEntry.InnerText;
                }
                SupportedCultures.Add(supported);
                m_entries[supported.Name] = entries;
            }

            string defaultCulture = resourcesDictionary.GetAttribute("defaultCulture");
            // When defaultCulture is set it must name a loaded culture, or First throws
            // InvalidOperationException; without it the first Culture element is the fallback, and
            // a dictionary with no cultures throws here too.
            DefaultFallbackCulture = defaultCulture.Length > 0 ? SupportedCultures.First(c => c.Name.Equals(defaultCulture, StringComparison.OrdinalIgnoreCase)) : SupportedCultures.First();
            // Only the exact lowercase text "true" enables overrides; "True" or "1" does not.
            IsUserOverridesAllowed = resourcesDictionary.GetAttribute("allowUserOverrides") == "true";

            // Compares each enum name of T with the keys of every culture; e.g. enum {Common_OK,
            // Common_Cancel} against a culture holding only Common_OK throws, naming Common_Cancel
            // and that culture.
            if (validate)
            {
                foreach (CultureInfo supported in SupportedCultures)
                {
                    string missing = Enum.GetNames(typeof(T)).FirstOrDefault(k => !m_entries[supported.Name].ContainsKey(k));
                    if (missing != null)
                    {
                        throw new PridaNorException(string.Format("Resource key '{0}' is missing for culture '{1}'.", missing, supported.Name));
                    }
                }
            }

            // Runs last so the fallback culture is already set for mapping; because the culture is
            // mapped, CurrentCulture is always one of SupportedCultures.
            ChangeCulture(culture ?? DefaultFallbackCulture);
        }

        public XmlElement ResourcesDictionary { get; private set; }

        public List<CultureInfo> SupportedCultures { get; private set; }

        public CultureInfo DefaultFallbackCulture { get; private set; }

        public bool IsUserOverridesAllowed { get; private set; }

        public CultureInfo CurrentCulture { get; private set; }

        public CultureInfo CurrentUICulture { get; private set; }

        public List<string> ResourceKeys(bool enumDefinedOnly = false)
        {
            // Keys come from the fallback culture's table only, so keys defined solely in other
            // cultures are not listed.
            IEnumerable<string> keys = m_entries[DefaultFallbackCulture.Name].Keys;
            if (enumDefinedOnly)
            {
                // Enum.IsDefined with a string compares names case-sensitively, and throws
                // ArgumentException when T is not an enum.
                keys = keys.Where(k => Enum.IsDefined(typeof(T), k));
            }
            return keys.ToList();
        }

        public bool IsSupportedCulture(CultureInfo culture)
        {
            // Compares by name ignoring case, so "EN-us" matches a loaded "en-US"; a culture that
            // only shares the language is not counted here (see GetMappedCultureEntry).
            return culture != null && m_entries.ContainsKey(culture.Name);
        }

        public bool IsSupportedCulture(string cultureName)
        {
            return cultureName != null && m_entries.ContainsKey(cultureName);
        }

        public CultureInfo GetMappedCulture(CultureInfo culture)
        {
            return GetMappedCultureEntry(culture).Target;
        }

        public CultureInfo GetMappedCulture(string cultureName)
        {
            return GetMappedCulture(new CultureInfo(cultureName));
        }

        /// <summary>
        /// Exact when the culture itself is supported, Neutral when a supported culture has its language,
        /// else Default with the fallback culture.
        /// </summary>
        public MappedCultureEntry GetMappedCultureEntry(CultureInfo culture)
        {
            // E.g. with en-US and de-DE loaded, en-US maps Exact, en-GB maps Neutral to en-US, and
            // fr-FR maps Default to the fallback culture.
            CultureInfo target = SupportedCultures.FirstOrDefault(c => c.Name.Equals(culture.Name, StringComparison.OrdinalIgnoreCase));
            if (target != null)
            {
                return new MappedCultureEntry(culture, target, MappedCultureEntry.CultureMapType.Exact);
            }

            // The first loaded culture with the same two-letter language wins, so the order of
            // Culture elements decides among several.
            target = SupportedCultures.FirstOrDefault(c => c.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName);
            if (target != null)
            {
                return new MappedCultureEntry(culture, target, MappedCultureEntry.CultureMapType.Neutral);
            }

            return new MappedCultureEntry(culture, DefaultFallbackCulture, MappedCultureEntry.CultureMapType.Default);
        }

        public void ChangeCulture(CultureInfo culture)
        {
            CurrentCulture = GetMappedCulture(culture);
            // The UI culture is set to the same mapped culture; in this class the two never
            // differ.
            CurrentUICulture = CurrentCulture;
        }

        public string Lookup(T resourceKey)
        {
            // Typed keys use the enum member's name, so renaming a member needs a matching change
            // to the Entry key.
            return Lookup(resourceKey.ToString(), CurrentCulture);
        }

        public string Lookup(T resourceKey, params object[] args)
        {
            return Lookup(resourceKey.ToString(), CurrentCulture, args);
        }

        public string Lookup(T resourceKey, CultureInfo culture)
        {
            return Lookup(resourceKey.ToString(), culture);
        }

        public string Lookup(T resourceKey, CultureInfo culture, params object[] args)
        {
            return Lookup(resourceKey.ToString(), culture, args);
        }

        public string Lookup(string resourceKey)
        {
            return Lookup(resourceKey, CurrentCulture);
        }

        public string Lookup(string resourceKey, params object[] args)
        {
            return Lookup(resourceKey, CurrentCulture, args);
        }

        public string Lookup(string resourceKey, CultureInfo culture)
        {
            // Looks in the mapped culture's table, then in the fallback's; e.g. de-AT mapped to
            // de-DE without the key gets the fallback text, and a key missing in both returns the
            // key string itself.
            CultureInfo target = GetMappedCulture(culture);
            string value;
            if (m_entries[target.Name].TryGetValue(resourceKey, out value) || m_entries[DefaultFallbackCulture.Name].TryGetValue(resourceKey, out value))
            {
                return value;
            }

            if (m_trace)
            {
                Trace.WriteLine(string.Format("Resource key '{0}' not found for culture '{1}'.", resourceKey, target.Name));
            }
            return resourceKey;
        }

        public string Lookup(string resourceKey, CultureInfo culture, params object[] args)
        {
            // Formats with the requested culture rather than the mapped one; a text whose braces
            // are not valid format items throws FormatException.
            return string.Format(culture, Lookup(resourceKey, culture), args);
        }
    }
}
