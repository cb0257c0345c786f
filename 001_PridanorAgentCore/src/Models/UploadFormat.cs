/*
 * Encoding for uploaded device data; binary (0) is the default in the fetch signatures.
 */
namespace Pridanor.Agent.Core.Models
{
    public enum UploadFormat
    {
        binary = 0,
        xml = 1,
        xmlgz = 2
    }
}
