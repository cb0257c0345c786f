/*
 * Maps an UploadFormat to the HTTP content type for the upload: plain XML or gzip-compressed XML.
 */
using System;

namespace Pridanor.Agent.Core.Models
{
    public static class UploadFormatExtensionMethods
    {
        public static string GetContentType(this UploadFormat format)
        {
            switch (format)
            {
                case UploadFormat.xml:
                    return "text/xml";
                case UploadFormat.xmlgz:
                    return "application/x-gzip";
                // Other values throw a plain Exception.
                default:
                    throw new Exception("Upload Format not found");
            }
        }
    }
}
