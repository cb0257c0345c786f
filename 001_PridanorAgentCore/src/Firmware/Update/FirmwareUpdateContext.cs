/*
 * Holds the state of one firmware update run: a unique id, creation and modification timestamps
 * shifted by a clock offset, the target device's serial number and port, the image, a set of file
 * paths, the elapsed duration and the last exception. The constructor gives each string an empty
 * default and leaves Image and LastException null until a caller sets them. Callers read and write
 * the state through plain properties, and the two error-text properties work out their values from
 * LastException on each read.
 */
using System;
using Pridanor.Common;

namespace Pridanor.Agent.Core.Firmware.Update
{
    public class FirmwareUpdateContext
    {
        public FirmwareUpdateContext(ILogger logger)
        {
            this.Id = System.Guid.NewGuid();
            bool fallbackToLocalCommon;
            // CommonTools.LocalClockOffset returns the offset and reports through the out flag
            // which clock source it used.
            var localClockOffset = CommonTools.LocalClockOffset(out fallbackToLocalCommon);
            // The warning is written only when the flag comes back false and a logger was
            // supplied; a null logger just skips the message.
            if (!fallbackToLocalCommon && logger != null)
            {
                logger.WriteWarning("LocalClockOffset used LocalCommon clock.");
            }
            this.LocalClockOffset = localClockOffset;
            // The clock is read once, so DateCreated and DateModified start out identical; with an
            // offset of +2 s, both hold the local time plus two seconds.
            var now = System.DateTimeOffset.Now + localClockOffset;
            this.DateCreated = now;
            this.DateModified = now;
            // Each string starts as empty rather than null, so readers get an empty string until a
            // name or path is assigned.
            this.SerialNumber = string.Empty;
            // PortNumber starts at -1 instead of 0, which keeps it apart from any non-negative
            // port a caller assigns.
            this.PortNumber = -1;
            this.PortName = string.Empty;
            this.UpdateDuration = TimeSpan.Zero;
            this.Image = null;
            this.AppFilePath = string.Empty;
            this.BuiltInFilePath = string.Empty;
            this.NativeFilePath = string.Empty;
            this.ConfigFilePath = string.Empty;
            this.BootFilePath = string.Empty;
            this.TinyBooterFilePath = string.Empty;
            this.TempDirPath = string.Empty;
        }
        private System.Guid id;
        public System.Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        private System.DateTimeOffset dateCreated;
        public System.DateTimeOffset DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }

        private System.DateTimeOffset dateModified;
        /// <summary>
        /// Nothing in this class changes DateModified after construction, so callers must set it
        /// themselves when they change the context.
        /// </summary>
        public System.DateTimeOffset DateModified
        {
            get { return dateModified; }
            set { dateModified = value; }
        }

        private System.TimeSpan localClockOffset;
        public System.TimeSpan LocalClockOffset
        {
            get { return localClockOffset; }
            set { localClockOffset = value; }
        }

        private Exception lastException;
        public Exception LastException
        {
            get { return lastException; }
            set { lastException = value; }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        private int portNumber;
        public int PortNumber
        {
            get { return portNumber; }
            set { portNumber = value; }
        }

        private string portName;
        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        private System.TimeSpan updateDuration;
        public System.TimeSpan UpdateDuration
        {
            get { return updateDuration; }
            set { updateDuration = value; }
        }

        private FirmwareUpdateImage image;
        public FirmwareUpdateImage Image
        {
            get { return image; }
            set { image = value; }
        }

        private string appFilePath;
        public string AppFilePath
        {
            get { return appFilePath; }
            set { appFilePath = value; }
        }

        private string builtInFilePath;
        public string BuiltInFilePath
        {
            get { return builtInFilePath; }
            set { builtInFilePath = value; }
        }

        private string nativeFilePath;
        public string NativeFilePath
        {
            get { return nativeFilePath; }
            set { nativeFilePath = value; }
        }

        private string configFilePath;
        public string ConfigFilePath
        {
            get { return configFilePath; }
            set { configFilePath = value; }
        }

        private string bootFilePath;
        public string BootFilePath
        {
            get { return bootFilePath; }
            set { bootFilePath = value; }
        }

        private string tinyBooterFilePath;
        public string TinyBooterFilePath
        {
            get { return tinyBooterFilePath; }
            set { tinyBooterFilePath = value; }
        }

        private string tempDirPath;
        public string TempDirPath
        {
            get { return tempDirPath; }
            set { tempDirPath = value; }
        }

        /// <summary>
        /// Both error properties are recomputed on every read and return an empty string while
        /// LastException is null; LastErrorFullText uses Exception.ToString, which adds the type
        /// name, inner exceptions and stack trace to the message.
        /// </summary>
        public string LastErrorMessage { get { return LastException != null ? LastException.Message : string.Empty; } }
        public string LastErrorFullText { get { return LastException != null ? LastException.ToString() : string.Empty; } }
    }
}
