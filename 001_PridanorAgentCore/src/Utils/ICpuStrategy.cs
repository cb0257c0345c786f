/*
 * Exposes a CPU identifier string through a single read-only property.
 */
namespace Pridanor.Agent.Core.Utils
{
    public interface ICpuStrategy
    {
        string CpuId { get; }
    }
}
