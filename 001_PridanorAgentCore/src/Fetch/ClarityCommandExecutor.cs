/*
 * Routes receiver commands from the agent to a device-family driver and decides which driver each
 * device type gets. Initialize stores the device type, auth parameters and an optional factory.
 * The Driver property then builds the driver on first use, through that factory or through this
 * class itself, and each command method forwards to it. As its own factory, the class opens an
 * authenticated serial driver for G6Scout and for types at or above Clarity, and a
 * ReceiverApi-based driver otherwise. GetDeviceList needs no Initialize: it merges the devices the
 * scout driver reports with those the secure family lists.
 */
using System.Collections.Generic;
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Fetch.ClarityAuthenticator;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Models;
using Pridanor.Receiver.Secure;
using Newtonsoft.Json.Linq;

namespace Pridanor.Agent.Core.Fetch
{
    public class ClarityCommandExecutor : IClarityCommandExecutor, IDeviceDriverFactory
    {
        /// <summary>
        /// The driver is built once and cached. Initialize must run before the first command,
        /// because the factory is called with whatever deviceType and authParameters hold at that
        /// moment. A later Initialize call leaves an already-built driver in place.
        /// </summary>
        private IDeviceFamilyDriver Driver
        {
            get
            {
                if (driver == null)
                {
                    driver = (driverFactory ?? this).GetDeviceFamilyDriver(deviceType, authParameters);
                }
                return driver;
            }
        }

        private IDeviceFamilyDriver driver;

        private IDeviceDriverFactory driverFactory;

        private PridanorDeviceType deviceType;

        private ClarityAuthParameters authParameters;

        private ILogger logger;

        private AppPaths appPaths;

        /// <summary>
        /// Only stores the logger and paths that built drivers receive; no device is opened here.
        /// </summary>
        public ClarityCommandExecutor(
            ILogger logger,
            AppPaths appPaths)
        {
            // ReSharper disable once ConstantConditionalAccessQualifier
            logger.ThrowOnNull(() => logger);
            appPaths.ThrowOnNull(() => appPaths);

            this.logger = logger;
            this.appPaths = appPaths;
        }

        public void Initialize(PridanorDeviceType deviceType, ClarityAuthParameters authParams, IDeviceDriverFactory driverFactory = null)
        {
            this.deviceType = deviceType;
            this.driverFactory = driverFactory;
            authParameters = authParams;
        }

        /// <summary>
        /// Builds its own short-lived G6Scout driver and disposes it at once, so it neither needs
        /// nor touches the cached Driver. If a supplied factory returns null, the list starts empty
        /// and then the secure family's devices are appended.
        /// </summary>
        public List<DeviceInfoLegacy> GetDeviceList(ClarityAuthParameters authParams, IDeviceDriverFactory driverFactory = null)
        {
            driverFactory = driverFactory ?? this;
            List<DeviceInfoLegacy> deviceList;
            using (var scout = driverFactory.GetDeviceFamilyDriver(PridanorDeviceType.G6Scout, authParams))
            {
                deviceList = scout?.GetDeviceList(authParams) ?? new List<DeviceInfoLegacy>();
            }

            deviceList.AddRange(SecureDeviceFamily.GetDeviceList(authParams, logger));
            return deviceList;
        }

        public FetchErrorCode Blind(string deviceSerial)
        {
            return Driver.Blind(deviceSerial);
        }

        public FetchErrorCode Unblind(string deviceSerial)
        {
            return Driver.Unblind(deviceSerial);
        }

        public FetchErrorCode Reset(string deviceSerial)
        {
            return Driver.Reset(deviceSerial);
        }

        public System.Threading.Tasks.Task<FetchErrorCode> ResetReader(string deviceSerial)
        {
            return Driver.ResetReader(deviceSerial);
        }

        public Dictionary<string, object> ConnectToReader()
        {
            return Driver.ConnectToReader();
        }

        public System.Threading.Tasks.Task<FetchErrorCode> PairWithTransmitter(string transmitterId)
        {
            return Driver.PairWithTransmitter(transmitterId);
        }

        public FetchResult ReadDeviceData(
            IStatusHandler statusHandler,
            JObject cursorJson,
            string domainUrl,
            int[] excludedPartitions,
            UploadFormat format = UploadFormat.binary)
        {
            return Driver.Fetch(statusHandler, domainUrl, excludedPartitions, cursorJson, format);
        }

        /// <summary>
        /// Disposes only a driver that was actually built; if no command ever ran, there is nothing
        /// to release.
        /// </summary>
        public void Dispose()
        {
            driver?.Dispose();
        }

        public FetchResult ExecuteCustomCommand(
            string deviceType,
            string command,
            string deviceSerial,
            string transmitterId)
        {
            return Driver.ExecuteCommand(deviceType, command, deviceSerial, transmitterId);
        }

        public FWUpgradeResult UpdateFirmware(
            string receiverSerial,
            string imageUrl,
            string imageChecksum,
            int writingApplicationTimeout,
            int writingResourcesTimeout,
            int writingBootloaderTimeout,
            int firmwareUpdateTimeout,
            IStatusHandler handler)
        {
            return Driver?.UpdateFirmware(
                receiverSerial,
                imageUrl,
                imageChecksum,
                writingApplicationTimeout,
                writingResourcesTimeout,
                writingBootloaderTimeout,
                firmwareUpdateTimeout,
                handler);
        }

        public IDeviceFamilyDriver GetDeviceFamilyDriver(PridanorDeviceType deviceType, ClarityAuthParameters authParams)
        {
            // Secure route, taken for G6Scout or any enum value at or above Clarity. Exactly one
            // receiver port must be present: none gives a message like "No G6Scout found." and two
            // or more give "Found more than one G6Scout."
            if (deviceType == PridanorDeviceType.G6Scout || deviceType >= PridanorDeviceType.Clarity)
            {
                var ports = UsbSerialPort.FindReceiverPorts();

                if (ports.Length == 0)
                {
                    throw new ReceiverNotConnectedException("No "+ deviceType.ToString() + " found.");
                }
                
                if (ports.Length > 1)
                {
                    throw new ReceiverNotConnectedException("Found more than one " + deviceType.ToString() + ".");
                }

                // If the authenticator fails to initialize, a PkiServerAuthException is thrown
                // before the single port is wrapped in a ClaritySecureReceiverApi.
                var authenticator = new ClarityAuthenticator.Authenticator(authParams, logger);

                if (!authenticator.Initialize())
                {
                    throw new PkiServerAuthException("Cannot initialize authenticator.");
                }

                return new SecureDeviceFamily(
                    new ClaritySecureReceiverApi(ports[0], authenticator),
                    logger,
                    appPaths);
            }
            // Every other device type gets the legacy family driver, with no port lookup or
            // authentication at this point.
            return new PridanorDeviceFamily(
                new Receiver.Common.ReceiverApi(),
                logger,
                appPaths);
        }
    }
}
