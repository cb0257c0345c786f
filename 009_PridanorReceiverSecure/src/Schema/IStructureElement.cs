/*
 * Describes an internal schema structure element: its index, byte length and offset, child fields,
 * array dimensions and whether it belongs to a union.
 */
namespace Pridanor.Receiver.Secure.Schema
{
    internal interface IStructureElement : INamedElement, IDescribable
    {
        int Index { get; }
        int ByteLength { get; }
        int Offset { get; }
        bool HasSubNames { get; }
        bool HasChildFields { get; }
        INamedElement[] GetChildFields();
        bool IsArray { get; }
        int[] Dimensions { get; }
        bool IsPartOfAUnion { get; }
    }
}
