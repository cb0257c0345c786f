/*
 * Configuration section holding a collection of revoked keys, read from the configuration that
 * ConfigurationHelper opens for the shared directory.
 */
using System.Configuration;

namespace Pridanor.Agent.Core.Config
{
    class RevokedKeysSection : ConfigurationSection
    {
        public static RevokedKeysSection GetConfig(string sharedDir, out Configuration config)
        {
            config = Utils.ConfigurationHelper.GetAllUserConfiguration(sharedDir);
            // The Configuration is also handed back through config; a missing section yields null.
            return (RevokedKeysSection)config.GetSection("RevokedKeysSection");
        }

        [ConfigurationProperty("RevokedKeys")]
        public RevokedKeyCollection RevokedKeys
        {
            get
            {
                return this["RevokedKeys"] as RevokedKeyCollection;
            }
        }
    }
}
