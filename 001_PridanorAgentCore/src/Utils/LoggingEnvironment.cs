/*
 * Logging target environments; undefined comes first, so it is the default value.
 */
namespace Pridanor.Agent.Core.Utils
{
    public enum LoggingEnvironment
    {
        undefined,
        development,
        production
    }
}
