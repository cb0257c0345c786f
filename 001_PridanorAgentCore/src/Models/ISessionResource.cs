using System;

namespace Pridanor.Agent.Core.Models
{
  /// <summary>
  /// Defines what an agent session resources should supply.
  /// </summary>
  public interface ISessionResource : IDisposable
  {
    /// <summary>
    /// Gets the session identifier.
    /// </summary>
    /// <value>The session identifier.</value>
    string SessionId { get; }
  }
}
