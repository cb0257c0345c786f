/*
 * Byte noise levels from None = 0; NotComputed is 5 and Max is 6.
 */
namespace Pridanor.Receiver.Common
{
    public enum NoiseMode : byte
    {
        None = 0,
        Clean,
        Light,
        Medium,
        Heavy,
        NotComputed,
        Max
    };
}
