using System;
using System.IO.Ports;
using System.Threading;
using System.ComponentModel;

namespace Pridanor.Receiver.Secure
{
    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        public IAuthenticator Authenticator
        {
            get { return (_authenticator != default(IAuthenticator)) ? _authenticator : DefaultAuthenticator; }
            set { _authenticator = value; }
        }

        public IDataDecrypter DatabaseDecrypter
        {
            get { return (_databaseDecrypter != default(IDataDecrypter)) ? _databaseDecrypter : DefaultDataDecrypter; }
            set { _databaseDecrypter = value; }
        }

        public void VerifyDeviceApiVersion()
        {
            if (FirmwareCompatibilityCheckDisabled) return;
            System.Version expectedVesion;
            string errorMessage;
            if (!DeviceVersionTooOld(out expectedVesion))
                errorMessage = string.Format("The firmware on the Receiver is out of date. Firmware version {0} or later is needed to use the API.", expectedVesion);
            else if (!CompatibleDeviceApiVersion(ApiVersion, out expectedVesion))
                errorMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, "The firmware on the Receiver is not compatible with this API: device firmware version {0}, expected {1}", expectedVesion != null ? "<" + expectedVesion.ToString(2) : string.Empty, expectedVesion != null ? expectedVesion.ToString(4) : string.Empty);
            else return;
            throw new ReceiverCommunicationException(ReceiverErrorCode.IncompatibleApiVersion, errorMessage);
        }

        public static bool FirmwareCompatibilityCheckDisabled {
            get
            {
                return _disableFirmwareCompatibilityCheck;
            }
        }
        public string PortName
        {
            get
            {
                if (_port != null)
                {
                    return _port.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #region Timeout

        /// <summary>
        /// Default timeout for Receiver commands.
        /// This is a static timeout that will be used for all instances of this class.
        /// </summary>
        public static TimeSpan DefaultTimeout
        {
            get
            {
                var theLock = _globalLock;
                lock (theLock)
                {
                    return _defaultTimeout;
                }
            }
            private set
            {
                var theLock = _globalLock;
                lock (theLock)
                {
                    _defaultTimeout = value;
                }
            }
        }

        public TimeSpan Timeout
        {
            get { return _instanceTimeout; }
            set { _instanceTimeout = value; }
        }

        #endregion // Timeout

        #region Baud Rate
        public int BaudRate
        {
            get
            {
                if (Connected)
                {
                    _baudRate = _port.BaudRate;
                }

                return _baudRate;
            }
            set
            {
                _baudRate = value;
                if (Connected)
                {
                    _port.BaudRate = _baudRate;
                }
            }
        }

        public void SetTimeoutLevel(TimeoutLevel timeoutLevel)
        {
            if (!Connected)
            {
                throw new PridanorException("Must connect to receiver before setting timeout level.");
            }

            if (Connected)
            {
                _port.SetTimeoutLevel(timeoutLevel);
            }
        }
        #endregion Baud Rate

        private bool Connected
        {
            get
            {
                if (_port == null)
                {
                    return false;
                }

                return _port.Connected;
            }
        }

        /// <summary>
        /// Verify that you are currently connected to a device.
        /// </summary>
        /// <returns>Whether you are currently connected to a device.</returns>
        public bool IsConnected()
        {
            return IsConnected(this.Timeout);
        }

        /// <summary>
        /// Verify that you are currently connected to a device.
        /// </summary>
        /// <param name="timeout">Time to wait for a response before failing.</param>
        /// <returns>Whether you are currently connected to a device.</returns>
        public bool IsConnected(TimeSpan timeout)
        {
            if (Connected == false)
            {
                return false;
            }

            try
            {
                Ping(timeout);

                // no exception thrown, we are still connected.
                return true;
            }
            catch (PridanorException)
            {
            }

            this.DisconnectNoThrow();
            return false;
        }

        /// <summary>
        /// Erase the device's entire database, including the swap page. This may take 1 to 10 seconds.
        /// </summary>
        /// <param name="worker">
        /// If non-null, this method will provide cancellation and progress support to the user.
        /// If non-null, this method will not throw <see cref="OperationCanceledException" /> when the operation is cancelled; it will simply return,
        /// so the caller must check <see cref="BackgroundWorker.CancellationPending" />
        /// </param>
        public void EraseAllDatabase(System.ComponentModel.BackgroundWorker worker, int maxSwapStartWaitInSeconds = 5)
        {
            DoEraseAllDatabase(worker, TimeSpan.Zero, maxSwapStartWaitInSeconds);
        }

        /// <summary>
        /// Erase the device's entire database, including the swap page. This may take 1 to 10 seconds.
        /// </summary>
        public void EraseAllDatabase(int maxSwapStartWaitInSeconds = 5)
        {
            DoEraseAllDatabase(null, TimeSpan.Zero, maxSwapStartWaitInSeconds);
        }

        /// <summary>
        /// Erase the main data area database for all tables but leave the swap page intact. This may take up to a second.
        /// Normally only used in special testing modes.
        /// </summary>
        public void EraseDatabase()
        {
            DoEraseDatabase(null, TimeSpan.Zero, 5);
        }

        /// <summary>
        /// Erase the main data area database for all tables but leave the swap page intact. This may take up to a second.
        /// Normally only used in special testing modes.
        /// If non-null, this method will provide cancellation and progress support to the user.
        /// This method will not throw <see cref="OperationCanceledException" /> when the operation is cancelled; it will simply return,
        /// so the caller must check <see cref="BackgroundWorker.CancellationPending" />
        /// <param name="worker">.NET class that is used to communicate when the eraing started</param>
        /// </summary>
        public void EraseDatabase(BackgroundWorker worker)
        {
            DoEraseDatabase(worker, TimeSpan.Zero, 5);
        }

        /// <summary>
        /// Erase the main data area database for all tables but leave the swap page intact. This may take up to a second.
        /// Normally only used in special testing modes.
        /// </summary>
        public void EraseDatabase(int maxSwapStartWaitInSeconds)
        {
            DoEraseDatabase(null, TimeSpan.Zero, maxSwapStartWaitInSeconds);
        }

        /// <summary>
        /// Erase the main data area database for all tables but leave the swap page intact. This may take up to a second.
        /// Normally only used in special testing modes.
        /// If non-null, this method will provide cancellation and progress support to the user.
        /// This method will not throw <see cref="OperationCanceledException" /> when the operation is cancelled; it will simply return,
        /// so the caller must check <see cref="BackgroundWorker.CancellationPending" />
        /// <param name="worker">.NET class that is used to communicate when the eraing started</param>
        /// </summary>
        public void EraseDatabase(BackgroundWorker worker, int maxSwapStartWaitInSeconds)
        {
            DoEraseDatabase(worker, TimeSpan.Zero, maxSwapStartWaitInSeconds);
        }

        /// <summary>
        /// Erase the main data area database after a firmware update.
        /// </summary>
        public void EraseDatabaseAfterFirmwareUpdate(BackgroundWorker worker, int maxSwapStartWaitInSeconds = 5)
        {
            DoEraseDatabase(worker, TimeSpan.Zero, maxSwapStartWaitInSeconds);
        }
    }
}
