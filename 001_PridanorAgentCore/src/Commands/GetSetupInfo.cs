/*
 * Command with no parameters that reports the OS, a CPU id, the user name, whether the user has
 * admin rights, and the installed .NET versions.
 */
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Pridanor.Agent.Core.Commands
{
    [Command("setup.getInfo", Roles.Anonymous, Roles.Diagnostic, Roles.Discovery, Roles.Clinic, Roles.Home)]
    public class GetSetupInfo : CommandBase, ICommand
    {
        private ICpuStrategy cpuStrategy;
        public GetSetupInfo(ICpuStrategy cpuStrategy)
        {
            this.cpuStrategy = cpuStrategy;
        }

        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(0);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            var dotNetVersions = new List<string>();
            // An identifier of -1 with an empty version list marks that the .NET lookup was
            // skipped.
            int? dotNetVersionIdentifier = -1;
            var os = EnvironmentTools.GetOS();

            //Make sure the user is an admin or on Windows
            if (EnvironmentTools.IsUserInAdminRole() || !os.Contains("Unix"))
            {
                // The lookup runs for admins and for anyone whose OS string lacks "Unix"; a
                // non-admin on a Unix OS gets an empty array and -1.
                dotNetVersions = EnvironmentTools.GetDotNetVersions();
                dotNetVersionIdentifier = EnvironmentTools.DotNetReleaseIdentifier();
            }

            var userName = EnvironmentTools.GetUserName();
            // Read from the injected CPU strategy.
            var cpu = cpuStrategy.CpuId;

            return CommandResult.CreateAsCompleteWithResult(new Dictionary<string, object>
            {
                { "os", os },
                { "cpu", cpu },
                { "user", userName },
                { "hasAdminRights", EnvironmentTools.IsUserInAdminRole() },
                { "dotNetVersions", dotNetVersions.ToArray() },
                { "dotNetVersionIdentifier", dotNetVersionIdentifier }
            });
        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
