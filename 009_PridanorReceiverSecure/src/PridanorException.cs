using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

using Pridanor.Receiver.Secure.PInvoke;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// The exception that is thrown when an error occurs in the Pridanor.Receiver.Secure namespace and does not have an explicit exception subclass.
    /// </summary>
    [Serializable]
    public partial class PridanorException : ApplicationException, ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.PridanorException"/> class.
        /// </summary>
        public PridanorException() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.PridanorException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public PridanorException(string message) : base(message) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.PridanorException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public PridanorException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// When overridden in a derived class, sets the SerializationInfo with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        [SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// The exception that is thrown when an error occurs in the communication with the Receiver.
    /// </summary>
    [Serializable]
    public class ReceiverCommunicationException : PridanorException, ISerializable
    {
        /// <summary>
        /// The ErrorCode that caused this error.
        /// </summary>
        public ReceiverErrorCode Code
        {
            get { return errorCode;  }
            private set { errorCode = value; }
        }

        private ReceiverErrorCode errorCode;

		/// <summary>
        /// When overridden in a derived class, sets the SerializationInfo with information about the exception.
		/// </summary>
        /// <param name="info">The <see cref="Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        [SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.ReceiverCommunicationException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected ReceiverCommunicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal ReceiverCommunicationException(ReceiverErrorCode code) : base() { Code = code; }
        internal ReceiverCommunicationException(ReceiverErrorCode code, string message) : base(message) { Code = code; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.ReceiverCommunicationException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="code">The error code that caused this exception to be thrown.</param>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public ReceiverCommunicationException(ReceiverErrorCode code, string message, Exception innerException) : base(message, innerException) { Code = code; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.ReceiverCommunicationException"/> class.
        /// </summary>
        public ReceiverCommunicationException() : base() { Code = ReceiverErrorCode.Null; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.ReceiverCommunicationException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public ReceiverCommunicationException(string message) : base(message) { Code = ReceiverErrorCode.Null; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.ReceiverCommunicationException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public ReceiverCommunicationException(string message, Exception innerException) : base(message, innerException) { Code = ReceiverErrorCode.Null; }
        internal static ReceiverErrorCode ConvertErrorCodeFromUInt32(uint code) { return Enum.IsDefined(typeof(ReceiverErrorCode), (int)code) ? (ReceiverErrorCode)code : ReceiverErrorCode.Null; }
        internal ReceiverCommunicationException(uint code, string message) : base(message) { Code = ConvertErrorCodeFromUInt32(code); }
        internal ReceiverCommunicationException(uint code, string message, Exception innerException) : base(message, innerException) { Code = ConvertErrorCodeFromUInt32(code); }
    }
}
