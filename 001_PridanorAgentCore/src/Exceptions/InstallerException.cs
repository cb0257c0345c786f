/*
 * Installer failure carrying a message and an optional inner exception.
 */
using System;

namespace Pridanor.Agent.Core.Exceptions
{
    public class InstallerException : ExceptionBase
    {
        public InstallerException(string message, Exception ex = null) : base(message, ex) { }
    }
}
