/*
 * Runs one named command for a session and reports each outcome through the context's response
 * adapter instead of throwing. Start creates the command from the factory and checks the page's
 * domain against the session's authenticator. It then acknowledges receipt, initialises the
 * command with the caller's parameters and runs it. Any step that fails sends an error and ends
 * the chain.
 */
using System;
using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System.Collections.Generic;

namespace Pridanor.Agent.Core
{
	public class CommandSession : SessionResource
	{
		CommandFactory commandFactory = null;
		DomainAuthenticatorManager authManager = null;
		public SessionContext Context { get; private set; }

		public CommandSession(SessionContext context, CommandFactory commandFactory, DomainAuthenticatorManager authManager) : base(context.SessionId)
		{
			context.ThrowOnNull(() => context);
			commandFactory.ThrowOnNull(() => commandFactory);
			authManager.ThrowOnNull(() => authManager);

			Context = context;
			this.commandFactory = commandFactory;
			this.authManager = authManager;
		}

		protected override void OnInitialized()
		{
		}

		/// <summary>
		/// Only a blank command name throws here; factory, domain and parameter failures become
		/// error responses. The receipt acknowledgement goes out before Init, so a client can see
		/// it followed by a bad-request error.
		/// </summary>
		public void Start(string commandName, Dictionary<string, object> parameters)
		{
			commandName.ThrowOnNullOrWhiteSpace(() => commandName);
			ICommand command = CreateCommand(commandName);

			if (command != null && VerifyDomain(command))
			{
				Context.ResponseAdapter.SendAsReceived(Context.SessionId, commandName);
				if (InitCommand(command, commandName, parameters))
				{
					RunCommand(command);
				}
			}
		}

		protected override void OnDisposed()
		{
			Context = null;
		}

		//Creation can fail to 401 Unauthorized or 404 Unsupported scenario
		private ICommand CreateCommand(string commandName)
		{
			ResponseErrorCode errorCode;
			var command = commandFactory.Create(commandName, Context, out errorCode);
			if (command == null)
			{
				string errorMessage = $"Unknown Error creating {commandName}";
				// The factory's error code is passed through unchanged and only the text depends
				// on it. For example, NotFound for "foo" sends "foo not found.".
				if (errorCode == ResponseErrorCode.Unauthorized)
					errorMessage = $"{commandName} is not authorized.";
				else if (errorCode == ResponseErrorCode.NotFound)
					errorMessage = $"{commandName} not found.";
				Context.ResponseAdapter.SendError(Context.SessionId, commandName, errorMessage, errorCode);
			}
			return command;
		}

		private bool VerifyDomain(ICommand command)
		{
			// Commands whose CommandAttribute sets SkipDomainAuth bypass both checks below; the
			// command type is expected to carry that attribute.
			if (command.GetAttribute<CommandAttribute>().SkipDomainAuth)
				return true;

			if (Context.Domain.IsNullOrWhiteSpace())
			{
				Context.ResponseAdapter.SendError(Context.SessionId, command.CommandName,
					"Bad Request! The domain was empty. Please ensure the page is being hosted from http:// or https://.",
					ResponseErrorCode.BadRequest);
				return false;
			}

			// GetAuthenticator creates an empty authenticator for an unseen session, so such a
			// session is unauthorized until a domain is added. IsAuthenticated throws for a domain
			// that isn't http or https, and nothing here catches that, so the exception reaches
			// Start's caller.
			if (!authManager.GetAuthenticator(SessionId).IsAuthenticated(Context.Domain))
			{
				var message = $"Unauthorized! The domain '{Context.Domain}' is not authenticated.";
				Context.ResponseAdapter.SendError(Context.SessionId, command.CommandName, message, ResponseErrorCode.Unauthorized);
				return false;
			}

			return true;
		}

		private void RunCommand(ICommand command)
		{
			try
			{
				CommandResult result;

				using (new PerfLogger(command, "Run", Context.Logger))
					result = command.Run(Context);

				// A result that isn't complete gets no response from this method.
				if (result.IsComplete)
				{
					if (result.HasErrors)
					{
						Context.ResponseAdapter.SendError(Context.SessionId, command.CommandName, result.Errors, result.ErrorCode);
					}
					else
					{
						Context.ResponseAdapter.SendAsDone(Context.SessionId, command.CommandName, result);
					}
				}
			}
			catch (System.Security.Authentication.AuthenticationException ex)
			{
				// Authentication failures map to Unauthorized and anything else to
				// InternalServerError. Both are logged with the command name and send the same
				// generic text.
				Context.Logger.WriteError("exception occured while running command: " + command.CommandName, ex);
				Context.ResponseAdapter.SendError(Context.SessionId, command.CommandName, "the command failed to run", ResponseErrorCode.Unauthorized);
			}
			catch (Exception ex)
			{
				Context.Logger.WriteError("exception occured while running command: " + command.CommandName, ex);
				Context.ResponseAdapter.SendError(Context.SessionId, command.CommandName, "the command failed to run", ResponseErrorCode.InternalServerError);
			}
		}

		/// <summary>
		/// Returns false after sending the error, so Start skips RunCommand. A
		/// CommandParameterException's message is forwarded to the client as a bad request; other
		/// exceptions are logged and hidden behind generic text.
		/// </summary>
		private bool InitCommand(ICommand command, string commandName, Dictionary<string, object> parameters)
		{
			try
			{
				command.Init(Context, parameters);
			}
			catch (CommandParameterException ex)
			{
				var message = $"Bad Request! {ex.Message}";
				Context.ResponseAdapter.SendError(Context.SessionId, commandName, message, ResponseErrorCode.BadRequest);
				return false;
			}
			catch (Exception ex)
			{
				Context.Logger.WriteError("unexpected error occured", ex);
				Context.ResponseAdapter.SendError(Context.SessionId, commandName, "unexpected error occured", ResponseErrorCode.InternalServerError);
				return false;
			}

			return true;
		}
	}
}
