/*
 * Names which container is in use: the data processor or another.
 */
namespace Pridanor.Common
{
    public enum ContainerUsedEnum
    {
        DataProcessor,
        Other
    }
}
