using System;

namespace Pridanor.Common
{
    public static partial class CommonTools
    {
        /// <summary>
        /// Gives a Guid in its registry form, e.g. {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
        /// </summary>
        public static string ConvertToString(this Guid id)
        {
            return id.ToString("B").ToUpperInvariant();
        }
    }
}
