/*
 * Lets an XElement be parsed with source.ParseServiceEndpoint() instead of calling the
 * constructor.
 */
namespace Pridanor.Common.Data
{
    using System.Xml.Linq;

    public static class ServiceEndpointDataExtensions
    {
        public static ServiceEndpointData ParseServiceEndpoint(this XElement source)
        {
            return new ServiceEndpointData(source);
        }
    }
}
