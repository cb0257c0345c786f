namespace Pridanor.Agent.Core
{
  /// <summary>
  /// Ensures the the dns entries for a hosts name is set in the agent's persistent cache.
  /// </summary>
  public interface IDnsHelper
  {
    /// <summary>
    /// Ensures the dns entry provided will be part of the dns resolver.
    /// </summary>
    /// <param name="hosts">Name of the hosts entry to add.</param>
    /// <param name="ip">The IP that for the hosts entry.</param>
    /// <param name="flushCache">if set to <c>true</c> the dns cache is flushed, forcing a re-query.</param>
    void EnsureDns(string hosts, string ip, bool flushCache = false);
  }
}
