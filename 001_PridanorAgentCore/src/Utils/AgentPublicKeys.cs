/*
 * Keeps a lookup from key id to RSA modulus and turns a modulus into an XML public key. The lookup
 * is built from a JSON string plus the configured public keys, minus the ids in a revoked-keys
 * configuration under the shared directory. The revoked list is reread from that file on each
 * access and on each revocation. A revocation is saved to the file and also removed from the
 * in-memory lookup. The dictionary-only constructor skips configuration entirely and leaves the
 * shared directory unset.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Pridanor.Agent.Core.Config;
using Newtonsoft.Json;

namespace Pridanor.Agent.Core.Utils
{
    public abstract class AgentPublicKeysBase : IAgentPublicKeys
    {
        /// <summary>
        /// Maps key id to value; GetXMLForKey turns only string values into XML.
        /// </summary>
        private Dictionary<string, object> keysDictionary;

        private readonly string sharedDir;

        public List<string> RevokedKeys
        {
            get
            {
                // Read fresh on every get, so the list reflects the file as it is now rather than
                // as it was at construction.
                var config = RevokedKeysSection.GetConfig(sharedDir, out var configurationFile);
                var revokedKeys = config.RevokedKeys.OfType<RevokedKey>().Select(key => key.Id);
                return revokedKeys.ToList();
            }
            private set
            {
            }
        }

        protected AgentPublicKeysBase(string keys, string sharedDir)
        {
            this.sharedDir = sharedDir;

            this.keysDictionary = this.DeserializeKeys(keys);

            // Deserialization can yield null; an empty dictionary keeps the adds below from
            // failing.
            if (this.keysDictionary == null)
            {
                this.keysDictionary = new Dictionary<string, object>();
            }

            // add lookup for configured public keys
            var validPublicKeys = DomainAuthenticationSection.GetConfig().PublicKeys;
            foreach (PublicKey key in validPublicKeys)
            {
                // Add throws if a configured id is already present from the JSON keys or repeats
                // in the configuration.
                this.keysDictionary.Add(key.Id, key.Modulus);
            }

            // Revoked ids are removed last, so a revoked id is dropped whether it came from JSON
            // or from configuration; Remove ignores ids that are absent.
            var revokedKeys = RevokedKeysSection.GetConfig(sharedDir, out var configurationFile).RevokedKeys;
            foreach (RevokedKey key in revokedKeys)
            {
                this.keysDictionary.Remove(key.Id);
            }
        }

        protected AgentPublicKeysBase(Dictionary<string, object> keys)
        {
            this.keysDictionary = keys;
        }

        /// <summary>
        /// Exports key to XML
        /// </summary>
        /// <param name="keyname"></param>
        /// <returns></returns>
        public string GetXMLForKey(string keyname)
        {
            try
            {
                // A missing id makes the indexer throw, and the catch turns that into null; a
                // present but non-string value also ends in null.
                if (this.keysDictionary[keyname] is string modulus)
                {
                    return RSAKeyValueXml(modulus, "AQAB");
                }
            }
            catch
            {
                // not found
            }

            return null;
        }

        private Dictionary<string, object> DeserializeKeys(string keys)
        {
            try
            {
                // Malformed JSON is swallowed and yields an empty lookup.
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(keys);
            }
            catch
            {
                return new Dictionary<string, object>();
            }

        }

        private static string RSAKeyValueXml(string modulus, string exponent = "AQAB")
        {
            return "<RSAKeyValue><Modulus>" + modulus + "</Modulus><Exponent>" + exponent + "</Exponent></RSAKeyValue>";
        }


        public void AddRevokedKey(string keyname)
        {
            var config = RevokedKeysSection.GetConfig(sharedDir, out var configurationFile);

            // The revocation only reaches the file at the Save below; an exception before then
            // leaves the file unchanged.
            config.RevokedKeys.Add(keyname);
            
            this.keysDictionary.Remove(keyname);

            configurationFile.Save(ConfigurationSaveMode.Modified);
        }

        public void AddRevokedKeys(string[] keynames)
        {
            RevokedKeyCollection revokedKeys;

            var config = RevokedKeysSection.GetConfig(sharedDir, out var configurationFile);

            revokedKeys = config.RevokedKeys;

            // All names go into the one loaded section and are written with a single save.
            foreach (var keyname in keynames)
            {
                revokedKeys.Add(keyname);
                this.keysDictionary.Remove(keyname);
            }

            configurationFile.Save(ConfigurationSaveMode.Modified);
        }
    }

    public class AgentPublicKeys : AgentPublicKeysBase
    {
        private static readonly string keysList = "";

        public AgentPublicKeys(string sharedDir) : base(keysList, sharedDir)
        {

        }
    }
}
