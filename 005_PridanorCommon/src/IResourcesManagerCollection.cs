/*
 * Exposes resource managers by name; their key enum holds only None.
 */
using System.Collections.Generic;

namespace Pridanor.Common
{
    public interface IResourcesManagerCollection
    {
        Dictionary<string, ResourcesManager<DefaultOnlyDictionaryKeys>> Dictionaries { get; }
    }
}
