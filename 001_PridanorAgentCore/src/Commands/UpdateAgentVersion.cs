/*
 * Installs a specific agent version from a store. OnInitialized allows at most two parameters,
 * trims store and version, and rejects a store that fails IsValidS3Bucket or a version that
 * SemanticVerParser does not accept. RunInternal marks the agent unavailable, refuses a version
 * that is not greater than the running one, then fetches the matching item and starts the install
 * as an async command. Availability is restored on each error return, on any exception and in
 * InstallFailed.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Store;
using Pridanor.Agent.Core.Utils;
using System;

namespace Pridanor.Agent.Core.Commands
{
    [Command("setup.updateAgentVersion", RequiredRoles.Anonymous, RequiredRoles.Diagnostic, RequiredRoles.Discovery, RequiredRoles.Clinic, RequiredRoles.Home)]
    public class UpdateAgentVersion : InstallCommandBase
    {
        private IAgentInstaller agentInstaller;
        private IAgentApp agentApp;
        private string version;

        public UpdateAgentVersion(IAgentInstaller agentInstaller, IAgentApp agentApp)
        {
            agentInstaller.ThrowOnNull(() => agentInstaller);
            agentApp.ThrowOnNull(() => agentApp);

            this.agentInstaller = agentInstaller;
            this.agentApp = agentApp;
        }

        public override void OnInitialized()
        {
            // Only the parameter count is limited here; store and version are then read and
            // checked one by one.
            Params.ValidateMaxCount(2);

            store = Params.GetValue<string>("store").Trim();

            if (!store.IsValidS3Bucket())
            {
                throw new CommandParameterException("invalid store");
            }

            version = Params.GetValue<string>("version").Trim();

            if(!SemanticVerParser.IsValidVersion(version))
            {
                throw new CommandParameterException("invalid version");
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            agentApp.ToggleAvailability(false);

            // An exception below turns availability back on before it is reported.
            try
            {
                // This runs before any ProductStore is created. For example, version 1.0.0 against
                // running 2.0.0 compares below 0 and is refused.
                if (SemanticVerParser.VersionCompare(version, agentApp.Version) <= 0)
                {
                    agentApp.ToggleAvailability(true);
                    return CommandResult.CreateAsError("A newer, or equivalent, version is already installed", ResponseErrorCode.BadRequest);
                }

                var productStore = new ProductStore(store, STORE_URL_SCHEME, context);

                string error;
                ResponseErrorCode errorCode;
                var s3ObjectItem = GetS3BucketItem(productStore, AGENT_PRODUCT_NAME, version, out error, out errorCode);

                if (error != null)
                {
                    agentApp.ToggleAvailability(true);
                    // The lookup's own error code is passed through to the caller.
                    return CommandResult.CreateAsError(error, errorCode);
                }

                // Availability stays off once the install starts, until InstallFailed restores it.
                StartInstall(context, agentInstaller, "", new Uri(s3ObjectItem.Link), true);
                return CommandResult.CreateAsAsync();
            }
            catch (Exception)
            {
                agentApp.ToggleAvailability(true);
                throw;
            }
        }

        protected override void InstallFailed(object sender, InstallFailedEventArgs e)
        {
            // Availability is restored before the base class handles the failure.
            agentApp.ToggleAvailability(true);
            base.InstallFailed(sender, e);
        }
    }
}
