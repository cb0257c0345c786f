/*
 * Holds the format strings for failed parameter checks: each takes the parameter name as {0}, the
 * length and date messages add the limit as {1}, and the date messages add the given value as {2}.
 */
namespace Pridanor.Common
{
    /// <summary>
    /// Messages of the parameter checks in WebServiceTools; {0} is the parameter name.
    /// </summary>
    public static class DefaultLocale
    {
        public const string InvalidParameterMessage = "Parameter '{0}' is invalid.";
        public const string InvalidStringParameterMessage = "Parameter '{0}' must not be null or empty.";
        public const string InvalidStringNullParameterMessage = "Parameter '{0}' must not be null.";
        /// <summary>
        /// Same text as the null-string message; an empty sequence has its own message on the next
        /// line.
        /// </summary>
        public const string InvalidEnumerableParameterMessage = "Parameter '{0}' must not be null.";
        public const string InvalidEnumerableEmptyParameterMessage = "Parameter '{0}' must not be empty.";
        public const string InvalidIntParameterMessage = "Parameter '{0}' is out of range.";
        public const string InvalidParameterLengthMinimum = "Parameter '{0}' must be at least {1} long.";
        public const string InvalidParameterLengthMaximum = "Parameter '{0}' must be at most {1} long.";
        public const string InvalidDateParameterMinimum = "Parameter '{0}' must not be before {1} (was {2}).";
        public const string InvalidDateParameterMaximum = "Parameter '{0}' must not be after {1} (was {2}).";
    }
}
