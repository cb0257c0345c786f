/*
 * Install-event payloads that all expose their data through the inherited Response dictionary.
 * Completed and failed events share InstallEventArgsBase, which adds a typed Code and a required
 * Message. Progress events carry either a progress/maximum pair or a status message. KnownType
 * names both subtypes for data-contract serialization of the base type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pridanor.Agent.Core.Extensions;

namespace Pridanor.Agent.Core.Models
{
    [DataContract]
    public class InstallCompletedEventArgs : InstallEventArgsBase
    {
        public InstallCompletedEventArgs(int code, string message) :
            base(code, message)
        {
        }
    }

    [DataContract]
    public class InstallProgressUpdatedEventArgs : ResponseEventArgs
    {
        public InstallProgressUpdatedEventArgs(long progress, long progressMax) :
            base()
        {
            // The numbers are boxed as long, so readers of Response must unbox them as long, not
            // int.
            Response = new Dictionary<string, object>()
            {
                { "progress", progress },
                { "progressMax", progressMax }
            };
        }

        public InstallProgressUpdatedEventArgs(string message) :
            base()
        {
            message.ThrowOnNullOrWhiteSpace(() => message);

            Response = new Dictionary<string, object>()
            {
                { "message", message },
            };
        }
    }

    [DataContract]
    public class InstallFailedEventArgs : InstallEventArgsBase
    {
        public InstallFailedEventArgs(int code, string message) :
            base(code, message)
        {
        }
    }


    [KnownType(typeof(InstallCompletedEventArgs))]
    [KnownType(typeof(InstallFailedEventArgs))]
    [DataContract]
    public class InstallEventArgsBase : ResponseEventArgs
    {
        [DataMember]
        public int Code { get; private set; }

        [DataMember]
        public string Message { get; private set; }

        public InstallEventArgsBase(int code, string message) :
            base()
        {
            message.ThrowOnNullOrWhiteSpace(() => message);
            Code = code;
            Message = message;

            // Mirrors Code and Message into Response, so consumers that read only the dictionary
            // see the same values.
            Response = new Dictionary<string, object>()
            {
                { "code", Code },
                { "message", Message }
            };
        }
    }
}
