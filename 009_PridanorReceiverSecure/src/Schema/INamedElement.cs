/*
 * Exposes an element's name, whether it has one, and a name match test.
 */
namespace Pridanor.Receiver.Secure.Schema
{
    public interface INamedElement
    {
        string Name { get; }
        bool HasName { get; }
        bool IsSameName(string caseInsensitiveName);
    }
}
