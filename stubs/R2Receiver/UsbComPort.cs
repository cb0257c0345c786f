// Stand-in for UsbComPort, the older R2 receiver's virtual COM port (not in the repo). It drives no port: it is one
// simulated R2 receiver whose memory areas (BIOS and firmware headers, hardware configuration, settings, clock,
// database, event and error logs) are files named after the area in the folder that the environment variable
// PRIDANOR_R2_RECEIVER names. The receiver is attached, on port SimulatedPortNumber, while that folder exists.
// The R2 API (013's Pridanor.R2Receiver.API) reads and writes the areas, so a test sets a receiver up there and
// sees what a command changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pridanor.R2Receiver
{
    public class UsbComPort : IDisposable
    {
        public const string ReceiverFolderVariable = "PRIDANOR_R2_RECEIVER";
        public const int SimulatedPortNumber = 4;

        private static readonly HashSet<int> OpenPorts = new HashSet<int>();
        private bool m_isConnected;
        private bool m_isDisposed;

        private UsbComPort(int portNumber, bool isMutexCreator)
        {
            PortNumber = portNumber;
            IsMutexCreator = isMutexCreator;
            m_isConnected = true;
        }

        public int PortNumber { get; private set; }

        /// <summary>
        /// False when another open port object already holds this port.
        /// </summary>
        public bool IsMutexCreator { get; private set; }

        public bool IsConnected
        {
            get { return m_isConnected && !m_isDisposed && IsReceiverAttached(); }
        }

        private static string ReceiverFolder
        {
            get { return Environment.GetEnvironmentVariable(ReceiverFolderVariable); }
        }

        private static bool IsReceiverAttached()
        {
            return !string.IsNullOrEmpty(ReceiverFolder) && Directory.Exists(ReceiverFolder);
        }

        /// <summary>
        /// The numbers of the ports a receiver is attached to.
        /// </summary>
        public static int[] GetPortNumbersWithReceiver()
        {
            return IsReceiverAttached() ? new[] { SimulatedPortNumber } : new int[0];
        }

        /// <summary>
        /// Opens the port of that number if a receiver is attached to it, else null.
        /// </summary>
        public static UsbComPort Open(int portNumber)
        {
            if (!GetPortNumbersWithReceiver().Contains(portNumber))
            {
                return null;
            }
            lock (OpenPorts)
            {
                return new UsbComPort(portNumber, OpenPorts.Add(portNumber));
            }
        }

        public bool Reconnect()
        {
            m_isConnected = !m_isDisposed && IsReceiverAttached();
            return m_isConnected;
        }

        /// <summary>
        /// The whole area (empty when nothing was written to it).
        /// </summary>
        public byte[] Read(string area)
        {
            string path = AreaPath(area);
            return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }

        public void Write(string area, byte[] data)
        {
            File.WriteAllBytes(AreaPath(area), data);
        }

        public void Erase(string area)
        {
            File.Delete(AreaPath(area));
        }

        private string AreaPath(string area)
        {
            if (!IsConnected)
            {
                throw new IOException("The port " + PortNumber + " is not connected to a receiver.");
            }
            return Path.Combine(ReceiverFolder, area);
        }

        public void Dispose()
        {
            if (!m_isDisposed && IsMutexCreator)
            {
                lock (OpenPorts)
                {
                    OpenPorts.Remove(PortNumber);
                }
            }
            m_isDisposed = true;
        }
    }
}
