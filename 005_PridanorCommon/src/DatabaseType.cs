/*
 * Identifies the database back end kind, with zero reserved for Unknown.
 */
namespace Pridanor.Common
{
    public enum DatabaseType
    {
        Unknown     = 0,
        Sql         = 1,
        Oracle      = 2,
        Mock        = 3,
    }
}
