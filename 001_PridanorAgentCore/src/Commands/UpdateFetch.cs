/*
 * Updates an installed Fetch to the newest build in the given store. After a single store
 * parameter is validated, RunInternal refuses if Fetch is not installed, asks the store for the
 * latest Fetch item, refuses unless that item's version is greater than the installed one, and
 * starts the install, returning async. Unlike the agent updates, it does not change availability
 * or override InstallFailed.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Store;
using Pridanor.Agent.Core.Utils;

using System;

namespace Pridanor.Agent.Core.Commands
{
    [Command("setup.updateFetch", RequiredRoles.Anonymous, RequiredRoles.Diagnostic, RequiredRoles.Discovery, RequiredRoles.Clinic, RequiredRoles.Home)]
    public class UpdateFetch : InstallCommandBase
    {
        private IFetchInstaller fetchInstaller;
        private IFetchHelper fetchHelper;

        public UpdateFetch(IFetchHelper fetchHelper, IFetchInstaller fetchInstaller)
        {
            fetchHelper.ThrowOnNull(() => fetchHelper);
            fetchInstaller.ThrowOnNull(() => fetchInstaller);

            this.fetchHelper = fetchHelper;
            this.fetchInstaller = fetchInstaller;
        }

        public override void OnInitialized()
        {
            Params.ValidateSingleNonEmptyParameter("store");

            store = Params.GetValue<string>("store").Trim();

            if (!store.IsValidS3Bucket())
            {
                throw new CommandParameterException("invalid store");
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            // An update needs an installed version to compare against; UpdateFetchVersion can
            // install without one.
            if(!fetchHelper.IsFetchInstalled)
            {
                return CommandResult.CreateAsError("The product is not installed.  Try installing first.", ResponseErrorCode.BadRequest);
            }

            var productStore = new ProductStore(store, STORE_URL_SCHEME, context);

            string error;
            ResponseErrorCode errorCode;
            // No version is requested, and any store error is returned with the lookup's own code.
            var s3BucketItem = GetS3BucketItem(productStore, FETCH_PRODUCT_NAME, null, out error, out errorCode);

            if (error != null)
            {
                return CommandResult.CreateAsError(error, errorCode);
            }

            // For example, store 2.0.0 against installed 2.1.0 compares below 0 and is refused.
            if (SemanticVerParser.VersionCompare(s3BucketItem.Version, fetchHelper.Version) <= 0)
            {
                return CommandResult.CreateAsError("A newer, or equivalent, version is already installed", ResponseErrorCode.BadRequest);
            }

            StartInstall(context, fetchInstaller, "", new Uri(s3BucketItem.Link), true);
            return CommandResult.CreateAsAsync();
        }
    }
}
