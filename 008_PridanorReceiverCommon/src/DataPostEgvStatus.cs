/*
 * Byte status codes starting at Low = 0, with no None member.
 */
namespace Pridanor.Receiver.Common
{
    public enum DataPostEgvStatus : byte
    {
        Low = 0,
        High,
        SensorWarmUp,
        OutOfCalibration,
        SensorNoise
    };
}
