namespace Pridanor.Common
{
    using System;

    /// <summary>
    /// This exception is thrown when an operation timed out.
    /// </summary>
    public class TimedOutException : OnlineException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimedOutException"/> class.
        /// </summary>
        public TimedOutException() : base(ExceptionType.TimedOut)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimedOutException"/> class
        /// with a specified error message.
        /// </summary>
        /// <param name="message">Error message.</param>
        public TimedOutException(string message) : base(ExceptionType.TimedOut, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimedOutException"/> class
        /// with a specified error message and a reference to the inner exception that
        /// is the cause of this exception.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="innerException"> The exception that is the cause of the current exception, or a null reference
        /// if no inner exception is specified.</param>
        public TimedOutException(string message, Exception innerException) : base(ExceptionType.TimedOut, message, innerException)
        {
        }
    }
}
