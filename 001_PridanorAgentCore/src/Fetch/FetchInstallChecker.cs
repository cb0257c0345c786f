/*
 * Reports whether the fetch executable exists at the helper's install location.
 */
using System;

using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Fetch
{
    public static class FetchInstallChecker
    {
        public static bool IsFetchInstalled(IFetchHelper fetchHelper, ILogger logger)
        {
            fetchHelper.ThrowOnNull(() => fetchHelper); // cannot check if install location exists without fetch helper
            logger.ThrowOnNull(() => logger); // cannot check if install location exists without logger


            string installLocation = fetchHelper.InstallLocation;

            // A blank location counts as not installed and is not logged.
            if (installLocation.IsNullOrWhiteSpace())
            {
                return false;
            }

            try
            {
                // A missing file logs a warning and gives false. An exception from the file check
                // logs an error and also gives false, so callers never see the exception.
                var exists = FileHelper.FileExists(installLocation);
                if (!exists)
                    logger.WriteWarning($"Unable to find install location {installLocation}");
                return exists;
            }
            catch (Exception ex)
            {
                logger.WriteError($"unable to determine if install location exists at {installLocation}", ex);
                return false;
            }
        }
    }
}
