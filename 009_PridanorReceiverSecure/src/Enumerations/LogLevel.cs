/*
 * Orders log levels as int values from None at 0 up to Debug at 4, so a level can be compared with
 * a threshold by number.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum LogLevel
    {
        None = 0,
        Error = 1,
        Warnings = 2,
        Information = 3,
        Debug = 4
    }

    #endregion
}

#pragma warning restore 1591
