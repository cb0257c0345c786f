/*
 * Gathers error key strings as constants so callers name errors without repeating literals. Most
 * keys equal their constant's name, and two format strings build composite keys from a shared
 * prefix or suffix.
 */
namespace Pridanor.Common
{
    public static class CommonErrorKeys
    {
        /// <summary>
        /// None through SingleSignOn spell the ExceptionType member names in the same order, so
        /// ExceptionType.ToString() yields the matching key; from TokenExpired onward there is no
        /// matching ExceptionType member.
        /// </summary>
        public const string None                                = "None";
        public const string Unknown                             = "Unknown";
        public const string Database                            = "Database";
        public const string System                              = "System";
        public const string Security                            = "Security";
        public const string ObjectNotFound                      = "ObjectNotFound";
        public const string SessionNotValid                     = "SessionNotValid";
        public const string NotPrivileged                       = "NotPrivileged";
        public const string NameAlreadyExists                   = "NameAlreadyExists";
        public const string TimedOut                            = "TimedOut";
        public const string InvalidArgument                     = "InvalidArgument";
        public const string InvalidDigitalSignature             = "InvalidDigitalSignature";
        public const string ObjectAlreadyExists                 = "ObjectAlreadyExists";
        public const string InvalidPassword                     = "InvalidPassword";
        public const string InvalidState                        = "InvalidState";
        public const string SingleSignOn                        = "SingleSignOn";
        public const string TokenExpired                        = "TokenExpired";
        public const string InvalidToken                        = "InvalidToken";
        public const string NotConsented                        = "NotConsented";
        public const string NamedValueCreateFailed              = "NamedValueCreateFailed";
        public const string NamedValueReadFailed                = "NamedValueReadFailed";
        public const string NamedValueUpdateFailed              = "NamedValueUpdateFailed";
        public const string NamedValueDeleteFailed              = "NamedValueDeleteFailed";

        /// <summary>
        /// The prefix and suffix feed the two format strings below, so changing either changes
        /// every key those formats build.
        /// </summary>
        public const string DatabaseError_Prefix                = "DatabaseError";
        public const string ObjectNotFound_suffix               = "NotFound";
        /// <summary>
        /// Joining constants keeps this a compile-time constant; string.Format with "Timeout" gives
        /// "DatabaseErrorTimeout".
        /// </summary>
        public const string DatabaseError_FormatString          = DatabaseError_Prefix + "{0}";
        public const string InternalError                       = "InternalError";
        public const string SystemConfigurationError            = "SystemConfigurationError";
        public const string IntegrityCheckFailed                = "IntegrityCheckFailed";
        public const string SessionUserMismatch                 = "SessionUserMismatch";
        public const string ApplicationNotAuthenticated         = "ApplicationNotAuthenticated";
        /// <summary>
        /// Puts the entity name before the suffix: string.Format with "Session" gives
        /// "SessionNotFound". Fixed keys such as SessionIdNotFound have the same shape but are
        /// written out in full, so they do not follow a change to the suffix.
        /// </summary>
        public const string ObjectNotFoundError_FormatString    = "{0}" + ObjectNotFound_suffix;
        public const string AppEnvironmentIdNotFound            = "AppEnvironmentIdNotFound";
        public const string UnknownAppEnvironmentIdNotFound     = "UnknownAppEnvironmentIdNotFound";
        public const string MessageIdNotFound                   = "MessageIdNotFound";
        public const string MessageTranslationIdNotFound        = "MessageTranslationIdNotFound";
        public const string CultureInfoIdNotFound               = "CultureInfoIdNotFound";
        public const string SessionIdNotFound                   = "SessionIdNotFound";
        public const string TraceLogEntryIdNotFound             = "TraceLogEntryIdNotFound";
        public const string WorkQueueItemIdNotFound             = "WorkQueueItemIdNotFound";
        public const string CultureInfoNameNotFound             = "CultureInfoNameNotFound";
        public const string MessageTranslationNotFound          = "MessageTranslationNotFound";
        public const string UnknownAppEnvironmentCreateFailed   = "UnknownAppEnvironmentCreateFailed";
        public const string AccountPasswordIdAlreadyExists      = "AccountPasswordIdAlreadyExists";
        public const string AccountPasswordIdNotFound           = "AccountPasswordIdNotFound";
        public const string AccountPasswordInvalid              = "AccountPasswordInvalid";

        /// <summary>
        /// Language and country codes each have an Invalid and an Unsupported key, followed by keys
        /// for a missing dictionary name or dictionary key.
        /// </summary>
        public const string InvalidLanguageCode                 = "InvalidLanguageCode";
        public const string UnsupportedLanguageCode             = "UnsupportedLanguageCode";
        public const string InvalidCountryCode                  = "InvalidCountryCode";
        public const string UnsupportedCountryCode              = "UnsupportedCountryCode";
        public const string DictionaryNameNotFound              = "DictionaryNameNotFound";
        public const string DictionaryKeyNotFound               = "DictionaryKeyNotFound";
    }
}
