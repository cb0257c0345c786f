/*
 * An installable interface driver: its ID, compatibility and install state, and a call that starts
 * its installer.
 */
using System.Diagnostics;

namespace Pridanor.Fetch.Core.Interfaces
{
    public interface IInterfaceDriver
    {
        string ID { get; }
        bool IsCompatible { get; }
        bool AutoInstall { get; }
        bool IsInstalled { get; }

        Process StartInstall(string baseDirectory);
    }
}
