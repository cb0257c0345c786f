using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Fetch
{
    /// <summary>
    /// Installs or updates the fetch tool.
    /// </summary>
    public interface IFetchInstaller : IProductInstaller
    {
    }
}
