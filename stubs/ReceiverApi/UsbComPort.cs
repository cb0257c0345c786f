// Stand-in for UsbComPort, the USB serial port lookup of the older receiver's API (not in the repo). It
// finds no hardware: it offers the one port of the simulated receiver that ReceiverApi holds, while that
// receiver is attached (see ReceiverApi.cs: the state file named by PRIDANOR_READER_STATE says "attached=0"
// when it is not). Compiled into Pridanor.Receiver.Common, whose IReceiverApi names it.
using System;
using System.Collections.Generic;
using System.IO;

namespace Pridanor.Receiver.Common
{
    public class UsbComPort : IDisposable
    {
        public const string SimulatedPortName = "COM3";
        public const int SimulatedPortNumber = 3;

        public UsbComPort(string portName, int portNumber)
        {
            PortName = portName;
            PortNumber = portNumber;
        }

        public string PortName { get; private set; }

        public int PortNumber { get; private set; }

        public string PortDeviceName
        {
            get { return @"\\.\" + PortName; }
        }

        /// <summary>
        /// Names of the ports a receiver is attached to.
        /// </summary>
        public static List<string> LookupReceiverComPortList()
        {
            var ports = new List<string>();
            if (IsSimulatedReceiverAttached())
            {
                ports.Add(SimulatedPortName);
            }
            return ports;
        }

        /// <summary>
        /// The first port a receiver is attached to, or null.
        /// </summary>
        public static UsbComPort LookupPort()
        {
            return IsSimulatedReceiverAttached() ? new UsbComPort(SimulatedPortName, SimulatedPortNumber) : null;
        }

        /// <summary>
        /// The port of that name if a receiver is attached to it, or null.
        /// </summary>
        public static UsbComPort LookupPort(string portName)
        {
            return string.Equals(portName, SimulatedPortName, StringComparison.OrdinalIgnoreCase) ? LookupPort() : null;
        }

        internal static bool IsSimulatedReceiverAttached()
        {
            string path = Environment.GetEnvironmentVariable("PRIDANOR_READER_STATE");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim() == "attached=0")
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void Dispose()
        {
        }
    }
}
