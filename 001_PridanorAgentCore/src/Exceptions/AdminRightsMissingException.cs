/*
 * Exception for work that needs administrator rights; the message has a default and the inner
 * exception is optional.
 */
using System;

namespace Pridanor.Agent.Core.Exceptions
{
    public class AdminRightsMissingException : ExceptionBase
    {
        public AdminRightsMissingException(string message = "admin rights are required", Exception ex = null)
            : base(message, ex)
        {            
        }
    }
}
