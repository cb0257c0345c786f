using Microsoft.Win32;

namespace Pridanor.Agent.Core.Win.Models
{
    /// <summary>
    /// An installed product, as its uninstall registry entry lists it.
    /// </summary>
    public class ProductItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string UninstallString { get; set; }
        public string UninstallRegistryKey { get; set; }

        public static ProductItem Create(string id, string version, RegistryKey registryKey)
        {
            return new ProductItem
            {
                Id = id,
                Name = (string)registryKey.GetValue("DisplayName"),
                Version = version,
                UninstallString = (string)registryKey.GetValue("UninstallString"),
                UninstallRegistryKey = registryKey.ToString()
            };
        }
    }
}
