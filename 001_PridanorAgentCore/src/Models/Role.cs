/*
 * Names the authorization roles and checks role strings against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Pridanor.Agent.Core.Models
{
    public static class Role
    {
        public const string Anonymous = "Anonymous";
        public const string Discovery = "Discovery";
        public const string Diagnostic = "Diagnostic";
        public const string Clinic = "Clinic";
        public const string Home = "Home";

        public static readonly IReadOnlyCollection<string> AllRoles = new List<string>
            {
                Anonymous,
                Discovery,
                Diagnostic,
                Clinic,
                Home
            }.AsReadOnly();

        public static List<string> ValidRoles(List<string> roles)
        {
            if (roles == null) return new List<string>();

            // Null gives an empty list. Otherwise unknown names are dropped, duplicates collapse
            // and first-seen order is kept, with exact case-sensitive matching; for example,
            // [Home, bogus, Home, Clinic] gives [Home, Clinic].
            return roles.Intersect(AllRoles).ToList();
        }

        public static bool IsValidRole(string role, AuthenticationType authType)
        {
            // V2 accepts only Discovery; V3 accepts any of the five roles, Anonymous included; any
            // other authentication type makes every role invalid.
            if (authType == AuthenticationType.V2)
            {
                return role == Discovery;
            }

            return (authType == AuthenticationType.V3 && AllRoles.Contains(role));
        }
    }
}
