using System;
using System.Collections.Generic;
using Pridanor.Agent.Core.Extensions;

namespace Pridanor.Agent.Core.Models
{
    /// <summary>
    /// Attribute used to identify commands with a given name, and to specify required roles to handle the 
    /// command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandAttribute : Attribute
    {
        /// <summary>
        /// Roles is never null; it is empty when no roles are given.
        /// </summary>
        public string Name { get; set; }
        public bool SkipDomainAuth { get; set; }
        public List<string> Roles { get; private set; }

        /// <summary>
        /// Names a command with no role requirements.
        /// </summary>
        public CommandAttribute(string name)
            : this(name, null)
        {
        }

        /// <summary>
        /// The name must not be blank. The roles are copied into a new list, so later changes to
        /// the array do not affect it.
        /// </summary>
        public CommandAttribute(string name, params string[] roles)
        {
            name.ThrowOnNullOrWhiteSpace(() => name);

            Name = name;
            Roles = new List<string>();

            if (roles != null)
            {
                Roles.AddRange(roles);
            }
        }
    }
}
