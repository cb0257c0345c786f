using System;

namespace Pridanor.Common
{
    /// <summary>
    /// The exception that is thrown by the online services, carrying the kind of failure.
    /// </summary>
    [Serializable]
    public class OnlineException : PridaNorException
    {
        public ExceptionType Type { get; private set; }

        public OnlineException(ExceptionType type) : this(type, type.ToString()) { }

        public OnlineException(ExceptionType type, string message) : base(message)
        {
            Type = type;
        }

        public OnlineException(ExceptionType type, string message, Exception innerException) : base(message, innerException)
        {
            Type = type;
        }
    }
}
