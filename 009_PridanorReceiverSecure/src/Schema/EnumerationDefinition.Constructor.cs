/*
 * Creates an enumeration definition with a name, an empty value-to-name mapping and an empty
 * comment.
 */
using System.Collections.Generic;

namespace Pridanor.Receiver.Secure.Schema
{
    internal partial class EnumerationDefinition
    {
        internal EnumerationDefinition(string name)
        {
            _name = name;
            _mapping = new Dictionary<int, string>();
            _comment = string.Empty;
        }
    }
}
