namespace Pridanor.Agent.Core.Models
{
  /// <summary>
  /// Tells the response handler how to shape the data returned by a bound fetch event.
  /// </summary>
  public enum CommandResponseFormat
  {
    /// <summary>
    /// Data type is suppose to be single value.
    /// </summary>
    SingleValue,
    /// <summary>
    /// Data type is suppose to be a JSON obj in text format.
    /// </summary>
    JsonAsText
  }
}
