/*
 * Declares managed forms of Windows security-token types: impersonation levels, elevation type, a
 * SID pointer with attribute flags, the mandatory integrity label and the elevated flag.
 */
using System;
using System.Security.Principal;

namespace CSUACSelfElevation
{
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    internal enum TOKEN_ELEVATION_TYPE
    {
        /// <summary>
        /// Numbering starts at 1, so the three elevation types are 1, 2 and 3 and zero matches none
        /// of them.
        /// </summary>
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }

    internal struct SID_AND_ATTRIBUTES
    {
        public IntPtr Sid;
        public uint Attributes;
    }

    internal struct TOKEN_MANDATORY_LABEL
    {
        public SID_AND_ATTRIBUTES Label;
    }

    internal struct TOKEN_ELEVATION
    {
        public int TokenIsElevated;
    }
}
