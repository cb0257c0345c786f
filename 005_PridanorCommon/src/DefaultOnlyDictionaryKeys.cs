/*
 * Key enum holding only None, used as the type argument for IResourcesManagerCollection's
 * managers.
 */
namespace Pridanor.Common
{
    public enum DefaultOnlyDictionaryKeys
    {
        None = 0,
    }
}
