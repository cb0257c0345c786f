using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pridanor.Agent.Core
{
	/// <summary>
	/// Holds the hosts a session has authenticated. Entries are host names only, without scheme or
	/// port.
	/// </summary>
	public class DomainAuthenticator : SessionResource
	{
		public const string EMPTY_DOMAIN = "empty.domain";
        private IList<string> authenticatedDomains;

		public DomainAuthenticator(string sessionId) : base(sessionId) { }

		protected override void OnInitialized()
		{
            authenticatedDomains = new List<string>();
		}

		/// <summary>
		/// Throws on invalid input instead of returning false. The check matches the host without
		/// case, so the scheme and port are ignored.
		/// </summary>
		public bool IsAuthenticated(string domain)
		{
			domain.ThrowOnNullOrWhiteSpace(() => domain);
            string sanitizedDomain;
            if (!IsValid(domain, out sanitizedDomain))
            {
                throw new InvalidDomainException(domain);
            }

			return authenticatedDomains.Any(verified => string.Equals(verified, sanitizedDomain, StringComparison.OrdinalIgnoreCase));
		}

		public string[] AuthenticatedDomains
		{
			get
			{
				return authenticatedDomains.Select(d => d.ToString()).ToArray();
			}
		}

		// AddDomain verifies to a reasonable degree that the domain
		// is valid. We reject non http/https domains such as
		// file://, ftp://, mailto:etc.
		// This method is internal so that it can be accessed by unit tests
		// but not exposed as part of the agent core interface.
		internal void AddDomain(string domain)
		{
			string trimmed;
			if (!IsValid(domain, out trimmed))
			{
				throw new InvalidDomainException(domain);
			}

			// Duplicates are not filtered out; the list can hold the same host more than once.
			authenticatedDomains.Add(trimmed);
		}

        public static bool IsValid(string domain)
        {
            string host;
            return IsValid(domain, out host);
        }

        public static bool IsValid(string domain, out string host)
        {
            string scheme;
            return IsValid(domain, out host, out scheme);
        }

		/// <summary>
		/// Accepts only http or https URIs with a real host and rejects "null". Input without a
		/// scheme gets http from UriBuilder, so "a.com" gives host "a.com" and scheme "http".
		/// </summary>
		public static bool IsValid(string domain, out string host, out string uriScheme)
		{
			host = uriScheme = null;

			if (domain.IsNullOrWhiteSpace() ||
				string.Compare(domain.Trim(), "null", ignoreCase: true) == 0)
			{
				return false;
			}

			UriBuilder uri;

			try
			{
				uri = new UriBuilder(domain.Trim());
			}
			catch
			{
				return false;
			}

			// The Host will be initialize to the scheme if the passed in string
			// isn't a valid domain e.g. c:\domain. We double check for that and
			// also filter out any other schemes accidentally used such as if
			// someone denoted ftp://domain or mailto://domain etc.
			if (uri.Host == uri.Scheme || (uri.Scheme != "http" && uri.Scheme != "https"))
			{
				return false;
			}

			// host will be without scheme
			host = uri.Host;

			uriScheme = uri.Scheme;
			return true;
		}
	}
}
