/*
 * Kinds of entity that can own a lock, with Unknown as zero.
 */
namespace Pridanor.Common
{
    public enum LockOwnerType
    {
        Unknown = 0,
        Session,
        System,
        User,
        Object,
        Service,
    }
}
