namespace Pridanor.Agent.Core.Models
{
  /// <summary>
  /// While Direct v1 passwords did exist, v1 didn't authenticate likewise to V2 Direct passwords,
  /// The values are capture per session to determine whether to authrozie a session or allow a full
  /// authentication.
  /// </summary>
  public enum AuthenticationType
  {
    /// <summary>
    /// Removes all authentication.
    /// </summary>
    Unauthorized,
    /// <summary>
    /// Direct v1 password.
    /// </summary>
    V1,
    /// <summary>
    /// Direct v2 password.
    /// </summary>
    V2,
    /// <summary>
    /// Clarity token, used for authentication token in the Clarity platform.
    /// </summary>
    V3
  }
}
