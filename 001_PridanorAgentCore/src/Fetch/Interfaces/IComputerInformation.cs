/*
 * Read-only description of the host machine and app: OS name and version, CPU, RAM, app version
 * and IANA time zone.
 */
namespace Pridanor.Agent.Core.Fetch.Interfaces
{
    public interface IComputerInformation
    {
        string OperatingSystem { get; }
        string OperatingSystemVersion { get; }
        bool IsWow64 { get; }
        string SystemCPU { get; }
        string SystemRAM { get; }
        string AppVersionInfo { get; }
        string TimeZoneInIANA { get; }
    }
}
