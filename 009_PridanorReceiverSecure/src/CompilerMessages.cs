/*
 * Holds the warning text that Obsolete attributes attach to hard-coded enumerations.
 */
namespace Pridanor.Receiver.Secure
{
    internal static class CompilerMessages
    {
        internal const string ObsoleteEnum = "Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.";
    }
}
