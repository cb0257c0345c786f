using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pridanor.Common
{
    public static class StringUtils
    {
        /// <summary>
        /// True when the name is not empty and holds no character that a file name cannot hold.
        /// </summary>
        public static bool IsNameValidFileName(string name)
        {
            return !string.IsNullOrEmpty(name) && (name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
        }

        /// <summary>
        /// Replaces each character that a file name cannot hold with '_'.
        /// </summary>
        public static string EnsureValidFileName(string name)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// True when no name of the list equals the name, ignoring case.
        /// </summary>
        public static bool IsUniqueName(string name, IEnumerable<string> existingNames)
        {
            return !existingNames.Any(item => string.Equals(item, name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// A name for a copy that no existing name holds: "Name (2)", "Name (3)", ...
        /// </summary>
        public static string UniqueCopyOfName(string name, IEnumerable<string> existingNames)
        {
            string copyName = name;
            for (int number = 2; !IsUniqueName(copyName, existingNames); ++number)
            {
                copyName = string.Format("{0} ({1})", name, number);
            }
            return copyName;
        }
    }
}
