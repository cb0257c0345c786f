/*
 * Command that installs the latest fetch package from a named store. It takes one store parameter,
 * refuses when the product is already installed, looks up the package for this OS and starts the
 * install, returning an incomplete result while progress and the outcome are sent through the
 * response adapter.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Store;
using System;

namespace Pridanor.Agent.Core.Commands
{
    [Command("setup.installFetch", Roles.Anonymous, Roles.Diagnostic, Roles.Discovery, Roles.Clinic, Roles.Home)]
    public class InstallFetch : InstallCommandBase, ICommand
    {
        IFetchInstaller fetchInstaller;
        IFetchHelper fetchHelper;

        public InstallFetch(IFetchHelper fetchHelper, IFetchInstaller fetchInstaller)
        {
            fetchHelper.ThrowOnNull(() => fetchHelper);
            fetchInstaller.ThrowOnNull(() => fetchInstaller);
            this.fetchHelper = fetchHelper;
            this.fetchInstaller = fetchInstaller;
        }

        public override void OnInitialized()
        {
            // Exactly one non-blank string parameter named store is allowed, and it must pass the
            // S3 bucket name check.
            Params.ValidateSingleNonEmptyParameter("store");
            store = Params.GetValue<string>("store").Trim();
            if (!store.IsValidS3Bucket())
            {
                throw new CommandParameterException($"invalid store");
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            if (fetchHelper.IsFetchInstalled)
            {
                return CommandResult.CreateAsError("The product is already installed. Try running an update instead.", ResponseErrorCode.BadRequest);
            }

            // A new ProductStore is built for each run and reached over https.
            ProductStore productStore = new ProductStore(store, STORE_URL_SCHEME, context);
            string errorMessage;
            ResponseErrorCode errorCode;
            S3BucketItem item = GetS3BucketItem(productStore, FETCH_PRODUCT_NAME, null, out errorMessage, out errorCode);
            if (errorMessage != null)
            {
                return CommandResult.CreateAsError(errorMessage, errorCode);
            }

            // The install gets no installer arguments and is not forced.
            StartInstall(context, fetchInstaller, "", new Uri(item.Link), false);
            return CommandResult.CreateAsAsync();
        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
