namespace Pridanor.Common
{
    /// <summary>
    /// Static class to encapsulate all context information during an application run.
    /// </summary>
    public static class ProgramContext
    {
        private static IProgramContext m_programContext;

        /// <summary>
        /// Gets or sets the current program context.
        /// </summary>
        /// <value>
        /// The current program context.
        /// </value>
        public static IProgramContext Current
        {
            get
            {
                return m_programContext;
            }

            set
            {
                m_programContext = value;
            }
        }

        /// <summary>
        /// Tries to perform a resource lookup (in the event of a resource not being found, its fallback value is returned.).
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <param name="args">The format arguments.</param>
        /// <returns>The resource found, basing on the key, or the fallback value if not found.</returns>
        public static string TryResourceLookup(string resourceKey, string fallbackValue, params object[] args)
        {
            string lookupValue = fallbackValue;

            if (Current != null)
            {
                try
                {
                    lookupValue = Current.ResourceLookup(resourceKey, args);
                }
                catch
                {
                }
            }

            return lookupValue;
        }
    }
}
