using System.Collections.Generic;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Commands
{
  /// <summary>
  /// Abstraction of an <see cref="IAgentApp"/> command.
  /// </summary>
  public interface ICommand
  {
    /// <summary>
    /// Gets the session identifier.
    /// </summary>
    /// <value>The session identifier.</value>
    string SessionId { get; }

    /// <summary>
    /// Gets the name of the command.
    /// </summary>
    /// <value>The name of the command.</value>
    string CommandName { get; }

    /// <summary>
    /// Initializes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="parameters">The parameters.</param>
    void Init(in ISessionContext context, Dictionary<string, object> parameters = null);

    /// <summary>
    /// Runs the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    CommandResult Run(in ISessionContext context);

    /// <summary>
    /// Determines whether the specified context is authorized.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>
    ///   <c>true</c> if the specified context is authorized; otherwise, <c>false</c>.
    /// </returns>
    bool IsAuthorized(in ISessionContext context);
  }

  /// <summary>
  /// Used to track fetch command lines for determining whether a fetch is currently running on an Android device.
  /// </summary>
  public interface IFetchCommand : ICommand
  {
    /// <summary>
    /// Gets the fetch command line.
    /// </summary>
    /// <value>The fetch command line.</value>
    string FetchCommandLine { get; }
    /// <summary>
    /// Enable if a fetch command can be run when an existing fetch command is already running. 
    /// e.g. if a fetch is currently running, simulator could launch a new command line
    ///   against a second device. 
    /// </summary>
    bool CanLaunchFetchWhenAlreadyRunning { get; }
  }
}
