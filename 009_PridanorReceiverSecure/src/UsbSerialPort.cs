/*
 * Wraps a native serial port handle for a receiver: the constructors open the port through
 * NativeMethods, and Disconnect or Dispose closes it. The handle field doubles as the connection
 * state, with InvalidHandleValue meaning closed and any other value meaning open. Baud rate and
 * timeout calls pass the current handle straight to the native layer, whatever its state.
 */
namespace Pridanor.Receiver.Secure
{
    using Pridanor.Receiver.Secure.PInvoke;
    using System;

    public class UsbSerialPort : IDisposable
    {
        private int defaultBaudRate;

        private IntPtr handle;

        private string name;

        private bool disposedValue;

        public UsbSerialPort(string portName)
        {
            // Starting from InvalidHandleValue makes Connected false, so the Connect call below
            // passes DoConnect's already-open check.
            this.handle = PridanorConstants.InvalidHandleValue;
            this.name = string.Empty;
            this.Name = portName;
            this.DefaultBaudRate = 0;
            this.Connect(this.DefaultBaudRate);
        }

        public UsbSerialPort(string portName, int defaultBaudRate)
        {
            this.handle = PridanorConstants.InvalidHandleValue;
            this.name = string.Empty;
            this.Name = portName;
            this.DefaultBaudRate = defaultBaudRate;
            this.Connect(this.DefaultBaudRate);
        }

        public void Connect(int defaultBaudRate)
        {
            // The rate is stored before opening so that the parameterless Connect reopens with the
            // same rate after a Disconnect.
            this.DefaultBaudRate = defaultBaudRate;
            this.DoConnect((uint)this.DefaultBaudRate);
        }

        public void Connect()
        {
            this.DoConnect((uint)this.DefaultBaudRate);
        }

        private void DoConnect(uint baudRate)
        {
            // Opening again while open would overwrite and lose the existing handle, so this
            // throws instead.
            if (this.Connected)
            {
                throw new PridanorException("The serial port is already open.");
            }

            this.Handle = Pridanor.Receiver.Secure.PInvoke.NativeMethods.OpenSerialPort(this.Name, baudRate);
        }

        public IntPtr Handle
        {
            get
            {
                return this.handle;
            }

            private set
            {
                this.handle = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            private set
            {
                this.name = value;
            }
        }

        public int DefaultBaudRate
        {
            get
            {
                return this.defaultBaudRate;
            }

            private set
            {
                this.defaultBaudRate = value;
            }
        }

        public bool Connected
        {
            get
            {
                // The state comes only from the stored handle value; the device is not queried.
                return this.Handle != PridanorConstants.InvalidHandleValue;
            }
        }

        public void Disconnect()
        {
            this.DoDisconnect(false);
        }

        internal void DisconnectNoThrow()
        {
            this.DoDisconnect(true);
        }

        /// <summary>
        /// Disconnect passes false and DisconnectNoThrow passes true for the silent flag. Resetting
        /// the handle after closing makes a second call do nothing.
        /// </summary>
        internal void DoDisconnect(bool silent)
        {
            if (this.Handle != PridanorConstants.InvalidHandleValue)
            {
                Pridanor.Receiver.Secure.PInvoke.NativeMethods.CloseSerialPort(this.Handle, silent);
                this.Handle = PridanorConstants.InvalidHandleValue;
            }
        }

        public void SetTimeoutLevel(TimeoutLevel level)
        {
            Pridanor.Receiver.Secure.PInvoke.NativeMethods.SetTimeoutLevel(this.Handle, level);
        }

        /// <summary>
        /// The reserved argument is ignored, so this behaves exactly like the one-argument
        /// overload.
        /// </summary>
        public void SetTimeoutLevel(TimeoutLevel level, int reserved)
        {
            Pridanor.Receiver.Secure.PInvoke.NativeMethods.SetTimeoutLevel(this.Handle, level);
        }

        public static string[] FindReceiverPorts()
        {
            string[] devices;
            PInvoke.NativeMethods.EnumerateReceivers(out devices);
            // Sorting with the default string comparer gives callers an order that does not depend
            // on the native enumeration order.
            Array.Sort(devices);
            return devices;
        }

        /// <summary>
        /// Reads and writes the live device setting, unlike DefaultBaudRate, which only records the
        /// rate given to Connect. The int/uint casts reinterpret negative values.
        /// </summary>
        public int BaudRate
        {
            get
            {
                return (int)PInvoke.NativeMethods.GetBaudRate(this.Handle);
            }

            set
            {
                PInvoke.NativeMethods.SetBaudRate(this.Handle, (uint)value);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless. The disposing flag is not
            // consulted, so Disconnect runs either way.
            if (!this.disposedValue)
            {
                this.Disconnect();
                this.Handle = PridanorConstants.InvalidHandleValue;
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
