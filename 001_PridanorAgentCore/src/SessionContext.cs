/*
 * Per-session state shared with commands. Init sets the identity fields, and the constructor
 * supplies the response adapter and logger. The authentication type and role are one-way settings
 * that reject later changes.
 */
using Pridanor.Agent.Core.Models;
using System;

namespace Pridanor.Agent.Core
{
	public class SessionContext : ISessionContext
	{
		AuthenticationType authType;
		
		public string SessionId { get; private set; }
		public string Domain { get; private set; }
		public string AppName { get; private set; }
		public string Version { get; private set; }
		public bool ProxyDetected { get; set; }

		public IResponseAdapter ResponseAdapter { get; private set; }
		public ILogger Logger { get; private set; }

		public AuthenticationType AuthType
		{
			get { return authType; }
			set
			{
				// The auth type may change only once, from Unauthorized to any value other than
				// V1; assigning the current value is a no-op. After that first change, any
				// different value logs and throws, and Unauthorized to V1 also throws.
				if (authType == value)
					return;

				if (authType != AuthenticationType.Unauthorized)
				{
                    Logger.WriteError($"Attempting to reset auth type from {AuthType} to {value}", null);
					throw new InvalidOperationException("Cannot reset the auth type.");
				}

				if (value == AuthenticationType.V1)
				{
                    Logger.WriteError($"Attemtping to authenticate using V1 auth.", null);
					throw new InvalidOperationException("Cannot use V1 authentication.");
				}

				authType = value;
			}
		}


		public string AuthorizedRole { get; private set; }

		/// <summary>
		/// Resets the auth type to Unauthorized and requires all four values to be non-blank.
		/// </summary>
		public void Init(string sessionId, string domain, string appName, string version)
		{
			sessionId.ThrowOnNullOrWhiteSpace(() => sessionId);
			domain.ThrowOnNullOrWhiteSpace(() => domain);
			appName.ThrowOnNullOrWhiteSpace(() => appName);
			version.ThrowOnNullOrWhiteSpace(() => version);

			authType = AuthenticationType.Unauthorized;
			ProxyDetected = false;
			SessionId = sessionId;
			Domain = domain;
			AppName = appName;
			Version = version;
		}

		/// <summary>
		/// Setting the same role again is a no-op and a different role throws. A role that
		/// Role.IsValidRole rejects is ignored without error. That check uses the current AuthType,
		/// so its outcome depends on AuthType being set before this call.
		/// </summary>
		public void AddRole(string role)
		{
			if (AuthorizedRole != null)  // allow to keep existing
			{
				if (AuthorizedRole == role)
					return;
				Logger.WriteError(
                    "Attempting to overwrite " + AuthorizedRole + " with " + role + ".", null);
				throw new InvalidOperationException("Cannot modify existing role.");
			}

			if (Models.Role.IsValidRole(role, AuthType))
			{
				AuthorizedRole = role;
			}
		}
        
        public SessionContext(IResponseAdapter responseAdapter, ILogger logger)
        {
            responseAdapter.ThrowOnNull(() => responseAdapter);
            logger.ThrowOnNull(() => logger);
            
            this.authType = AuthenticationType.Unauthorized;
            this.ResponseAdapter = responseAdapter;
            this.Logger = logger;
        }
        
        private SessionContext() { } // hide default ctor
	}
}
