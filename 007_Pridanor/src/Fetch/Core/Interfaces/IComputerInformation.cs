/*
 * Read-only host and app details. OperatingSystem and AppVersionInfo form the upload's user agent.
 */
using System;

namespace Pridanor.Fetch.Core.Interfaces
{
    public interface IComputerInformation
    {
        string OperatingSystem { get; }
        bool IsWow64 { get; }
        string SystemCPU { get; }
        string SystemRAM { get; }
        string AppVersionInfo { get; }
    }
}
