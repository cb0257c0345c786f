/*
 * Names schema field kinds, Unknown at 0 and the rest 1 to 5 in order.
 */
namespace Pridanor.Receiver.Secure.Schema
{
    public enum FieldKind
    {
        Unknown = 0,
        Elemental,
        Structure,
        Union,
        Bitfield,
        Enumeration
    }
}
