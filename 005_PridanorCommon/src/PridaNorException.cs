using System;
using System.Runtime.Serialization;

namespace Pridanor.Common
{
    /// <summary>
    /// The exception that is thrown when an error occurs in Pridanor code and no more specific exception applies.
    /// </summary>
    [Serializable]
    public class PridaNorException : ApplicationException
    {
        public PridaNorException() { }

        public PridaNorException(string message) : base(message) { }

        public PridaNorException(string message, Exception innerException) : base(message, innerException) { }

        protected PridaNorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
