/*
 * Exception kinds numbered from None = 0 upward; the sixteen member names match the first sixteen
 * CommonErrorKeys strings in the same order.
 */
namespace Pridanor.Common
{
    public enum ExceptionType
    {
        None                    = 0,
        Unknown,
        Database,
        System,
        Security,
        ObjectNotFound,
        SessionNotValid,
        NotPrivileged,
        NameAlreadyExists,
        TimedOut,
        InvalidArgument,
        InvalidDigitalSignature,
        ObjectAlreadyExists,
        InvalidPassword,
        InvalidState,
        SingleSignOn
    }
}
