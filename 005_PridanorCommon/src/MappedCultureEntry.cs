/*
 * Pairs a source culture with a target culture and records, through CultureMapType, what kind of
 * match links them. All three values are set once by the constructor, and the setters are private,
 * so an entry cannot be changed afterwards.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Pridanor.Common
{
    public class MappedCultureEntry
    {
        #region Private Fields

        private CultureInfo source;
        private CultureInfo target;
        private CultureMapType match;

        #endregion

        #region Public Properties

        public CultureInfo Source
        {
            get { return source; }
            private set { source = value; }
        }

        public CultureInfo Target
        {
            get { return target; }
            private set { target = value; }
        }

        public CultureMapType Match
        {
            get { return match; }
            private set { match = value; }
        }

        #endregion

        #region Public Methods

        public MappedCultureEntry(CultureInfo source, CultureInfo target, CultureMapType match)
        {
            Source = source;
            Target = target;
            Match = match;
        }

        #endregion

        #region Public Enums

        /// <summary>
        /// Unknown is 0, so it is the value a CultureMapType field holds before anything is
        /// assigned to it.
        /// </summary>
        public enum CultureMapType
        {
            Unknown = 0,
            Exact   = 1,
            Neutral = 2,
            Default = 3
        }

        #endregion
    }
}
