/*
 * Declares the enumerations a firmware update uses for its named states, the mode the receiver
 * answers in, what was detected on the device and the data flash layout.
 */
using System;

namespace Pridanor.Agent.Core.Firmware.Update
{
    public class FirmwareUpdateEnums
    {
        public enum FirmwareUpdateState
        {
            None,
            Connecting,
            Attaching,
            Detecting,
            Selecting,
            Preparing,
            Starting,
            Confirming,
            Deploying,
            Verifying,
            Done,
            Failed
        }

        public enum ReceiverMode
        {
            Unknown,
            NoReceiver,
            TinyBooterMode,
            FirmwareMode
        }

        internal enum DetectedFirmwareState
        {
            Unknown,
            FirmwareReadyForUpdate,
            FirmwareApiNotCompatible,
            FirmwareInBlindedMode,
            PriorUpdateFailedStartOver,
            PriorUpdateFailedVerifyOnly,
            ErrorReadingFirmware
        }

        internal enum FlashType
        {
            /// <summary>
            /// Unknown is the default value, and TinyBooterModeAddresses.Configure throws for it
            /// and for any value other than Single or Double.
            /// </summary>
            Unknown,
            Single,
            Double
        }
    }
}
