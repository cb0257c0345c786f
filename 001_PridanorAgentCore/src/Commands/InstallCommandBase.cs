/*
 * Shared install logic: GetS3BucketItem finds a product package in a store for the current OS, and
 * StartInstall hands its link to an installer whose progress, completion and failure events are
 * sent to the client through the session's response adapter. Subclasses read the store in
 * OnInitialized, call both helpers from RunInternal and return an async result, so the final
 * answer arrives through these events rather than the return value.
 */
using System;
using System.Linq;
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Store;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Commands
{
    public class InstallCommandBase : CommandBase, ICommand
    {
        internal static string FETCH_PRODUCT_NAME = "LordaTor Fetch";
        internal static string AGENT_PRODUCT_NAME = "LordaTor Agent";
        internal static string STORE_URL_SCHEME = "https";

        /// <summary>
        /// Kept for the event handlers, which run after RunInternal has returned.
        /// </summary>
        private ISessionContext sessionContext;

        /// <summary>
        /// Set by subclasses during initialization.
        /// </summary>
        protected string store;

        protected static S3BucketItem GetS3BucketItem(ProductStore productStore, string product, string version, out string errorMessage, out ResponseErrorCode errorCode)
        {
            errorMessage = null;
            errorCode = ResponseErrorCode.None;
            // An OS string containing "Unix" selects the "osx" package in pkg format; anything
            // else selects "win" with msi.
            string osType = (EnvironmentTools.GetOS().Contains("Unix") ? "osx" : "win");
            string format = osType.Equals("win") ? "msi" : "pkg";

            // The store is loaded only if it is not already loaded; a failed load is reported as
            // BadGateway.
            if (!productStore.IsLoaded && !productStore.Load())
            {
                errorMessage = $"unable to load store from {productStore.S3BucketUri}";
                errorCode = ResponseErrorCode.BadGateway;
                return null;
            }

            // A null version picks the latest item; otherwise the exact version is looked up.
            var productItem = version.IsNull() ?
                    productStore.GetBucketItemLatest(product, osType, format)
                  : productStore.GetBucketItemByVersion(product, osType, format, version);

            if (productItem == null)
            {
                errorMessage = FormatMissingProductError(product, version);
                errorCode = ResponseErrorCode.BadRequest;
                return null;
            }

            // An item found without a link is an InternalServerError, unlike a missing item, which
            // is a BadRequest.
            if (string.IsNullOrWhiteSpace(productItem.Link))
            {
                errorMessage = FormatMissingProductLinkError(product, version);
                errorCode = ResponseErrorCode.InternalServerError;
                return null;
            }

            return productItem;
        }

        protected void StartInstall(ISessionContext sessionContext, IProductInstaller productInstaller, string args, Uri downloadUri, bool forceInstall)
        {
            this.sessionContext = sessionContext;
            // Handlers are attached before InstallFromUri, so events raised during that call still
            // reach them.
            productInstaller.InstallCompleted += InstallCompleted;
            productInstaller.InstallFailed += InstallFailed;
            productInstaller.InstallProgressUpdated += InstallProgressUpdated;
            productInstaller.InstallFromUri(sessionContext, downloadUri, args, forceInstall);
        }

        protected void InstallProgressUpdated(object sender, InstallProgressUpdatedEventArgs e)
        {
            this.sessionContext.ResponseAdapter.SendAsUpdate(this.sessionContext.SessionId, this.CommandName, e.Response);
        }

        protected void InstallCompleted(object sender, InstallCompletedEventArgs e)
        {
            this.sessionContext.ResponseAdapter.SendAsDone(this.sessionContext.SessionId, this.CommandName, e.Response);
        }

        protected virtual void InstallFailed(object sender, InstallFailedEventArgs e)
        {
            // Every install failure is reported as InternalServerError with the installer's
            // message.
            this.sessionContext.ResponseAdapter.SendError(this.sessionContext.SessionId, this.CommandName, e.Message, ResponseErrorCode.InternalServerError);
        }

        private static string FormatMissingProductError(string product, string version)
        {
            if (!version.IsNull())
            {
                return $"unable to find product {product} and version {version}";
            }
            return $"unable to find product {product}";
        }

        private static string FormatMissingProductLinkError(string product, string version)
        {
            if (!version.IsNull())
            {
                return $"unable to find download link for product {product} and version {version}";
            }
            return $"unable to find download link for product {product}";
        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
