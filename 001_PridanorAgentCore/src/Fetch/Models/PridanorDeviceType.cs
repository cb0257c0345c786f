/*
 * Identifies the device family that a driver or command targets.
 */
namespace Pridanor.Agent.Core.Fetch.Models
{
    public enum PridanorDeviceType
    {
        G4 = 0,
        G5 = 1,
        G5Scout = 2,
        G6Scout = 3,
        Discovery = 4,
        G6Pro = 5,
        /// <summary>
        /// Values jump from G6Pro (5) to G7 (30), so the integers are not a contiguous range and
        /// cannot serve as an index.
        /// </summary>
        G7 = 30,
        D1 = 31,
        G6Falcon = 32,
        D1Plus = 33,
        Flex = 34,
        // secure receivers (ClarityCommandExecutor drives them through the secure receiver API)
        Clarity = 35,
        G7Receiver = 36,
        G7PlusReceiver = 37,
        BlockchargerReceiver = 38,
        ONE = 39,
        Blast = 40,
        BlastPlus = 41,
        SharpEagle = 42
    }
}
