/*
 * Holds the application version string as a single compile-time constant.
 */
namespace Pridanor.Tools.DataManager
{
    public class VersionInfo
    {
        public const string ApplicationVersion = "12.0.5.15";
    }
}
