using System;
using Pridanor.Receiver.Secure;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Attribute used to tag commands that are allowed to be sent and processed even when the 
    /// receiver is not currently authenticated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UnauthenticatedCommandAttribute : Attribute
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new <see cref="UnauthenticatedCommandAttribute"/>.
        /// </summary>
        public UnauthenticatedCommandAttribute()
        {
        }

        #endregion
    }
}
