/*
 * Holds a string value together with an integer Usage that callers may read and change freely.
 */
namespace Pridanor.Common
{
    public class ResourceEntry
    {
        #region Private Fields

        private string value;
        private int usage;

        #endregion

        #region Public Properties

        public string Value
        {
            get { return value; }
            private set { this.value = value; }
        }

        public int Usage
        {
            get { return usage; }
            set { usage = value; }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Returns Value itself, so an entry yields its text wherever it is formatted or
        /// concatenated.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }

        #endregion
    }
}
