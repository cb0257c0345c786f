/*
 * Names the service style: Web API 2 with attribute routing, with convention routing, or other.
 */
namespace Pridanor.Common
{
    public enum ServiceUsedEnum
    {
        WebApi2AttributeRouting,
        WebApi2ConventionRouting,
        Other
    }
}
