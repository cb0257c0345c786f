using Pridanor.Fetch.Core.Interfaces;
using System.Diagnostics;

namespace Pridanor.Fetch.Win
{
    /// <summary>
    /// The receiver's interface: a USB virtual COM port (UsbComPort), served by the system's own USB serial
    /// driver, so there is nothing to install.
    /// </summary>
    public class UsbComPortDriver : IInterfaceDriver
    {
        public string ID { get { return "UsbComPort"; } }
        public bool IsCompatible { get { return true; } }
        public bool AutoInstall { get { return false; } }
        public bool IsInstalled { get { return true; } }

        public Process StartInstall(string baseDirectory)
        {
            return null;
        }
    }
}
