/*
 * Declares two one-byte enumerations, the LCD display colors and the LCD panel types, each
 * numbered from zero without gaps and each marked Obsolete.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum LcdDisplayColor : byte
    {
        Red = 0,
        Green = 1,
        Blue = 2,
        White = 3,
        Black = 4
    }

    /// <summary>
    /// LcdType shares this file but is a separate type that raises its own warning when used.
    /// </summary>
    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum LcdType : byte
    {
        Orient = 0,
        LXOpto = 1,
        Jhd = 2,
        Tianma = 3
    }

    #endregion
}

#pragma warning restore 1591
