/*
 * Exception for an unrecognized software number, which it keeps in SWNumber and includes in its
 * message. LogParameters returns fixed entries plus that number under "r", and FetchCommandBase
 * posts this before returning NotFound.
 */
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Exceptions
{
    public class UnknownSWNumberException : ExceptionBase
    {
        public string SWNumber { get; private set; }

        public UnknownSWNumberException(string swNumber) : base(string.Format("unknown SW number '{0}'", swNumber))
        {
            SWNumber = swNumber;
        }

        public Dictionary<string, object> LogParameters()
        {
            return new Dictionary<string, object>
            {
                { "d1", "UnknownSWNumberException" },
                { "d3", "3" },
                { "r", SWNumber }
            };
        }
    }
}
