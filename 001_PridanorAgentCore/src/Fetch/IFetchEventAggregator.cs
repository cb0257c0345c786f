using System;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Fetch
{
  /// <summary>
  /// Binds commands to fetch events and callbacks for a session.
  /// </summary>
  public interface IFetchEventAggregator : ISessionResource
  {
    /// <summary>
    /// Raised when a client callback fires for this session.
    /// </summary>
    event EventHandler<CallbackEventArgs> ClientCallbackFired;

    /// <summary>
    /// Raised when a fetch event fires for this session.
    /// </summary>
    event EventHandler<FetchEventArgs> FetchEventFired;

    /// <summary>
    /// Binds a command to a named callback so its result comes back in the given format.
    /// </summary>
    CommandBinding BindCommandToCalback(string commandName, string eventName, int eventId, CommandResponseFormat responseFormat);

    CommandBinding BindCommandToFetchEvent(string commandName);

    /// <summary>
    /// Looks up a binding that was stored under its key.
    /// </summary>
    CommandBinding GetCommandBinding(string bindingKey);
  }
}
