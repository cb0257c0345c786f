using System.Globalization;

namespace Pridanor.Agent.Core
{
  /// <summary>
  /// App-level name, version, availability and localisation used by the agent.
  /// </summary>
  public interface IAgentApp
  {
    /// <summary>
    /// Gets App Name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets App Version.
    /// </summary>
    string Version { get; }

    /// <summary>
    /// Toggles app availability.
    /// </summary>
    /// <param name="isAvailable">if set to <c>true</c> toggles available.</param>
    void ToggleAvailability(bool isAvailable);

    /// <summary>
    /// Gets or sets Current Culture.
    /// </summary>
    CultureInfo CurrentCulture { get; set; }

    /// <summary>
    /// Queries the appropriate language resource files for a given localized version of a value.
    /// </summary>
    /// <param name="keyId">The key identifier to retrieve the localized value for.</param>
    /// <param name="args">Optional arguments to be comsumed to format string values.</param>
    /// <returns>The localized string.</returns>
    string LocalizedValueForKey(string keyId, params string[] args);

    /// <summary>
    /// Returns a tuple containing the localized version of the text and displayText for a give key.
    /// </summary>
    /// <param name="keyId">The key identifier</param>
    /// <param name="sanitizeText">Set to true to sanitize the params text, e.g. remove angle brackets</param>
    /// <returns>a Tuple of a localized value for the key</returns>
    System.Tuple<string, string> LocalizedMenuValueForKey(string keyId, bool sanitizeText = false);
  }
}
