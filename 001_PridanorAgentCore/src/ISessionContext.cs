using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core
{
  /// <summary>
  /// Provides session contextural information that is bound to a command.
  /// </summary>
  public interface ISessionContext
  {
    /// <summary>
    /// Gets the app name.
    /// </summary>
    /// <value>The name of the app.</value>
    string AppName { get; }

    /// <summary>
    /// Gets the domain.
    /// </summary>
    /// <value>The domain.</value>
    string Domain { get; }

    /// <summary>
    /// Gets the application logger.
    /// </summary>
    /// <value>The logger.</value>
    ILogger Logger { get; }

    /// <summary>
    /// Gets or sets a value indicating whether [proxy detected].
    /// </summary>
    /// <value><c>true</c> if [proxy detected]; otherwise, <c>false</c>.</value>
    bool ProxyDetected { get; set; }

    /// <summary>
    /// Gets the response adapter.
    /// </summary>
    /// <value>The response adapter.</value>
    IResponseAdapter ResponseAdapter { get; }

    /// <summary>
    /// Gets the session identifier.
    /// </summary>
    /// <value>The session identifier.</value>
    string SessionId { get; }

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <value>The version.</value>
    string Version { get; }

    /// <summary>
    /// Gets the default auth type for a command that does not override it.
    /// </summary>
    /// <value>The authorization.</value>
    AuthenticationType AuthType { get; set; }

    /// <summary>
    /// Gets the role the client was authorized with.
    /// </summary>
    string AuthorizedRole { get; }

    /// <summary>
    /// Inits the specified context with session data.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="domain">The domain.</param>
    /// <param name="appName">Name of the application.</param>
    /// <param name="version">The version.</param>
    void Init(string sessionId, string domain, string appName, string version);

    /// <summary>
    /// Adds the role to the session
    /// </summary>
    /// <param name="role">Role</param>
    void AddRole(string role);

  }
}
