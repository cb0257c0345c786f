/*
 * Installs a product from a URI for a session. InstallFromUri returns nothing, so completion,
 * failure and progress are reported only through the three events.
 */
using Pridanor.Agent.Core.Models;
using System;

namespace Pridanor.Agent.Core.Utils
{
  public interface IProductInstaller
  {
    event EventHandler<InstallCompletedEventArgs> InstallCompleted;
    event EventHandler<InstallFailedEventArgs> InstallFailed;
    event EventHandler<InstallProgressUpdatedEventArgs> InstallProgressUpdated;

    void InstallFromUri(ISessionContext sessionContext, Uri uri, string args = "", bool force = false);
  }
}
