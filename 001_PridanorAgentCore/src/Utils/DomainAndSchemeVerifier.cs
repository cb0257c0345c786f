/*
 * Accepts a URI only when it uses HTTPS and its host is one of the listed domains or a subdomain
 * of one.
 */
namespace Pridanor.Agent.Core.Utils
{
    using System;
    using System.Linq;

    internal class DomainAndSchemeVerifier
    {
        private static string[] validDomains = new string[]{"pridanor.com", "pridanor.eu", "pridanor.jp", "dexcomdev.com"};
        public static bool IsWhitelistedDomain(Uri uri)
        {
            if (uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            string host = uri.Host;
            // The dot prefix means api.pridanor.com matches but xpridanor.com does not.
            return validDomains.Any(x => host == x || host.EndsWith("." + x));
        }

        public static bool IsWhitelistedDomain(string uri)
        {
            try
            {
                // Strings that cannot be parsed as an absolute URI return false instead of
                // throwing.
                return DomainAndSchemeVerifier.IsWhitelistedDomain(new Uri(uri));
            }
            catch (UriFormatException)
            {
                return false;
            }
        }
    }
}
