using System;
using System.Runtime.Serialization;

namespace Pridanor.Receiver.Secure
{
    public partial class PridanorException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pridanor.Receiver.Secure.PridanorException"/> class with serialized data.
        /// </summary>
        protected PridanorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
