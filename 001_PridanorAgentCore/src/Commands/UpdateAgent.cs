/*
 * Updates the agent to the newest build in the given store. OnInitialized requires a single
 * non-empty store parameter that passes IsValidS3Bucket. RunInternal marks the agent unavailable,
 * looks up the latest agent item, and starts the install only when that item's version is greater
 * than the running one. Each error return and any exception turn availability back on. After a
 * successful start the command is async, and InstallFailed restores availability if the install
 * fails.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Store;
using Pridanor.Agent.Core.Utils;
using System;

namespace Pridanor.Agent.Core.Commands
{
    [Command("setup.updateAgent", RequiredRoles.Anonymous, RequiredRoles.Diagnostic, RequiredRoles.Discovery, RequiredRoles.Clinic, RequiredRoles.Home)]
    public class UpdateAgent : InstallCommandBase
    {
        private IAgentInstaller agentInstaller;
        private IAgentApp agentApp;

        public UpdateAgent(IAgentInstaller agentInstaller, IAgentApp agentApp)
        {
            agentInstaller.ThrowOnNull(() => agentInstaller);
            agentApp.ThrowOnNull(() => agentApp);

            this.agentInstaller = agentInstaller;
            this.agentApp = agentApp;
        }

        public override void OnInitialized()
        {
            Params.ValidateSingleNonEmptyParameter("store");

            store = Params.GetValue<string>("store").Trim();

            if(!store.IsValidS3Bucket())
            {
                throw new CommandParameterException("invalid store");
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            // Availability is switched off first, so every exit path below has to switch it back
            // on unless the install starts.
            agentApp.ToggleAvailability(false);

            // An exception below turns availability back on before it is reported.
            try
            {
                var productStore = new ProductStore(store, STORE_URL_SCHEME, context);

                string error;
                ResponseErrorCode errorCode;
                // No version is requested here. A non-null error means the store lookup failed.
                var s3BucketItem = GetS3BucketItem(productStore, AGENT_PRODUCT_NAME, null, out error, out errorCode);

                if(error != null)
                {
                    agentApp.ToggleAvailability(true);
                    return CommandResult.CreateAsError(error, ResponseErrorCode.BadGateway);
                }

                // A result of zero or less means the store version is not newer. For example,
                // store 1.2.0 against running 1.2.0 compares to 0 and is refused.
                if (SemanticVerParser.VersionCompare(s3BucketItem.Version, agentApp.Version) <= 0)
                {
                    agentApp.ToggleAvailability(true);
                    return CommandResult.CreateAsError("A newer, or equivalent, version is already installed", ResponseErrorCode.BadRequest);
                }

                // Availability stays off after the install starts. This class turns it back on
                // only in InstallFailed.
                StartInstall(context, agentInstaller, "", new Uri(s3BucketItem.Link), true);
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
