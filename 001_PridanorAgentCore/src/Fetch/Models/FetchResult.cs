using System.Collections.Generic;

namespace Pridanor.Agent.Core.Fetch.Models
{
    /// <summary>
    /// Outcome of a device family driver's fetch or command: the error code decides the status.
    /// </summary>
    public class FetchResult
    {
        private FetchErrorCode errorCode;

        public DeviceType DeviceType { get; set; }

        public FetchStatus Status { get; private set; }

        public string ErrorMessage { get; set; }

        public Dictionary<string, object> StructuredData { get; } = new Dictionary<string, object>();

        public FetchErrorCode ErrorCode
        {
            get { return errorCode; }
            set
            {
                errorCode = value;
                Status = errorCode == FetchErrorCode.NoError ? FetchStatus.Success : FetchStatus.Failure;
            }
        }
    }
}
