/*
 * Produces a text description at a given indentation depth, zero by default, plus a comment.
 */
namespace Pridanor.Receiver.Secure
{
    public interface IDescribable
    {
        string Describe(int indentationLevel = 0);
        string Comment { get; }
    }
}
