/*
 * Ranks severity from None (0) through Minor and Severe to Critical (3).
 */
namespace Pridanor.Common
{
    public enum ExceptionSeverity
    {
        None            = 0,
        Minor,
        Severe,
        Critical
    }
}
