/*
 * Updates the firmware of a USB-attached receiver. The receiver is first switched from its
 * application firmware into TinyBooter mode. The image parts are then written through the MFDeploy
 * engine, the receiver is rebooted, and settings are written back through the receiver API.
 * DeployFirmware drives the whole sequence, and the other methods detect the port, the mode and
 * the flash type, move text and raw bytes in flash pages, write the parameter and status markers,
 * and turn elapsed time into progress and wait limits. The FirmwareUpdateContext carries paths and
 * image data in, and receives the last exception and the duration back. TinyBooterModeAddresses
 * and FirmwareAppModeAddresses are reconfigured for the detected flash type each time a new
 * session opens, before addresses that depend on it are used.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Pridanor.Common;
using Pridanor.Receiver.Common;
using Microsoft.NetMicroFramework.Tools.MFDeployTool.Engine;

namespace Pridanor.Agent.Core.Firmware.Update
{
    /// <summary>
    /// Stateless helpers. State passes through the context, the port and the wrapper arguments,
    /// apart from the static address tables that each session reconfigures for the detected flash
    /// type.
    /// </summary>
    public static class UpdateTools
    {
        #region methods for generic firmware image deployment

        /// <summary>
        /// In TinyBooter mode the MFDeploy wrapper reports multi-bank support directly, so no page
        /// probing is needed: a multi-bank device is Double, anything else Single.
        /// </summary>
        internal static FirmwareUpdateEnums.FlashType FindAttachedReceiverFlashType(MFDeployWrapper mfd) {
            return(
                mfd.IsMultiFlashBankSupported
                    ? FirmwareUpdateEnums.FlashType.Double
                    : FirmwareUpdateEnums.FlashType.Single
            );
        } // FindAttachedReceiverFlashType


        /// <summary>
        /// Probes the flash type in application mode. It reads a page that exists on every layout,
        /// then a page that exists only in a second bank. The outer catch turns every failure into
        /// one generic exception with no inner exception. This covers connect, version check and
        /// the null first page thrown just below.
        /// </summary>
        internal static FirmwareUpdateEnums.FlashType FindAttachedReceiverFlashType(UsbComPort usbComPort) {
            try {
                // The API session is disposed whether the probe returns or throws, so the port is
                // free for the next session that DeployFirmware opens on it.
                using(ReceiverApi rapi = new ReceiverApi(usbComPort)) {
                    rapi.Connect();
                    rapi.VerifyApiVersion();

                    // Flash bank 0 will always be present regardless of flash type
                    byte[] PageData = rapi.ReadFlashPage(1272);
                    if(PageData == null)
                        throw new PridaNorException("Failed to read factory resource page.");

                    // Flash bank 1 is available only on the double flashed devices.  An exception implies single flash.
                    try {
                        // Only a non-null second page gives Double. A null page gives Single, and
                        // so does an exception, through the inner catch, without reaching the
                        // outer "could not be contacted" handler.
                        PageData = rapi.ReadFlashPage(1752);
                        return(
                            PageData != null
                                ? FirmwareUpdateEnums.FlashType.Double
                                : FirmwareUpdateEnums.FlashType.Single
                        );
                    } catch {
                        return(FirmwareUpdateEnums.FlashType.Single);
                    }
                }
            } catch {
                throw new PridaNorException("Receiver firmware could not be contacted.");
            }
        } // FindAttachedReceiverFlashType


        /// <summary>
        /// Callers get either null or a port that reports itself connected. A port that is found
        /// but not connected is disposed here, so the caller never owns it.
        /// </summary>
        internal static UsbComPort FindAttachedReceiverPort() {
            UsbComPort usbComPort = UsbComPort.LookupPort();
            if(usbComPort != null) {
                if(!usbComPort.IsConnected) {
                    usbComPort.Dispose();
                    usbComPort = null;
                }
            }
            return(usbComPort);
        } // FindAttachedReceiverPort


        /// <summary>
        /// Mode starts as Unknown. A null or disconnected port gives NoReceiver. A port that
        /// answers the receiver API gives FirmwareMode. Otherwise the port is pinged through
        /// MFDeploy: a TinyBooter answer gives TinyBooterMode, and any other answer leaves Unknown.
        /// Only MFDeviceNoResponseException maps to NoReceiver; other exceptions from connect or
        /// ping reach the caller.
        /// </summary>
        internal static FirmwareUpdateEnums.ReceiverMode DetectReceiverMode(UsbComPort usbComPort) {
            FirmwareUpdateEnums.ReceiverMode mode = FirmwareUpdateEnums.ReceiverMode.Unknown;
            if(null != usbComPort && usbComPort.IsConnected) {
                // See if there is a receiver on this port
                if(ReceiverApi.IsReceiverOnPort(usbComPort.PortNumber)) {
                    mode = FirmwareUpdateEnums.ReceiverMode.FirmwareMode;
                } else {
                    // The second argument is only a descriptive label built from the port name,
                    // for example "Pridanor coms port COM5" for port COM5.
                    MFPortDefinition portDefinition = new MFSerialPort(usbComPort.PortName, String.Format(format: @"Pridanor coms port {0}", arg0: usbComPort.PortName));
                    try {
                        using(MFDeploy deploy = new MFDeploy()) {
                            using(MFDevice device = deploy.Connect(portDefinition)) {
                                PingConnectionType pp = device.Ping();
                                // Any ping answer other than TinyBooter keeps the mode Unknown,
                                // which DeployFirmware rejects through its default case.
                                if(PingConnectionType.TinyBooter == pp)
                                    mode = FirmwareUpdateEnums.ReceiverMode.TinyBooterMode;
                            }
                        }
                    } catch(MFDeviceNoResponseException) {
                        mode = FirmwareUpdateEnums.ReceiverMode.NoReceiver;
                    }
                }
            } else
                mode = FirmwareUpdateEnums.ReceiverMode.NoReceiver;
            return (mode);
        } // DetectReceiverMode


        /// <summary>
        /// Kept as a named step so DeployFirmware can mark the switch into the update state with
        /// its own deploy point and progress reports.
        /// </summary>
        internal static void EnterFirmwareUpgradeMode (ReceiverApi api) {
            api.EnterFirmwareUpgradeMode();
        } // EnterFirmwareUpgradeMode()


        /// <summary>
        /// Writes text into a zero-padded page and verifies it by reading the page back. The UTF-8
        /// form must fit in the 528-byte buffer, or Array.Copy throws ArgumentException before
        /// anything is written. Example: "abc" becomes bytes 61 62 63 followed by 525 zero bytes.
        /// The read-back text is cut at index 3 to "abc", which equals the input, so the result is
        /// true.
        /// </summary>
        internal static bool WriteStringToPcUpdateStatePage(ReceiverApi api, uint address, string contents) {
            // Verify write access to the flash
            byte[] fpage = new byte[528];
            // The zero padding in fpage acts as the terminator that the read-back step searches
            // for.
            byte[] ttt = Encoding.UTF8.GetBytes(contents);
            Array.Copy(ttt, fpage, ttt.Length);
            api.WriteFlashPage(address, fpage);
            byte[] checkPage = api.ReadFlashPage(address);
            string v = Encoding.UTF8.GetString(checkPage);
            // The text ends at the first NUL, which comes from the zero padding written above. A
            // string that itself contains '\0' is therefore cut short and compares false.
            int x = v.IndexOf('\0');
            string checkStr = v.Substring(0, x < 0 ? 0 : x);
            return (checkStr == contents);
        } // WriteStringToPcUpdateStatePage


        /// <summary>
        /// Application-mode counterpart of the writer above. It reads one page through the receiver
        /// API and returns the text before the first NUL.
        /// </summary>
        internal static string ReadStringFromPcUpdateStatePage(ReceiverApi api, uint address) {
            byte[] fpage = api.ReadFlashPage(address);
            string v = Encoding.UTF8.GetString(fpage);
            int x = v.IndexOf('\0');
            string s = v.Substring(0, x < 0 ? 0 : x);
            return (s);
        } // ReadStringFromPcUpdateStatePage()


        /// <summary>
        /// Same text decoding as the receiver-API overload, but the page is read through MFDeploy
        /// while the receiver is in TinyBooter mode.
        /// </summary>
        internal static string ReadStringFromPcUpdateStatePage(MFDeployWrapper mfd, uint address) {
            mfd.ReadPage(out byte[] fpage, address);
            string v = Encoding.UTF8.GetString(fpage);
            int x = v.IndexOf('\0');
            return (v.Substring(0, x < 0 ? 0 : x));
        } // ReadStringFromPcUpdateStatePage()


        /// <summary>
        /// Returns the raw page bytes unchanged. DeployFirmware scans them for 0xFF bytes before
        /// deciding whether to move a page.
        /// </summary>
        internal static byte[] ReadFromPcUpdateStatePage(MFDeployWrapper mfd, uint address) {
            mfd.ReadPage(out byte[] fpage, address);
            return (fpage);
        } // ReadFromPcUpdateStatePage()


        /// <summary>
        /// Bootloader-mode writer with the same 528-byte limit and zero padding as the
        /// application-mode writer, but with no read-back and no result.
        /// </summary>
        internal static void WriteStringtoPcUpdateStatePage(MFDeployWrapper mfd, uint address, string contents) {
            byte[] fpage = new byte[528];
            byte[] ttt = Encoding.UTF8.GetBytes(contents);
            Array.Copy(ttt, fpage, ttt.Length);
            mfd.WritePage(fpage, address);
        } // WriteStringtoPcUpdateStatePage


        /// <summary>
        /// Acts only when the MFDeploy connection reports TinyBooter. It writes one 0xFF byte at
        /// the boot-mode status address, then checks the first byte of the page read back from that
        /// address. A mismatch, or any failure in the write or read, is rethrown as one exception
        /// that carries the inner message.
        /// </summary>
        private static void DoWriteFirmwareUpdateCompleteStatus(MFDeployWrapper mfd) {
            try {
                if(PingConnectionType.TinyBooter == mfd.ConnectionType) {
                    uint address = TinyBooterModeAddresses.BootModeStatusByteAddress;
                    byte[] whereIsFfWhenYouNeedIt = new byte[] { byte.MaxValue, };
                    // A single byte is written, not a page, so neighbouring bytes at that address
                    // keep their contents.
                    mfd.WriteBytes(whereIsFfWhenYouNeedIt, address);
                    mfd.ReadPage(out byte[] verification, address);
                    if(whereIsFfWhenYouNeedIt[0] != verification[0])
                        throw new PridaNorException("TinyBooter status write verification failed.");
                }
            } catch(Exception exception) {
                throw new PridaNorException("Exception thrown while attempting to write transfer complete status marker.\r\n" + exception.Message, exception);
            }
        } // DoWriteFirmwareUpdateCompleteStatus()


        /// <summary>
        /// Serializes the parameter record to XML, ASCII-encodes it and writes it into a fixed
        /// 489-byte zero-padded area. It then compares only the XML bytes against the page read
        /// back. XML longer than 489 bytes makes Array.Copy throw, and that is wrapped like any
        /// other failure. ASCII encoding replaces any non-ASCII character with '?'.
        /// </summary>
        private static void DoWriteFirmwareParameters(MFDeployWrapper mfd, XFirmwareParameterRecord xFirmwareParametersRecord) {
            try {
                uint address = TinyBooterModeAddresses.FirmwareParametersByteAddress;
                string xmlContent = xFirmwareParametersRecord.FullOuterXml();
                byte[] writeBuffer = System.Text.Encoding.ASCII.GetBytes(xmlContent);
                byte[] mfdBuffer = new byte[489];
                Array.Copy(writeBuffer, mfdBuffer, writeBuffer.Length);
                // The whole padded buffer is written, so any leftover bytes of a longer earlier
                // record within the 489-byte area are overwritten with zeros.
                mfd.WriteBytes(mfdBuffer, address);
                mfd.ReadPage(out byte[] k, address);
                // Only the first writeBuffer.Length bytes are compared. The zero padding after
                // them is not checked.
                for(int i = 0;
                        i < writeBuffer.Length;
                        ++i)
                    if(writeBuffer[i] != k[i])
                        throw new PridaNorException("Firmware parameters verification failed.");
            } catch(Exception exception) {
                throw new PridaNorException("Exception thrown while attempting to write firmware parameters.\r\n" + exception.Message, exception);
            }
        } // DoWriteFirmwareParameters


        /// <summary>
        /// Each of the six temp files is deleted in its own try block, so one locked or missing
        /// file does not stop the rest. File.Exists returns false for null or empty paths, so paths
        /// that were never assigned, because of an early failure, are simply skipped.
        /// </summary>
        private static void DoCleanUpTempFiles(FirmwareUpdateContext context) {
            try {
                if(File.Exists(context.AppFilePath))
                    try {
                        File.Delete(context.AppFilePath);
                    } catch {
                    }
                if(File.Exists(context.BuiltInFilePath))
                    try {
                        File.Delete(context.BuiltInFilePath);
                    } catch {
                    }
                if(File.Exists(context.NativeFilePath))
                    try {
                        File.Delete(context.NativeFilePath);
                    } catch {
                    }
                if(File.Exists(context.ConfigFilePath))
                    try {
                        File.Delete(context.ConfigFilePath);
                    } catch {
                    }
                if(File.Exists(context.BootFilePath))
                    try {
                        File.Delete(context.BootFilePath);
                    } catch {
                    }
                if(File.Exists(context.TinyBooterFilePath))
                    try {
                        File.Delete(context.TinyBooterFilePath);
                    } catch {
                    }
            } catch {
                // No error to handle here.
                // File either didn't exist or we weren't permitted to delete it
                // or we wrote it but then an error occurred before we could delete
                // it so that is ok.
            }
        } // DoCleanUpTempFiles


        /// <summary>
        /// Turns elapsed lap time into a percentage of the time budget, clamped to 100. Example:
        /// with a 20-minute budget and 5 minutes elapsed the result is 25. With 25 minutes elapsed
        /// it is 125, clamped to 100. A zero or negative budget, or zero elapsed time, gives 0.
        /// </summary>
        private static int DoCalculateElapsedTimeAsPercentage(TimeSpan totalTime, PerformanceTimer timer) {
            int percent = 0;
            TimeSpan elapsedTime = TimeSpan.FromMilliseconds(timer.GetLapTime());
            if(totalTime.Ticks > 0 && elapsedTime.Ticks > 0)
                percent = (int) ((((double) elapsedTime.Ticks) / ((double) totalTime.Ticks)) * 100.0);
            return (percent <= 100 ? percent : 100);
        } // DoCalculateElapsedTimeAsPercentage


        /// <summary>
        /// Returns the time left in the budget, but never less than minWaitTime. Example: with a
        /// 20-minute budget and 18 minutes elapsed the result is 2 minutes. With a minimum of 170
        /// seconds the result is 170 seconds. Once the budget is overrun the remaining time is
        /// negative, so the minimum is returned. A zero minimum therefore yields TimeSpan.Zero,
        /// which the polling loop in DeployFirmware uses as its exit signal.
        /// </summary>
        private static TimeSpan DoCalculateWaitTime(TimeSpan minWaitTime, TimeSpan totalTime, PerformanceTimer timer) {
            TimeSpan elapsedTime = TimeSpan.FromMilliseconds(timer.GetLapTime());
            TimeSpan remainingWaitTime = totalTime - elapsedTime;
            return (remainingWaitTime >= minWaitTime ? remainingWaitTime : minWaitTime);
        } // DoCalculateWaitTime


        /// <summary>
        /// Both header revisions must parse as integers, or the image is rejected. Both zero means
        /// only boards 1 to 5 are accepted. Otherwise the range is inclusive. Example: with min 3
        /// and max 7, board 2 is rejected and boards 3 and 7 are accepted. With min 0 and max 4,
        /// board 0 is accepted.
        /// </summary>
        internal static bool IsImageValidForBoard(FirmwareUpdateContext context, int boardID) {
            bool valid = false;
            if(Int32.TryParse(context.Image.FirmwareHeader.MinimumBoardRevision, out int min) &&
                Int32.TryParse(context.Image.FirmwareHeader.MaximumBoardRevision, out int max)) {
                // If min/max not specified, CS1 through CS5 are valid board versions for v5.2.1.0
                if(min == 0 && max == 0)
                    valid = boardID >= 1 && boardID <= 5;
                // min/max boards specified
                else if(boardID >= min && boardID <= max)
                    valid = true;
            }
            return (valid);
        } // IsImageValidForBoard


        /// <summary>
        /// Runs the full update in stages. The stages are: write the image parts to temp files;
        /// check the receiver in application mode and switch it into the update state; deploy the
        /// boot, config, native, built-in and optional TinyBooter parts; reboot if the bootloader
        /// changed; deploy the app part, parameters and completion marker; reboot; restore settings
        /// through the receiver API. maxWaitTime is the budget behind every progress percentage and
        /// every timed wait. Any exception is wrapped and rethrown. The finally block always
        /// deletes temp files, reports 100 and stores the duration.
        /// </summary>
        public static void DeployFirmware(FirmwareUpdateContext context, TimeSpan maxWaitTime, FWUpdateBackgroundWorker backgroundWorker) {
            // Stage marker. It is embedded in LastException as "s<n>" and in the progress text, so
            // a failure can be traced to the last stage reached.
            int deploy_point = 0;
            TimeSpan required_time = maxWaitTime;
            // True while a port or device session is held. On failure it decides whether the
            // attached-device list is checked to report a vanished receiver.
            bool acquiredPort = false;
            PerformanceTimer timer = new PerformanceTimer();
            timer.Start();
            // The flash type the image is built for. It is always Single or Double, and it is
            // compared later with the type the receiver had before the update.
            FirmwareUpdateEnums.FlashType initialGlobalFlashType;
            if(context.Image.FirmwareHeader.DualFlash)
                initialGlobalFlashType = FirmwareUpdateEnums.FlashType.Double;
            else
                initialGlobalFlashType = FirmwareUpdateEnums.FlashType.Single;
            // The receiver's flash type as detected before the image is written. It stays Unknown
            // until the application-mode check sets it.
            FirmwareUpdateEnums.FlashType receiverFlashTypeNext = FirmwareUpdateEnums.FlashType.Unknown;
            FirmwareUpdateEnums.FlashType globalFlashType = FirmwareUpdateEnums.FlashType.Single;
            // Set during the application-mode checks. It controls the bootloader marker, the
            // TinyBooter deploy, the extra reboot, and the flash-layout restoration in the second
            // session.
            bool updateTinyBooter = false;
            // True when the receiver's BLE software version differs from the image's. In that case
            // the receiver is reset again at the very end, and the code waits for it to return.
            bool priorAppMode = false;
            try {
                XPCParameterRecord xPCParameterRecord;
                int receiverPort;
                deploy_point = 0;
                backgroundWorker.Action = ReceiverAction.CopyingFiles;
                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "Copying to temp files");
                string tempDir = context.TempDirPath;
                // Each part gets its own GUID-named file in the temp directory, so names cannot
                // clash with existing files. All six paths are stored in the context so cleanup
                // can find them.
                context.AppFilePath = Path.Combine(tempDir, CommonTools.ConvertToString(Guid.NewGuid()));
                context.BuiltInFilePath = Path.Combine(tempDir, CommonTools.ConvertToString(Guid.NewGuid()));
                context.NativeFilePath = Path.Combine(tempDir, CommonTools.ConvertToString(Guid.NewGuid()));
                context.ConfigFilePath = Path.Combine(tempDir, CommonTools.ConvertToString(Guid.NewGuid()));
                context.BootFilePath = Path.Combine(tempDir, CommonTools.ConvertToString(Guid.NewGuid()));
                context.TinyBooterFilePath = Path.Combine(tempDir, CommonTools.ConvertToString(Guid.NewGuid()));
                File.WriteAllBytes(context.AppFilePath, context.Image.AppData);
                File.WriteAllBytes(context.BuiltInFilePath, context.Image.BuiltInData);
                File.WriteAllBytes(context.NativeFilePath, context.Image.NativeData);
                File.WriteAllBytes(context.ConfigFilePath, context.Image.ConfigData);
                // The boot and TinyBooter files are written only when the image has that data.
                // Their paths are still set, and cleanup only deletes files that exist.
                if(context.Image.HasBootData) {
                    File.WriteAllBytes(context.BootFilePath, context.Image.BootData);
                }
                if(context.Image.HasTinyBooterData) {
                    File.WriteAllBytes(context.TinyBooterFilePath, context.Image.TinyBooterData);
                }
                deploy_point = 1;
                // One record is built here and written twice: before the update if the receiver
                // has none, and again after the final reboot. Both copies carry the same fresh
                // ReceiverId.
                xPCParameterRecord = new XPCParameterRecord();
                xPCParameterRecord.ReceiverId = Guid.NewGuid();
                xPCParameterRecord.FirmwareImageId = context.Image.ImageRoot.Id;
                // The creation time is UTC shifted by the context's clock offset. The same offset
                // is applied to the system time written at the end.
                xPCParameterRecord.DateTimeCreated = DateTimeOffset.UtcNow + context.LocalClockOffset;
                xPCParameterRecord.Nickname = string.Empty;
                using(UsbComPort port = new UsbComPort(context.PortName, context.PortNumber)) {
                    if(null == port) {
                        throw new PridaNorException("Unable to construct using serial communications port.");
                    }
                    acquiredPort = true;
                    // Only FirmwareMode continues. TinyBooterMode, Unknown and NoReceiver, which
                    // falls to default, all throw before anything is written to the device.
                    FirmwareUpdateEnums.ReceiverMode receiverMode = DetectReceiverMode(port);
                    switch(receiverMode) {
                        case FirmwareUpdateEnums.ReceiverMode.FirmwareMode:
                            // The address tables must match the receiver's current layout before
                            // the application API reads headers or pages.
                            receiverFlashTypeNext = FindAttachedReceiverFlashType(port);
                            TinyBooterModeAddresses.Configure(receiverFlashTypeNext);
                            FirmwareUpdateDataStructs.FirmwareAppModeAddresses.Configure(receiverFlashTypeNext);
                            string newBlesoftVersion;
                            using(ReceiverApi firmwareAppApi = new ReceiverApi(port)) {
                                firmwareAppApi.Connect();
                                firmwareAppApi.VerifyApiVersion();
                                newBlesoftVersion = context.Image.FirmwareHeader.BLESoftwareVersion;
                                XFirmwareHeader receiverFirmwareHeader = firmwareAppApi.ReadFirmwareHeader();
                                // Matching BLE software versions shorten the budget by 11 minutes.
                                // Example: a 25-minute maxWaitTime becomes 14 minutes. With a
                                // budget under 11 minutes it goes negative, so progress stays 0
                                // and every wait falls back to its minimum.
                                if(receiverFirmwareHeader.BLESoftwareVersion == newBlesoftVersion) {
                                    required_time = required_time.Subtract(new TimeSpan(0, 11, 0));
                                    priorAppMode = false;
                                } else {
                                    priorAppMode = true;
                                }
                                backgroundWorker.SourceFirmware = receiverFirmwareHeader.SoftwareNumber + "." + receiverFirmwareHeader.FirmwareVersion;
                                backgroundWorker.TargetFirmware = context.Image.FirmwareHeader.SoftwareNumber + "." + context.Image.FirmwareHeader.FirmwareVersion;
                                backgroundWorker.Action = ReceiverAction.CheckingTinybooterVersion;
                                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer));
                                // If the image names a TinyBooter version, it is compared with the
                                // receiver's, and an empty receiver version counts as "1".
                                // Example: receiver empty and image "1" means no bootloader
                                // update, while image "2" means update. If the image names no
                                // version, an update is forced only for board ids 1 and 2.
                                string receiver_TinyBooterVersion = receiverFirmwareHeader.TinyBooterVersion;
                                string imageTinyBooterVersion = context.Image.FirmwareHeader.TinyBooterVersion;
                                if(imageTinyBooterVersion.IsNotNullOrEmpty()) {
                                    if(receiver_TinyBooterVersion.IsNullOrEmpty())
                                        receiver_TinyBooterVersion = "1";
                                    if(receiver_TinyBooterVersion == imageTinyBooterVersion)
                                        updateTinyBooter = false;
                                    else {
                                        backgroundWorker.ReasonForTinybooterChange = "Versions differ";
                                        updateTinyBooter = true;
                                    }
                                } else {
                                    ushort receiver_hardwareVersion = firmwareAppApi.ReadHardwareBoardId();
                                    if(receiver_hardwareVersion == 1 || receiver_hardwareVersion == 2) {
                                        backgroundWorker.ReasonForTinybooterChange = "Incompatible board version=" + receiver_hardwareVersion.ToString();
                                        updateTinyBooter = true;
                                    }
                                }
                                // A single-flash image on a double-flash receiver forces the
                                // bootloader update, and its reason replaces any earlier one.
                                if(initialGlobalFlashType == FirmwareUpdateEnums.FlashType.Single && receiverFlashTypeNext == FirmwareUpdateEnums.FlashType.Double) {
                                    backgroundWorker.ReasonForTinybooterChange = "Downgrade to single flash not supported";
                                    updateTinyBooter = true;
                                }
                                // Checked before anything is written, so a required but missing
                                // TinyBooter part fails while the receiver is still in application
                                // mode.
                                if(updateTinyBooter) {
                                    if(!context.Image.HasTinyBooterData || null == context.Image.TinyBooterData) {
                                        throw new PridaNorException("Internal error - mandatory TinyBooter firmware target version mismatch");
                                    }
                                }
                            }
                            deploy_point = 2;
                            // A second API session is opened after the first is disposed. This one
                            // performs the checks that can still abort, and then the switch into
                            // the update state.
                            using(ReceiverApi firmwareAppApi = new ReceiverApi(port)) {
                                firmwareAppApi.Connect();
                                firmwareAppApi.VerifyApiVersion();
                                acquiredPort = true;
                                if(!firmwareAppApi.HasManufacturingParameters()) {
                                    throw new PridaNorException("The receiver does not have manufacturing parameters and cannot be updated.");
                                }
                                // Board compatibility is enforced unless the image opts out. For
                                // the message, the revisions are parsed again, and a value that
                                // fails to parse shows as CS0.
                                if(!context.Image.IgnoreBoardUpdateCompatibility) {
                                    int receiverBoardID = firmwareAppApi.ReadHardwareBoardId();
                                    if(!IsImageValidForBoard(context, receiverBoardID)) {
                                        Int32.TryParse(context.Image.FirmwareHeader.MinimumBoardRevision, out int min);
                                        Int32.TryParse(context.Image.FirmwareHeader.MaximumBoardRevision, out int max);
                                        throw new PridaNorException(string.Format("This receiver hardware version (CS{0}) is not supported by this firmware (min=CS{1}, max=CS{2})", receiverBoardID, min.ToString(), max.ToString()));
                                    }
                                }
                                // A LastPage of UInt32.MaxValue is treated as "no PC parameter
                                // record". The record is written and the range read again. If it
                                // is still empty, the update stops before the mode switch.
                                PageRange receiverPcParameters = firmwareAppApi.ReadDatabasePageRange(ReceiverRecordType.PcParameter);
                                if(receiverPcParameters.LastPage == UInt32.MaxValue) {
                                    firmwareAppApi.WritePcParameters(xPCParameterRecord.FullOuterXml());
                                    deploy_point = 3;
                                    backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "PC Parameters");
                                    receiverPcParameters = firmwareAppApi.ReadDatabasePageRange(ReceiverRecordType.PcParameter);
                                    if(receiverPcParameters.LastPage == UInt32.MaxValue) {
                                        throw new PridaNorException("Unable to write PC Parameters record");
                                    }
                                }
                                deploy_point = 8;
                                backgroundWorker.Action = ReceiverAction.EnteringFirmwareUpdateState;
                                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "state 3");
                                // After this call the receiver leaves application mode, so the API
                                // session is closed and the port counted as released.
                                EnterFirmwareUpgradeMode(firmwareAppApi);
                                deploy_point = 9;
                                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "state 4");
                                acquiredPort = false;
                            }
                            // A fixed 20-second wait, reporting progress each second, while the
                            // receiver restarts into TinyBooter. The mode is not rechecked here,
                            // so the following MFDeploy session is the first contact after the
                            // switch.
                            for(int j = 0; j < 20; j++) {
                                deploy_point = 10;
                                backgroundWorker.Action = ReceiverAction.WaitingForFirmwareUpdateState;
                                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "Reboot to tinybooter #");
                                Thread.Sleep(1000);
                            }
                            break;
                        case FirmwareUpdateEnums.ReceiverMode.TinyBooterMode:
                            throw new PridaNorException("Receiver appears to be in tinybooter mode already");
                        case FirmwareUpdateEnums.ReceiverMode.Unknown:
                        default:
                            throw new PridaNorException("Unable to restart the receiver");
                    }
                    // Only the FirmwareMode branch reaches this point, because every other case
                    // throws.
                    deploy_point = 13;
                    backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "TinyBooter Mode");
                    // The first TinyBooter session. The flash type is detected again through
                    // MFDeploy and the address tables reconfigured, because the bootloader may
                    // report the layout differently from the application.
                    using(MFDeployWrapper mfd = new MFDeployWrapper(port.PortNumber, context.SerialNumber)) {
                        receiverFlashTypeNext = FindAttachedReceiverFlashType(mfd);
                        TinyBooterModeAddresses.Configure(receiverFlashTypeNext);
                        FirmwareUpdateDataStructs.FirmwareAppModeAddresses.Configure(receiverFlashTypeNext);
                        acquiredPort = true;
                        // Engine progress events ignore value and total. They just repeat the
                        // time-based percentage together with the current stage number.
                        mfd.OnProgress += new MFDevice.OnProgressHandler((value, total, status) => {
                            backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                        });
                        try {
                            mfd.SpecialDatabaseEraseDuringUpdate(TinyBooterModeAddresses.SpecialDatabaseEraseEndingBlockByteAddress, TinyBooterModeAddresses.FileSystemStartByteAddress);
                        } catch {
                            // Do not care - this is a special command that is not supported by all tinybooters...
                        }
                        // One counter is passed by ref to every Deploy call in this session.
                        UInt32 writtenBytes = 0;
                        deploy_point = 14;
                        // Deploy order is boot (optional), config, bootloader marker, native,
                        // built-in, then TinyBooter (optional). After each of the boot, config,
                        // native and built-in deploys, the code checks the receiver is still
                        // attached and throws "SerialPortLost" if it is not.
                        if(context.Image.HasBootData) {
                            backgroundWorker.Action = ReceiverAction.WritingBootFile;
                            backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                            if(!mfd.Deploy(context.BootFilePath, null, ref writtenBytes)) {
                                throw new PridaNorException("Deploy");
                            }
                            if(!GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached()) {
                                throw new PridaNorException("SerialPortLost");
                            }
                        }
                        deploy_point = 15;
                        backgroundWorker.Action = ReceiverAction.WritingConfigFile;
                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                        if(!mfd.Deploy(context.ConfigFilePath, null, ref writtenBytes)) {
                            throw new PridaNorException("Deploy");
                        }
                        if(!GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached()) {
                            throw new PridaNorException("SerialPortLost");
                        }
                        // A four-byte marker is written at a fixed address only when the
                        // bootloader is being replaced. It is written before the native and
                        // built-in parts, and the second session overwrites it with 0xFF bytes
                        // once the update completes.
                        byte[] ok = new byte[] { (byte) 68, (byte) 76, (byte) 84, (byte) 66, };
                        if(updateTinyBooter) {
                            backgroundWorker.Action = ReceiverAction.WritingBtlData;
                            backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer));
                            mfd.WriteBytes(ok, 270432);
                        }
                        deploy_point = 16;
                        backgroundWorker.Action = ReceiverAction.WritingNativeSrec;
                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                        if(!mfd.Deploy(context.NativeFilePath, null, ref writtenBytes)) {
                            throw new PridaNorException("Deploy");
                        }
                        if(!GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached()) {
                            throw new PridaNorException("SerialPortLost");
                        }
                        deploy_point = 17;
                        backgroundWorker.Action = ReceiverAction.WritingBuiltinSrec;
                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                        if(!mfd.Deploy(context.BuiltInFilePath, null, ref writtenBytes)) {
                            throw new PridaNorException("Deploy");
                        }
                        if(!GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached()) {
                            throw new PridaNorException("SerialPortLost");
                        }
                        deploy_point = 18;
                        // The TinyBooter image is deployed last in this session, after all the
                        // other parts from this session have been written.
                        if(updateTinyBooter) {
                            backgroundWorker.Action = ReceiverAction.UpdatingTinyBooter;
                            backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format(format: "TinyBooter Mode: s{0}", arg0: deploy_point));
                            if(!mfd.Deploy(context.TinyBooterFilePath, null, ref writtenBytes)) {
                                throw new PridaNorException("Deploy");
                            }
                        }

                    }
                    // The receiver is rebooted only when the bootloader was replaced. A fresh
                    // wrapper is created, because the previous one has already been disposed.
                    if(updateTinyBooter) {
                        using(MFDeployWrapper mfdReboot = new MFDeployWrapper(port.PortNumber, context.SerialNumber)) {
                            acquiredPort = false;
                            mfdReboot.Reboot();
                        }
                    }
                }

                // Gives the port up to five checks, 500 ms apart, to reappear after the reboot.
                // The loop stops at the first connected check. Otherwise it falls through after
                // about 2.5 seconds, and the next session is attempted anyway.
                if(updateTinyBooter) {
                    for(int i = 5;
                            i > 0;
                            --i) {
                        UsbComPort test_for_port = new UsbComPort(context.PortName, context.PortNumber);
                        if(test_for_port?.IsConnected == true) {
                            break;
                        }
                        Thread.Sleep(500);
                    }
                }

                // The second TinyBooter session. It writes the app part, the firmware parameters
                // and the completion marker, then reboots into the new firmware.
                using(UsbComPort port = new UsbComPort(context.PortName, context.PortNumber)) {
                    if(null == port) {
                        throw new PridaNorException("Unable to construct using serial communications port.");
                    }
                    acquiredPort = true;
                    using(MFDeployWrapper mfd = new MFDeployWrapper(port.PortNumber, context.SerialNumber)) {
                        mfd.OnProgress += new MFDevice.OnProgressHandler((value, total, status) => {
                            backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                        });
                        // Saved so the polling after the final reboot can find the receiver by
                        // port number once this port is disposed.
                        receiverPort = port.PortNumber;
                        // Starts from the flash type the image declares, which is then compared
                        // with the receiver's pre-update type to decide whether a flash range must
                        // be erased.
                        FirmwareUpdateEnums.FlashType originalrRceiverFlashType = initialGlobalFlashType;
                        uint writtenBytes = 0;
                        FirmwareUpdateEnums.FlashType newReceiverFlashType = FindAttachedReceiverFlashType(mfd);
                        if(originalrRceiverFlashType == FirmwareUpdateEnums.FlashType.Unknown) {
                            originalrRceiverFlashType = newReceiverFlashType;
                        }
                        // From here on, addresses follow the layout the receiver reports now,
                        // which may have changed if a new bootloader was installed.
                        globalFlashType = newReceiverFlashType;
                        TinyBooterModeAddresses.Configure(globalFlashType);
                        FirmwareUpdateDataStructs.FirmwareAppModeAddresses.Configure(globalFlashType);
                        if(updateTinyBooter) {
                            deploy_point = 19;
                            backgroundWorker.Action = ReceiverAction.RestoringERConfig;
                            backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                            // When the receiver's pre-update layout differs from the image's, one
                            // fixed range is erased, and which range depends on the direction of
                            // the change. When the layouts are equal, nothing is erased.
                            if(receiverFlashTypeNext != originalrRceiverFlashType) {
                                if(receiverFlashTypeNext == FirmwareUpdateEnums.FlashType.Single && originalrRceiverFlashType == FirmwareUpdateEnums.FlashType.Double) {
                                    mfd.EraseMemory(7721472, 929280);
                                } else if(receiverFlashTypeNext == FirmwareUpdateEnums.FlashType.Double && originalrRceiverFlashType == FirmwareUpdateEnums.FlashType.Single) {
                                    mfd.EraseMemory(3649536, 929280);
                                }
                            }
                            // On double flash, two fixed pages and then three consecutive
                            // descriptor pages are checked. A page with no 0xFF byte at all is
                            // copied to its paired address and then overwritten with 0xFF bytes.
                            // Example: an all-zero page is moved and blanked, while a page with
                            // even one 0xFF byte is left alone.
                            if(globalFlashType == FirmwareUpdateEnums.FlashType.Double) {
                                try {
                                    // If invalid file system exists, back it up and create a page of blank pages...
                                    byte[] blank_528_bytes_ff = Enumerable.Repeat((byte) 0xFF, 528).ToArray();
                                    byte[] ok = ReadFromPcUpdateStatePage(mfd, 4322736);
                                    uint ff_count = 0;
                                    Array.ForEach(ok, item => {
                                        if(item == 0xFF) {
                                            ++ff_count;
                                        }
                                    });
                                    if(ff_count == 0) {
                                        mfd.WriteBytes(ok, 8648112);
                                        mfd.WriteBytes(blank_528_bytes_ff, 4322736);
                                    }
                                    ok = ReadFromPcUpdateStatePage(mfd, 4323264);
                                    ff_count = 0;
                                    Array.ForEach(ok, item => {
                                        if(item == 0xFF) {
                                            ++ff_count;
                                        }
                                    });
                                    if(ff_count == 0) {
                                        mfd.WriteBytes(ok, 8648640);
                                        mfd.WriteBytes(blank_528_bytes_ff, 4323264);
                                    }
                                    // The two block addresses step together by one 528-byte page
                                    // per pass, so each descriptor page keeps its position
                                    // relative to its copy.
                                    int descriptorBlock1 = 4315872;
                                    int descriptorBlock2 = 8641248;
                                    for(uint i = 0;
                                            i < 3;
                                            ++i) {
                                        ff_count = 0;
                                        ok = ReadFromPcUpdateStatePage(mfd, (uint) descriptorBlock1);
                                        Array.ForEach(ok, item => {
                                            if(item == 0xFF) {
                                                ++ff_count;
                                            }
                                        });
                                        if(ff_count == 0) {
                                            mfd.WriteBytes(ok, (uint) descriptorBlock2);
                                            mfd.WriteBytes(blank_528_bytes_ff, (uint) descriptorBlock1);
                                        }
                                        descriptorBlock1 += 528;
                                        descriptorBlock2 += 528;
                                    }
                                } catch {
                                    throw new PridaNorException("There was a problem attempting to resolve conflicts with erased file system descriptor pages.");
                                }
                            }
                        }
                        deploy_point = 20;
                        backgroundWorker.Action = ReceiverAction.WritingAppSrec;
                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                        // The app part is written only after the flash-layout work above, so it
                        // lands on the restored layout.
                        if(!mfd.Deploy(context.AppFilePath, null, ref writtenBytes)) {
                            throw new PridaNorException("Deploy");
                        }
                        if(!GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached()) {
                            throw new PridaNorException("SerialPortLost");
                        }
                        deploy_point = 21;
                        backgroundWorker.Action = ReceiverAction.WritingFirmwareParameters;
                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                        // Firmware parameters are written before the completion status. The status
                        // write does nothing unless the session reports a TinyBooter connection.
                        DoWriteFirmwareParameters(mfd, context.Image.FirmwareParameters);
                        if(!GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached()) {
                            throw new PridaNorException("SerialPortLost");
                        }
                        deploy_point = 22;
                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), string.Format("TinyBooter Mode: s{0}", deploy_point));
                        DoWriteFirmwareUpdateCompleteStatus(mfd);
                        if(!GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached()) {
                            throw new PridaNorException("SerialPortLost");
                        }
                        // Writes 0xFF bytes over the four-byte marker written in the first
                        // session. A failure here is ignored, so it cannot undo an otherwise
                        // finished deploy.
                        if(updateTinyBooter) {
                            try {
                                byte[] ok = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, };
                                mfd.WriteBytes(ok, 270432);
                            } catch {
                                // Do nothing
                            }
                        }
                    }
                    // A separate short-lived wrapper sends the reboot into the new application
                    // firmware. The port is counted as released first, because the device drops
                    // off while it restarts.
                    using(MFDeployWrapper mfdw = new MFDeployWrapper(port.PortNumber, context.SerialNumber)) {
                        backgroundWorker.Action = ReceiverAction.RebootPreFalcon;
                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer));
                        acquiredPort = false;
                        mfdw.Reboot();
                    }
                }

                // After a fixed 20-second pause, the code polls once a second until the receiver
                // API answers or the budget is used up. It then waits through the API for the
                // remaining budget, or at least 170 seconds.
                backgroundWorker.Action = ReceiverAction.WaitingForPreFalconReboot;
                Action receiverPollAction = () => {
                    backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "Old PostFalcon firmware reboot");
                };
                Thread.Sleep(millisecondsTimeout: 20000);
                for(bool done = ReceiverApi.IsReceiverOnPort(receiverPort);
                        !done;
                        /* empty */) {
                    receiverPollAction();
                    done = ReceiverApi.IsReceiverOnPort(receiverPort);
                    Thread.Sleep(millisecondsTimeout: 1000);
                    // The zero minimum makes this check true once the budget is exhausted, which
                    // ends the polling early.
                    if(DoCalculateWaitTime(TimeSpan.FromSeconds(0), required_time, timer) == TimeSpan.Zero)
                        break;
                }
                var pre_falcon_reboot_attempts = DoCalculateWaitTime(TimeSpan.FromSeconds(170), timer: timer, totalTime: required_time);
                // This wait runs even when the polling loop already saw the receiver. Its result
                // alone decides success.
                bool receiver_is_up = ReceiverApi.WaitForReceiverOnPort(receiverPort, pre_falcon_reboot_attempts, receiverPollAction);
                if(!receiver_is_up)
                    throw new PridaNorException("Receiver did not reboot from mfdeploy in the expected time.");
                else {
                    // The final application-mode session. It detects the flash type again and
                    // reconfigures the addresses, then writes the PC parameters, wizard state,
                    // system time and display offset.
                    using(UsbComPort port = new UsbComPort(context.PortName, context.PortNumber)) {
                        if(null == port) {
                            throw new PridaNorException("Unable to construct using serial communications port.");
                        }
                        acquiredPort = true;
                        deploy_point = 23;
                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "reboot 3");
                        FirmwareUpdateEnums.FlashType flashTypeRebootCheck = FindAttachedReceiverFlashType(port);
                        TinyBooterModeAddresses.Configure(flashTypeRebootCheck);
                        FirmwareUpdateDataStructs.FirmwareAppModeAddresses.Configure(flashTypeRebootCheck);
                        using(ReceiverApi api = new ReceiverApi(port)) {
                            api.Connect();
                            api.VerifyApiVersion();
                            acquiredPort = true;
                            try {
                                // Rewrites the same PC parameter record that was prepared before
                                // the update, so the receiver keeps that ReceiverId after the new
                                // firmware starts.
                                api.WritePcParameters(xPCParameterRecord.FullOuterXml());
                                deploy_point = 24;
                                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "PC Parameters");
                                SetUpWizardState wiz = SetUpWizardState.EmulationSetup;
                                api.WriteSetUpWizardState(wiz);
                                deploy_point = 28;
                                backgroundWorker.Action = ReceiverAction.SetWizard;
                                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "Set wizard");
                                // System time is PC UTC plus the context clock offset. The display
                                // offset is the PC's local-minus-UTC difference. Example: a PC at
                                // UTC+2 writes a two-hour offset.
                                DateTime utcNow = DateTime.UtcNow;
                                api.WriteSystemTime(utcNow + context.LocalClockOffset);
                                deploy_point = 26;
                                backgroundWorker.Action = ReceiverAction.WriteSystemTime;
                                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "Write system time");
                                TimeSpan offset = utcNow.ToLocalTime() - utcNow;
                                api.WriteDisplayTimeOffset(offset);
                                deploy_point = 27;
                            } catch(Exception exception) {
                                throw new PridaNorException(exception.Message, exception);
                            } finally {
                                // showComplete is true when WriteSystemTime was the last action
                                // set, which happens only after the system time write returned.
                                bool showComplete = false;
                                if(backgroundWorker.Action == ReceiverAction.WriteSystemTime) {
                                    showComplete = true;
                                }
                                deploy_point = 32;
                                backgroundWorker.Action = ReceiverAction.RebootPreFalcon;
                                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "reboot 1");
                                // When the BLE software version changed, the receiver is reset and
                                // disconnected. The code then waits the remaining budget, or at
                                // least 90 seconds, for it to reappear, and reconnects on the same
                                // API object.
                                if(priorAppMode) {
                                    acquiredPort = false;
                                    api.ResetReceiver();
                                    api.Disconnect();
                                    backgroundWorker.Action = ReceiverAction.WaitingForPreFalconReboot;
                                    Action receiverPollAction2 = () => {
                                        backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "PostFalcon reboot");
                                    };
                                    if(!ReceiverApi.WaitForReceiverOnPort(port.PortNumber, DoCalculateWaitTime(TimeSpan.FromSeconds(90), required_time, timer), receiverPollAction2)) {
                                        throw new PridaNorException("Receiver did not reboot within the expected time.");
                                    }
                                    deploy_point = 33;
                                    backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "reboot 2");
                                    api.Connect();
                                }
                                if(showComplete) {
                                    backgroundWorker.Action = ReceiverAction.FirmwareUpdateComplete;
                                }
                            }
                        }
                    }
                }
            } catch(Exception error) {
                backgroundWorker.ReportProgress(DoCalculateElapsedTimeAsPercentage(required_time, timer), "Error");
                context.LastException = new Exception("Got an exception in s" + deploy_point.ToString(), error);
                if(acquiredPort) {
                    var devices = GlobalReceiverRegistryTools.GetAttachedGlobalReceiverDeviceList();
                    if(devices.Count == 0) {
                        throw new PridaNorException("Receiver not detected: " + error.Message + ".", error);
                    } else {
                        throw new PridaNorException(error.Message, error);
                    }
                }
                throw new PridaNorException(error.Message, error);
            } finally {
                DoCleanUpTempFiles(context);
                backgroundWorker.ReportProgress(100, "Done");
                context.UpdateDuration = TimeSpan.FromMilliseconds(timer.GetLapTime());
            }
            // Reached only when no exception escaped; on failure the timer is left running after
            // its lap time has been recorded.
            timer.Stop();
        } // DeployFirmware

        

        #endregion methods for generic firmware image deployment
    } // UpdateTools
} // Pridanor.Agent.Core.Firmware.Update
