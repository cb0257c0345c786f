using System;
using System.Collections.Generic;
using System.Threading;
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using Unity;

namespace Pridanor.Fetch.Core
{
    public abstract class DeviceFamilyDriver : IDeviceFamilyDriver
    {
        // Sometimes you have to call DetectDevice() more than once to read from a device.
        // (e.g. if you read the device name (which returns null if it fails) and the start time)
        // This retry logic makes looping around DetectDevice() until you find a device easier to call.

        // This is the maximum amount of time within a call to Fetch() that the code will keep trying to call DetectDevice to find a device.
        private const int DETECT_DEVICE_MAX_RETRY_PERIOD_SINCE_LAUNCH_MS = 7500;

        // This is the amount of time that Fetch() will wait between calls to DetectDevice().
        private const int DETECT_DEVICE_RETRY_INTERVAL_MS = 300;

        protected IStatusHandler _statusHandler;
        protected UnityContainer _container;
        protected FetchResult _result;

        protected abstract void ReadDataFromDevice(DeviceType deviceType);
   

        /// <summary>
        /// The key is the device type id; RegisterDeviceType throws ArgumentException if the same
        /// id is registered twice.
        /// </summary>
        protected Dictionary<string, DeviceType> _deviceTypes = new Dictionary<string, DeviceType>();

        public abstract void Cleanup();

        private bool _killedSoftwareCalled = false;

        // The collection of software to kill and the accompanying executables to kill them.
        private HashSet<string> _killedSoftware = new HashSet<string>();

        // Holds the last time we tried to detect a device
        private static DateTime? _lastDeviceDetectTime;

        protected abstract FetchErrorCode InternalExecuteCommand(DeviceType deviceType, string command, string deviceSerial, string transmitterid);

        public abstract string DeviceFamily { get; }

        public abstract string DisplayName { get; }

        #region registration

        protected DeviceType RegisterDeviceType(string deviceTypeId, string deviceFamily, string humanReadableShortName, string humanReadableLongName, string deviceDriverId)
        {
            var deviceType = new DeviceType(deviceTypeId, deviceFamily, humanReadableShortName, humanReadableLongName,  deviceDriverId);
            // Dictionary.Add throws on a duplicate id, so each type id can be registered only once
            // per driver.
            _deviceTypes.Add(deviceTypeId, deviceType);
            return deviceType;
        }

        #endregion

        #region get/sets

        public IStatusHandler StatusHandler { get { return _statusHandler; } set { _statusHandler = value; } }
        public FetchResult LastFetchResult { get { return _result; } }

        #endregion

        #region Virtual Methods

        protected virtual void PostFetch()
        {
        }
        protected virtual void PreFetch()
        {
        }

        public virtual void UseMock(string mockDevice)
        {
        }

        public virtual List<DeviceInfo> GetDeviceList()
        {
            return null;
        }
        #endregion        

        #region Public Methods

        /// <summary>
        /// Detects the device onnected to the system
        /// </summary>
        /// <param name="deviceTypeName"> Type of the device family being looked for </param>
        /// <returns></returns>
        public virtual FetchResult Fetch(string deviceTypeName = null)
        {
            // A fresh result is created for every call, so log lines from WriteLog go only to the
            // current fetch.
            _result = new FetchResult(_container);

            PreFetch();

            // Let the user know that we're detecting the device, which might take a while
            SetStatusTextWhenSearchingForDevices(DeviceNames(DeviceTypes));

            DeviceType specificDeviceType = null;

            if (deviceTypeName != null)
            {
                if (!_deviceTypes.ContainsKey(deviceTypeName))
                {
                    // An unknown type name marks the result as failed but does not return;
                    // detection still runs across all types with specificDeviceType null.
                    _result.FailWithMessage(string.Format("Invalid device type '{0}'", deviceTypeName),
                        FetchErrorCode.DeviceNotFound);
                }
                else
                {
                    specificDeviceType = _deviceTypes[deviceTypeName];
                }
            }

            // With 7500 ms and 300 ms, this allows roughly 25 attempts at most, depending on how
            // long DetectDevice takes.
            DeviceType deviceObj = DetectDeviceWithRetry(specificDeviceType, maxRetrySinceLaunchMs: DETECT_DEVICE_MAX_RETRY_PERIOD_SINCE_LAUNCH_MS, retryIntervalMs: DETECT_DEVICE_RETRY_INTERVAL_MS);

            // Did we find it?
            if (deviceObj != null)
            {
                // Let the user know that we found the device and are fetching data
                _result.DeviceType = deviceObj;

                SetStatusTextWhenFetchingFromDevice(deviceObj.HumanReadableShortName);

                ReadDataFromDevice(deviceObj);

                // PostFetch runs only when ReadDataFromDevice left the result in the Succeeded
                // state.
                if (_result.Status == FetchStatus.Success)
                {
                    // Let any any special family (Pridanor, Medtronic) handling of the data
                    PostFetch();
                }
            }
            else
            {
                // This keeps an earlier error code, such as the invalid type above, instead of
                // replacing it with DeviceNotFound.
                if (_result.ErrorCode == FetchErrorCode.NoError)
                {
                    _result.FailWithMessage("Device not found", FetchErrorCode.DeviceNotFound);
                }
            }

            // .. and we're done!
            return _result;
        }

