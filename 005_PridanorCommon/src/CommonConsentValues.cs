/*
 * Defines string codes for the three consent states and the claim name that carries them.
 */
namespace Pridanor.Common
{
    public static class CommonConsentValues
    {
        public const string NotApplicable = "0";
        public const string Accepted = "1";
        public const string Declined = "2";

        public const string ConsentClaimName = "cnst";
    }
}
