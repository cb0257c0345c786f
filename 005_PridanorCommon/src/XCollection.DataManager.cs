/*
 * Adds a constructor whose element lives in its own new document.
 */
namespace Pridanor.Common
{
    public partial class XCollection<T>
    {
        public XCollection(string tag) : base(tag)
        {
        }
    }
}