        /// <summary>
        /// Executes a custom command on the device.
        /// </summary>
        /// <remarks>
        /// It is likely that not all devices will be able to execute commands. However, those that can
        /// should provide the executable in the family driver.
        /// </remarks>
        /// <param name="deviceTypeId">Id of the DeviceType to look for</param>
        /// <param name="command">The command that needs to be sent to the device</param>
        /// <param name="deviceSerial">Serial number of the device </param>
        /// <param name="transmitterId">Id of the transmitter connected to a device, if any</param>
        public virtual FetchResult ExecuteCommand(string deviceTypeId, string command, string deviceSerial, string transmitterId)
        {
            _result = new FetchResult(_container);
            _result.CustomCommand = command;

            // ContainsKey throws ArgumentNullException when deviceTypeId is null.
            if (!_deviceTypes.ContainsKey(deviceTypeId))
            {
                _result.FailWithMessage($"Device type {deviceTypeId} is invalid", FetchErrorCode.ConfigurationError);
                return _result;
            }

            var deviceType = _deviceTypes[deviceTypeId];

            // Let the user know that we're detecting the device, which might take a while
            SetStatusTextWhenSearchingForDevices(DeviceNames(new[] { deviceType }));

            WriteLog("Searching for a {0}...", deviceType.HumanReadableShortName);

            // See if we can find the device
            DeviceType deviceObj = DetectDevice(deviceType);

            // Did we find it?
            if (deviceObj != null)
            {
                // Remember the device type
                _result.DeviceType = deviceObj;

                // Let the user know that we found the device and are fetching data
                SetStatusTextWhenFetchingFromDevice(deviceObj.HumanReadableShortName);

                // Send the command
                _result.ErrorCode = InternalExecuteCommand(deviceObj, command, deviceSerial, transmitterId);

                // Only the four codes mapped in FailureMessage fail the result; any other code
                // returned by the command is left as it is.
                var failMessage = FailureMessage(_result.ErrorCode);
                if (!string.IsNullOrEmpty(failMessage))
                {
                    _result.FailWithMessage(failMessage, _result.ErrorCode);
                }
            }
            else
            {
                if (_result.ErrorCode == FetchErrorCode.NoError)
                {
                    _result.FailWithMessage("Device not found", FetchErrorCode.DeviceNotFound);
                }
            }

            // .. and we're done!
            return _result;
        }

