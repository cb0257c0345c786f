/*
 * Broad failure classes, with None as zero and the others numbered 1 to 5.
 */
namespace Pridanor.Common
{
    public enum ExceptionCategory
    {
        None                = 0,
        System,
        Database,
        Security,
        Validation,
        Logical
    }
}
