namespace Pridanor.Agent.Core.Utils
{
    /// <summary>
    /// Installs an update of the agent itself.
    /// </summary>
    public interface IAgentInstaller : IProductInstaller
    {
    }
}
