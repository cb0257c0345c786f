/*
 * Unit tests of the command rules without a running agent. They cover which roles CommandFactory
 * accepts for a command, how SessionContext fixes its auth type and role, and how
 * DomainAuthenticatorManager keeps domains per session. They also cover how CommandParams reads
 * values and that CommandSession refuses a command for an unauthenticated domain before
 * acknowledging it.
 */
using System;
using System.Collections.Generic;
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Unity;
using Xunit;

namespace Agent.Tests
{
    public class CommandRulesTests
    {
        /// <summary>
        /// The auth type goes first because a role added while no auth type is set is dropped, as
        /// SessionKeepsOnlyARoleItsAuthTypeAllows shows.
        /// </summary>
        static SessionContext WithRole(AuthenticationType authType, string role)
        {
            var context = Contexts.New();
            context.AuthType = authType;
            context.AddRole(role);
            return context;
        }

        [Fact]
        public void FactoryRefusesARoleTheCommandDoesNotAllow()
        {
            // An empty UnityContainer is enough for GetLogs to be created.
            var factory = new CommandFactory(new UnityContainer());
            ResponseErrorCode code;

            Assert.Null(factory.Create("diag.getLogs", Contexts.New(), out code));
            Assert.Equal(ResponseErrorCode.Unauthorized, code);
            Assert.Null(factory.Create("diag.getLogs", WithRole(AuthenticationType.V3, Role.Anonymous), out code));
            Assert.Equal(ResponseErrorCode.Unauthorized, code);
            Assert.IsType<GetLogs>(factory.Create("diag.getLogs", WithRole(AuthenticationType.V3, Role.Diagnostic), out code));
            Assert.Equal(ResponseErrorCode.None, code);
        }

        [Fact]
        public void SessionAuthTypeIsSetOnceAndNeverV1()
        {
            var context = Contexts.New();
            // V1 is refused even as the first value.
            Assert.Throws<InvalidOperationException>(() => context.AuthType = AuthenticationType.V1);
            context.AuthType = AuthenticationType.V2;
            Assert.Throws<InvalidOperationException>(() => context.AuthType = AuthenticationType.V3);
            Assert.Equal(AuthenticationType.V2, context.AuthType);
        }

        [Fact]
        public void SessionKeepsOnlyARoleItsAuthTypeAllows()
        {
            var context = Contexts.New();
            context.AddRole(Role.Discovery);
            // Added before any auth type, the role is not kept.
            Assert.Null(context.AuthorizedRole);

            context.AuthType = AuthenticationType.V2;
            context.AddRole(Role.Clinic);
            Assert.Null(context.AuthorizedRole);
            context.AddRole(Role.Discovery);
            Assert.Equal(Role.Discovery, context.AuthorizedRole);
            // Clinic was ignored under V2 without an error, while Home after the kept Discovery
            // throws.
            Assert.Throws<InvalidOperationException>(() => context.AddRole(Role.Home));
        }

        [Fact]
        public void AuthenticatorManagerKeepsDomainsPerSession()
        {
            var manager = new DomainAuthenticatorManager();
            var authenticator = manager.GetAuthenticator("s1");
            Assert.Same(authenticator, manager.GetAuthenticator("s1"));
            Assert.False(authenticator.IsAuthenticated("https://www.pridanor.com"));

            authenticator.AddDomain("https://WWW.pridanor.com:8443/page");
            Assert.True(manager.GetAuthenticator("s1").IsAuthenticated("http://www.pridanor.com"));
            Assert.False(manager.GetAuthenticator("s2").IsAuthenticated("https://www.pridanor.com"));
            Assert.Throws<InvalidDomainException>(() => authenticator.AddDomain("file:///c:/page"));

            manager.CleanUpSession("s1");
            Assert.False(manager.Contains("s1"));
            // After clean-up the same session id gets a fresh authenticator with no domains.
            Assert.False(manager.GetAuthenticator("s1").IsAuthenticated("https://www.pridanor.com"));
        }

        [Fact]
        public void ParamsRefuseMissingAndMistypedValues()
        {
            var p = CommandParams.Create(new Dictionary<string, object> { { "store", 5L } });

            Assert.Throws<MissingCommandParameterException>(() => p.GetValue<string>("version"));
            // A value of the wrong type with no default counts as missing; with a default it
            // throws a type mismatch instead.
            Assert.Throws<MissingCommandParameterException>(() => p.GetValue<string>("store"));
            Assert.Throws<CommandParametersTypeMismatchException>(() => p.GetValue<string>("store", "x"));
            Assert.Equal("x", p.GetValue<string>("version", "x"));
            Assert.Equal(5L, p.GetValue<long>("store"));
        }

        [Fact]
        public void UnauthenticatedDomainIsRefusedBeforeReceived()
        {
            var context = Contexts.New();
            context.AuthType = AuthenticationType.V3;
            context.AddRole(Role.Diagnostic);
            // The context already holds the Diagnostic role, but the new manager has no domain for
            // its session.
            var session = new CommandSession(context, new CommandFactory(new UnityContainer()), new DomainAuthenticatorManager());
            var sent = ((ListResponseAdapter)context.ResponseAdapter).Sent;

            session.Start("diag.getLogs", null);
            // Refused with 401 before any "received"; ListResponseAdapter records errors by their
            // numeric code.
            Assert.Equal(new[] { "error 401" }, sent);

            sent.Clear();
            session.Start("echo", null);
            // echo still runs for the same unauthenticated domain.
            Assert.Equal(new[] { "received echo", "done echo" }, sent);
        }
    }
}
