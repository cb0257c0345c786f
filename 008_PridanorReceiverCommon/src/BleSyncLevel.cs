/*
 * Byte sync levels where 0 is None and Locked, Search and Idle follow as 1–3.
 */
namespace Pridanor.Receiver.Common
{
    public enum BleSyncLevel : byte
    {
        None = 0,
        Locked,
        Search,
        Idle
    };
}
