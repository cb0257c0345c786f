// Stand-in for the Data Manager's Pridanor.ReceiverApi.ReceiverApi and Pridanor.ReceiverApi.UsbComPort (not in the
// repo): the same older receiver's API as ReceiverApi.cs and UsbComPort.cs (IReceiverApi, one simulated receiver),
// under the names 013 calls, with the look-ups by port number that 013 makes.
using System;
using System.Threading;

namespace Pridanor.ReceiverApi
{
    public class UsbComPort : Pridanor.Receiver.Common.UsbComPort
    {
        public UsbComPort(string portName, int portNumber) : base(portName, portNumber)
        {
        }

        /// <summary>
        /// The port of that number if a receiver is attached to it, or null.
        /// </summary>
        public static UsbComPort LookupPort(int portNumber)
        {
            Pridanor.Receiver.Common.UsbComPort port = LookupPort();
            return port != null && port.PortNumber == portNumber ? new UsbComPort(port.PortName, port.PortNumber) : null;
        }
    }

    public class ReceiverApi : Pridanor.Receiver.Common.ReceiverApi
    {
        public ReceiverApi(UsbComPort usbPort) : base(usbPort)
        {
            UsbComPort = usbPort;
        }

        public UsbComPort UsbComPort { get; private set; }

        /// <summary>
        /// The port of that number if a receiver is attached to it, else the first port a receiver is attached to,
        /// or null.
        /// </summary>
        public static UsbComPort FindPortWithReceiver(int portNumber)
        {
            Pridanor.Receiver.Common.UsbComPort port = Pridanor.Receiver.Common.UsbComPort.LookupPort();
            return port == null ? null : new UsbComPort(port.PortName, port.PortNumber);
        }

        /// <summary>
        /// Waits until a receiver answers on that port (true) or the time is up (false).
        /// </summary>
        public static bool WaitForReceiverOnPort(int portNumber, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!IsReceiverOnPort(portNumber))
            {
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }
                Thread.Sleep(250);
            }
            return true;
        }
    }
}
