/*
 * Names the two image kinds in one byte: 0 for the application and 1 for the resource image.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum ImageID : byte
    {
        Application = 0,
        ResourceImage = 1,
    }

    #endregion
}

#pragma warning restore 1591
