/*
 * Byte keyboard layout codes, from None = 0 through Letters_EnterDeleteOnly = 5.
 */
namespace Pridanor.Receiver.Common
{
    public enum KeyboardType : byte
    {
        None = 0,
        ThreeOnly = 1,
        Numbers = 2,
        Letters = 3,
        Numbers_EnterDeleteOnly = 4,
        Letters_EnterDeleteOnly = 5
    }
}