        /// <summary>
        /// Returning null means the code is not turned into a failure message.
        /// </summary>
        string FailureMessage(FetchErrorCode errorCode)
        {
            switch (errorCode)
            {
                case FetchErrorCode.DeviceSerialDoesNotMatch:
                    return "Serial number does not match";
                case FetchErrorCode.IncorrectDeviceType:
                    return "Incorrect device type for this command";
                case FetchErrorCode.MissingParameter:
                    return "This command requires a parameter which was not supplied.";
                case FetchErrorCode.TransmitterDoesNotMatch:
                    return "Transmiter does not match";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the names of the device types in the list passed in.
        /// </summary>
        /// <param name="deviceTypes"></param>
        /// <returns></returns>
        public static string[] DeviceNames(DeviceType[] deviceTypes)
        {
            // The names keep the order of the input array; a null element throws
            // NullReferenceException.
            List<string> deviceNames = new List<string>();
            foreach (var deviceType in deviceTypes)
            {
                deviceNames.Add(deviceType.HumanReadableShortName);
            }
            return deviceNames.ToArray();
        }

        public DeviceType[] DeviceTypes
        {
            get
            {
                // The copy means callers cannot change the registered set; the order follows the
                // dictionary's enumeration order.
                var deviceTypes = new List<DeviceType>();
                foreach (var deviceType in _deviceTypes.Values)
                {
                    deviceTypes.Add(deviceType);
                }
                return deviceTypes.ToArray();
            }
        }
         
        // Look for a specific device type in the system.
        public DeviceType DetectDevice()
        {
            return DetectDevice(null);
        }

        /// <summary>
        /// Detects the device onnected to the system
        /// </summary>
        /// <param name="specificDeviceType"> Type of the device family being looked for </param>
        /// <returns></returns>
        public virtual DeviceType DetectDevice(DeviceType specificDeviceType)
        {
            // By default nothing is detected, so Fetch keeps retrying until the time limit unless
            // a subclass overrides this.
            return null;
        }



        #endregion

        #region handy wrapper to make logging easier

        public override string ToString()
        {
            return this.DisplayName;
        }

        public void WriteLog(string format, params object[] args)
        {
            // Any braces in text meant to be literal must be doubled, or string.Format throws
            // FormatException.
            string text = string.Format(format, args);
            WriteLog(text);
        }

        public void WriteLog(string text)
        {
            // Log lines written before the first Fetch or ExecuteCommand call are dropped, because
            // no result exists yet.
            if (_result != null)
            {
                _result.AppendLog(text);
                _result.AppendLog("\n");
            }
        }

        public void UpdateStatusText(string text)
        {
            if (_statusHandler != null)
            {
                _statusHandler.SetStatusText(text);
            }
        }

        public void SetProgress(uint progress)
        {
            if (_statusHandler != null)
            {
                _statusHandler.SetProgress(progress);
            }
        }

        public void SetProgress(uint progress, uint max)
        {
            if (_statusHandler != null)
            {
                _statusHandler.SetProgress(progress, max);
            }
        }
        #endregion

        #region creating status text
        // UpdateStatusText makes it easier to say what we're looking for
        // -- so we don't have to have devices if / else clauses all over the place
        public void SetStatusTextWhenSearchingForDevices(IList<string> devices)
        {            
            // For three names this gives, for example, "Looking for A, B or C".
            UpdateStatusText($"Looking for {SentenceBuilder.CreateSentenceFromList(devices, "or")}");
        }

        // UpdateStatusText makes it easier to say what we're looking for
        // -- so we don't have to have devices if / else clauses all over the place
        public void SetStatusTextWhenSearchingForDevice(string device)
        {
            UpdateStatusText($"Looking for {SentenceBuilder.PrefixStringWithAorAn(device)}");
        }

        public void SetStatusTextWhenFetchingFromDevice(string device)
        {
            UpdateStatusText($"Fetching data from {SentenceBuilder.PrefixStringWithAorAn(device)}");
        }

        public void SetStatusTextWhenPoweringOffDevice()
        {
            UpdateStatusText($"Sending device to sleep...");
        }
        #endregion


        /// <summary>
        /// This method runs a loop that calls DetectDevice() until it finds a device. The time limits are controlled by parameter arguments.
        /// </summary>
        /// <param name="specificDeviceType">The type of device you're looking for. (e.g. G5, Omron, etc)</param>
        /// <param name="maxRetrySinceLaunchMs">The loop will run for no more than this amount of time, in milliseconds, since the app launched.</param>
        /// <param name="retryIntervalMs">The amout of time between calls to DetectDevice().</param>
        /// <returns></returns>
        private DeviceType DetectDeviceWithRetry(DeviceType specificDeviceType, int maxRetrySinceLaunchMs, int retryIntervalMs = 500)
        {
            // This is taken on entry to this method, not at process start, so the limit is
            // measured per call.
            var appLaunchTime = DateTime.Now;

            if (maxRetrySinceLaunchMs <= 0)
            {
                throw new ArgumentException("must be greater than 0",
                                            nameof(maxRetrySinceLaunchMs));
            }

            if (retryIntervalMs <= 0)
            {
                throw new ArgumentException("must be greater than 0",
                                            nameof(retryIntervalMs));
            }

            // First time in.
            _lastDeviceDetectTime = DateTime.Now;

            // Try to detect the device.
            DeviceType deviceObj = DetectDevice(specificDeviceType);
            var detectionAttemptCount = 0;

            // Did we find it? If not, keep calling until we find a device OR time out,
            // which is a function of the time since the app first launched.
            // (Once a DLL is loaded and we wait say 2 seconds to call Fetch, calling fetch will fetch in the first try.)
            // (If the DLL has not been loaded yet, the time to get loaded might be a second or two, so this loop makes sure we
            // have enough attempt counts and sufficient time to load the driver and power on the device.)
            while (deviceObj == null && (_lastDeviceDetectTime.Value - appLaunchTime).TotalMilliseconds < maxRetrySinceLaunchMs)
            {
                detectionAttemptCount = detectionAttemptCount + 1;

                _lastDeviceDetectTime = DateTime.Now;

                // try detecting the device
                deviceObj = DetectDevice(specificDeviceType);

                // Wait a specified number of milliseconds before the next retry attempt
                if (deviceObj == null)
                {
                    // The sleep is skipped once a device is found, so a success returns without
                    // delay.
                    Thread.Sleep(retryIntervalMs);
                }
            }

            return deviceObj;
        }
    }
}
