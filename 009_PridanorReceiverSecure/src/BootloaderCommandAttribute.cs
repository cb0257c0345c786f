using System;
using Pridanor.Receiver.Secure;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Identifies that a command is Bootloader-specific.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class BootloaderCommandAttribute : Attribute
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new <see cref="BootloaderCommandAttribute"/>.
        /// </summary>
        public BootloaderCommandAttribute()
        {
        }
        #endregion
    }
}
