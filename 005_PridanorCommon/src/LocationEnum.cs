/*
 * Names where a value sits in a request, numbered from 1.
 */
namespace Pridanor.Common
{
    public enum LocationEnum
    {
        Uri     = 1,
        Query   = 2,
        Header  = 3,
        Body    = 4,
        MIME    = 5
    }
}
