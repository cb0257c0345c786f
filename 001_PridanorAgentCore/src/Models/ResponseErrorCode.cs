namespace Pridanor.Agent.Core.Models
{
  /// <summary>
  /// Error codes used for varying commands.
  /// </summary>
  public enum ResponseErrorCode
  {
    /// <summary>
    /// Values match the HTTP status codes of the same names, except GatewayTimeout.
    /// </summary>
    None = 0,
    BadRequest = 400,
    Unauthorized = 401,
    NotFound = 404,
    RequestTimeout = 408,
    InternalServerError = 500,          // Mostly for HTTP requests...
    /// <summary>
    /// 508 is kept as-is, so callers compare against this enum value and not a standard code.
    /// </summary>
    GatewayTimeout = 508,               // Mostly for HTTP requests...
    BadGateway = 502,
    ServiceUnavailable = 503
  }
}
