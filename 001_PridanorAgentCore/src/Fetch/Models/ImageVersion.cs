using System;

namespace Pridanor.Agent.Core.Fetch.Models
{
    /// <summary>
    /// Represents the versions of a receiver's images.
    /// </summary>
    public class ImageVersion
    {
        /// <summary>
        /// Version of firmware data package.
        /// </summary>
        public String Version { get; private set; }

        /// <summary>
        /// Version number of the receiver's application image.
        /// </summary>
        public string ApplicationVersion { get; private set; }

        /// <summary>
        /// Version number of the receiver's resource image.
        /// </summary>
        public string ResourceVersion { get; private set; }

        /// <summary>
        /// Version number of the receiver's bootloader image.
        /// </summary>
        public string BootloaderVersion { get; private set; }

        /// <summary>
        /// Constructs the class properly
        /// </summary>
        public ImageVersion(String version, string applicationVersion, string resourceVersion, string bootloaderVersion)
        {
            Version = version;
            ApplicationVersion = applicationVersion;
            ResourceVersion = resourceVersion;
            BootloaderVersion = bootloaderVersion;
        }

        public override string ToString()
        {
            return "V: " + Version + ", A: " + ApplicationVersion + ", R: " + ResourceVersion + ", B: " + BootloaderVersion;
        }
    }
}
