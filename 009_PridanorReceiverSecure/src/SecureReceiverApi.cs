using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Pridanor.Receiver.Secure.Enumerations;
using Pridanor.Receiver.Secure.PInvoke;
using Pridanor.Receiver.Secure.Schema;
using System.Reflection;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Pridanor Secure API. Allows clients to interface with a Pridanor device.
    /// </summary>
    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        #region Fields

        private UsbSerialPort _port;

        private IAuthenticator _authenticator;

        private IDataDecrypter _databaseDecrypter;

        private FirmwareStatus _cachedFirmwareStatus = FirmwareStatus.Unknown;
        private int _baudRate;
        private ReceiverSchema _schemaInternal;
        private IDynamicRecord _cachedFirmwareHeader;

        private int _totalWorkerTasks = 1;
        private int _currentWorkerTask = 1;
        private readonly Dictionary<ReceiverRecordType, int> _partitionOffsets = 
            new Dictionary<ReceiverRecordType, int>();
        private readonly Dictionary<ReceiverRecordType, int> _recordSpace = 
            new Dictionary<ReceiverRecordType, int>();
        private readonly Dictionary<ReceiverRecordType, int> _numberOfSegments =
            new Dictionary<ReceiverRecordType, int>();

        private readonly Stack<BackgroundWorker> _workerStack = new Stack<BackgroundWorker>();
        private static readonly IDictionary<string, ReceiverSchema> _globalSchemaCache = 
            new Dictionary<string, ReceiverSchema>();

        private static IAuthenticator _defaultAuthenticator;

        private static IDataDecrypter _defaultDatabaseDecrypter;

        private static readonly bool _disableFirmwareCompatibilityCheck = false;

        private static TimeSpan _defaultTimeout;

        private static readonly object _globalLock = new object();

        private static readonly bool _staticFlag;

        private TimeSpan _instanceTimeout;
        #endregion

        #region Properties

        private FirmwareStatus CachedFirmwareStatus
        {
            get { return _cachedFirmwareStatus; }
            set { _cachedFirmwareStatus = value; }
        }

        private IDynamicRecord CachedFirmwareHeader
        {
            get { return _cachedFirmwareHeader; }
            set { _cachedFirmwareHeader = value; }
        }

        private int TotalWorkerTasks
        {
            get { return _totalWorkerTasks; }
            set { _totalWorkerTasks = value; }
        }

        private int CurrentWorkerTask
        {
            get { return _currentWorkerTask; }
            set { _currentWorkerTask = value; }
        }

        private ReceiverSchema ReceiverSchema
        {
            get
            {
                VerifyHaveSchema();
                return _schemaInternal;
            }
        }

        /// <summary>
        /// Disables the device software compatibility check.
        /// This should NOT be disabled outside of testing.
        /// </summary>
        public static bool DisableFirmwareCompatibilityCheck
        {
            get
            {
                return _disableFirmwareCompatibilityCheck;
            }
        }

        #endregion

        #region Helper Functions

        private void ReportProgressCallback(int progress, int total)
        {
            UpdateCommandWorker((100 * progress) / total);
        }

        private void AddCommandWorker(BackgroundWorker worker)
        {
            _workerStack.Push(worker);
        }

        private BackgroundWorker RemoveCommandWorker()
        {
            BackgroundWorker ret = null;
            if (_workerStack.Count != 0)
            {
                ret = _workerStack.Pop();
            }
            return ret;
        }

        private BackgroundWorker CurrentCommandWorker()
        {
            BackgroundWorker ret = null;
            if (_workerStack.Count != 0)
            {
                ret = _workerStack.Peek();
            }
            return ret;
        }

        private void BeginLargeTask(int totalTasks)
        {
            _totalWorkerTasks = totalTasks;
        }

        private void EndLargeTask()
        {
            TotalWorkerTasks = 1;
        }

        private void UpdateCommandWorkerTasks(int task)
        {
            if (CurrentCommandWorker() != null)
            {
                _currentWorkerTask = task;
            }
        }

        private void UpdateCommandWorker(int progress, object state = null)
        {
            BackgroundWorker worker = CurrentCommandWorker();
            if (worker != null)
            {
                if (_totalWorkerTasks <= 1)
                {
                    worker.ReportProgress(progress, state);
                    return;
                }

                int totalIncrement = 100 * CurrentWorkerTask / TotalWorkerTasks;
                int workerIncrement = progress / TotalWorkerTasks;
                worker.ReportProgress(totalIncrement + workerIncrement, state);
            }
        }

        private bool HaveCachedFirmwareHeader => CachedFirmwareHeader != null;

        private static void AddSchemaToCache(string identifier, ReceiverSchema schema)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException(Strings.ExceptionMessage_InvalidSchemaCacheIdentifier, 
                    Strings.DefaultParamName);
            }

            if (schema == null)
            {
                throw new ArgumentNullException(Strings.DefaultParamName);
            }
            
            lock (_globalLock)
            {
                if (IsSchemaInCache(identifier))
                {
                    throw new PridanorException(Strings.ExceptionMessage_CachedSchemaSet);
                }
                _globalSchemaCache[identifier] = schema;
            }
        }

        private static ReceiverSchema GetSchemaFromCache(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException(Strings.ExceptionMessage_InvalidSchemaCacheIdentifier,
                    Strings.DefaultParamName);
            }

            lock (_globalLock)
            {
                return IsSchemaInCache(identifier) ? _globalSchemaCache[identifier] : null;
            }
        }

        private static bool IsSchemaInCache(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException(Strings.ExceptionMessage_InvalidSchemaCacheIdentifier,
                    Strings.DefaultParamName);
            }

            bool ret = false;
            lock (_globalLock)
            {
                ret = _globalSchemaCache.ContainsKey(identifier);
            }
            return ret;
        }

        #region DefaultAuthenticator Property

        /// <summary>
        /// Gets or sets the default authenticator that all instances of the API will use
        /// By default all API instances will use this authenticator. If you need to provide
        /// a specific Authenticator for one API instance, set the Authenticator property on that API
        /// instance.
        /// </summary>
        public static IAuthenticator DefaultAuthenticator
        {
            get { return _defaultAuthenticator; }
            set { _defaultAuthenticator = value; }
        }

        #endregion

        #region DefaultDatabaseDecrypter Property

        /// <summary>
        /// Gets or sets the default database decrypter that all instances of the API will use.
        /// By default all API instances will use this database decrypter. If you need to provide
        /// a specific database decrypter for one API instance, set the DataDecrypter property on that API
        /// instance.
        /// </summary>
        public static IDataDecrypter DefaultDataDecrypter
        {
            get { return _defaultDatabaseDecrypter; }
            set { _defaultDatabaseDecrypter = value; }
        }


        #endregion


        /// <summary>
        /// Sets up the certificates and salt information necessary to prepare to communicate
        /// with the Pridanor Receiver.
        /// </summary>
        /// <exception cref="PridanorException">Thrown if unable to retrieve Authenticator data to determine
        /// whether the authenticator was set. Use SecureReceiverApi.DefaultAuthenticator 
        /// or SecureReceiverApi.Authenticator to set an authenticator for this API instance.</exception>
        /// <exception cref="ReceiverCommunicationException">Thrown when unable to
        /// exchange certificates with the device.</exception>
        private void DoAuthentication(TimeSpan timeout)
        {
            uint timeoutSeconds = (uint) timeout.TotalSeconds;

            IAuthenticationInformation authenticatorData = Authenticator.AuthenticationInformation;
            if (authenticatorData == null)
            {
                throw new PridanorException(Strings.ExceptionMessage_NullAuthenticationInformation);
            }

            try
            {
                byte[] deviceSalt, deviceEntityCertificate, deviceIssuerCertificate;
                NativeMethods.ExchangeCertificates(_port.Handle, authenticatorData.GetEntityCertificate(),
                    authenticatorData.GetIssuerCertificate(), authenticatorData.GetSalt(), 
                    out deviceSalt, out deviceEntityCertificate, out deviceIssuerCertificate,
                    timeoutSeconds);

                AuthenticationResponseParams responseParams = 
                    new AuthenticationResponseParams(deviceSalt, deviceEntityCertificate, deviceIssuerCertificate);

                ISessionKeyAndNonce key = Authenticator.GenerateSymmetricSessionKeyAndNonce(responseParams);
                if (key == null)
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.AuthenticatorKey,
                        Strings.ExceptionMessage_NullSessionKey);
                }
                NativeMethods.AssignSessionKey(_port.Handle, key.GetSessionKey(), key.GetNonce());

                GetReceiverSchema();
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region API Infomation

        /// <summary>
        /// Gets the API version.
        /// </summary>
        public static Version ApiVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Gets the minimum firmware version required to communicate with a device.
        /// </summary>
        public static Version MinimumRequiredDeviceApiVersion
        {
            get
            {
                Version apiVersion = Assembly.GetExecutingAssembly().GetName().Version;
                return new Version(apiVersion.Major, apiVersion.Minor, 0, 0);
            }
        }

        #endregion

        #region Firmware

        /// <summary>
        /// Sends a verify receiver PKI command to the device.
        /// </summary>
        public void VerifyReceiverPki()
        {
            byte[] response = SendCommand(ReceiverCommand.VerifyReceiverPki, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(0, response.Length);
        }

        /// <summary>
        /// Sends a firmware update request to the device. Signals the receiver to enter firmware update
        /// mode and then verifies that the partition contains a valid firmware image by checking the
        /// checksum of the partition.
        /// </summary>
        /// <param name="imageIdEnum">The image ID of the image to validate. This value 
        /// should match a value defined in the firmware schema entry "ImageID".  The number 
        /// of bytes sent in the command depends upon what the device defines as the ImageID length.</param>
        /// <exception cref="ArgumentNullException">Thrown if the firmware schema has not been set.
        /// Use SecureReceiverApi.SetFirmwareSchema() to set the firmware schema.</exception>
        public void VerifyReceiverFirmwareUpdate<T>(T imageIdEnum) where T: Enum
        {
            DynamicEnumeration imageID = CreateEnumeration(EnumNames.ImageID, Convert.ToInt32(imageIdEnum));
            VerifyReceiverFirmwareUpdate(imageID);
        }

        public void VerifyReceiverFirmwareUpdate(IDynamicEnumeration imageId)
        {
            VerifyCorrectEnumerationName(imageId, EnumNames.ImageID);
            byte[] response = SendCommand(ReceiverCommand.VerifyReceiverFirmwareUpdate, Timeout, imageId.ToByte());
            ReceiverApiHelpers.VerifyPayloadLength(0, response.Length);
        }
        
        private static bool DoCheckCompatibleApiVersion(Version deviceVersionToCheck, Version secureReceiverApi,
            out Version minimumDeviceCompatibleVersion)
        {
            if (deviceVersionToCheck == null)
            {
                throw new ArgumentNullException("deviceVersionToCheck");
            }

            // Assume firmware and SecureReceiverAPI versioning semantics are similar.
            // The firmware will have a version that looks like 1.0.XXX.0 while the
            // API will have a version like 1.0.0.0.
            // Both will mostly share the Major and Minor numbers as they are supposed to
            // represent the same thing for my purposes.
            minimumDeviceCompatibleVersion = new Version(deviceVersionToCheck.Major, deviceVersionToCheck.Minor, 0, 0);
            
            // Check if minimum major version is included in this API version.
            if (secureReceiverApi.Major > deviceVersionToCheck.Major)
            {
                return true;
            }
            
            if (secureReceiverApi.Major == deviceVersionToCheck.Major)
            {
                if (secureReceiverApi.Minor >= deviceVersionToCheck.Minor)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Retrieves the firmware version stored on the receiver device.
        /// </summary>
        /// <returns>The device firmware version or null if the API could not parse the 
        /// device firmware version from the firmware header.</returns>
        internal Version GetFirmwareVersion()
        {
            string deviceVersion = (string) ReadFirmwareHeader()[EnumNames.ElementSwVersion];
            Version ret;
            if (Version.TryParse(deviceVersion, out ret))
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Checks the device software version against the minimum compatible version.
        /// </summary>
        /// <param name="minimumCompatibleVersion">The minimum compatible version that is expected by the API.</param>
        /// <returns>True if the device version is at least the minimum compatible version, false if it is
        /// lower or could not be parsed.</returns>
        internal bool DeviceVersionTooOld(out Version minimumCompatibleVersion)
        {
            string deviceVersion = (string) ReadFirmwareHeader()[EnumNames.SwVersion];
            minimumCompatibleVersion = PridanorConstants.MinimumCompatibleFirmwareVersion;
           
            Version deviceVersionParsed;
            if (!Version.TryParse(deviceVersion, out deviceVersionParsed))
            {
                return false;
            }

            return deviceVersionParsed >= minimumCompatibleVersion;
        }

        internal bool CompatibleDeviceApiVersion(Version apiVersion, out Version minimumCompatibleVersion)
        {
            string deviceVersion = (string) ReadFirmwareHeader()[EnumNames.SwVersion];
            minimumCompatibleVersion = apiVersion;

            Version deviceVersionParsed;
            if (!Version.TryParse(deviceVersion, out deviceVersionParsed))
            {
                return false;
            }

            if (!DoCheckCompatibleApiVersion(deviceVersionParsed, apiVersion, out minimumCompatibleVersion))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region IDisposable Members

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_port != null)
                    {
                        DisconnectNoThrow();
                        _port.Dispose();
                        _port = null;
                        _schemaInternal = null;
                        _cachedFirmwareHeader = null;
                        CachedFirmwareStatus = FirmwareStatus.Unknown;
                        _workerStack.Clear();
                        _partitionOffsets.Clear();
                        _recordSpace.Clear();
                        _numberOfSegments.Clear();
                    }

                    _authenticator = null;
                    _databaseDecrypter = null;
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        #endregion
    }
}
