using Pridanor.Agent.Core.Win.Models;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Finds an installed product by name and uninstalls it.
    /// </summary>
    public interface IProductHelper
    {
        bool IsInstalled();

        string GetVersion();

        string GetId(out ProductItem productItem);

        bool Uninstall();
    }
}
