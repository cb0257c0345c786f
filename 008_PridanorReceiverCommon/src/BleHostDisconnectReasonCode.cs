/*
 * Int-backed disconnect reason codes, with 0 reserved for Unknown.
 */
namespace Pridanor.Receiver.Common
{
    public enum BleHostDisconnectReasonCode
    {
        Unknown = 0,
        Completed = 1,
        FlowInitiated = 2,
        Error = 3
    }
}
