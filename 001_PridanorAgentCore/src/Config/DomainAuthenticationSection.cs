/*
 * Reads a configuration section of RSA public keys, each with an Id, a modulus, an exponent and an
 * optional domain list, and also defines a collection type for revoked key ids. GetPublicKeyConfig
 * opens the executable's configuration, walks the PublicKeys collection and returns the entry
 * whose Id matches. PublicKey.ToRSAKeyValueXml then turns that entry into the RSAKeyValue XML
 * form. Both collections key their elements by Id.
 */
using System.Configuration;

namespace Pridanor.Agent.Core.Config
{
    public class DomainAuthenticationSection : ConfigurationSection
    {
        public static DomainAuthenticationSection GetConfig()
        {
            // ConfigurationUserLevel.None opens the executable's own config file rather than a
            // per-user one. The file is reopened on every call, so edits made on disk are picked
            // up.
            return (DomainAuthenticationSection)ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection("DomainAuthenticationSection");
        }

        public static PublicKey GetPublicKeyConfig(string id)
        {
            // Scans the collection in order and returns the first entry whose Id matches exactly,
            // using case-sensitive ordinal comparison, or null when none matches.
            foreach (PublicKey keys in GetConfig().PublicKeys)
            {
                if (keys.Id == id)
                {
                    return keys;
                }
            }

            return null;
        }

        [ConfigurationProperty("PublicKeys")]
        public PublicKeyCollection PublicKeys => this["PublicKeys"] as PublicKeyCollection;
    }

    public class PublicKey : ConfigurationElement
    {
        [ConfigurationProperty("Id", IsKey = true, IsRequired = true)]
        public string Id
        {
            get => (string)this["Id"];
            set => this["Id"] = value;
        }

        [ConfigurationProperty("Modulus", IsKey = false, IsRequired = true)]
        public string Modulus
        {
            get => (string)this["Modulus"];
            set => this["Modulus"] = value;
        }

        [ConfigurationProperty("Exponent", IsKey = false, IsRequired = true)]
        public string Exponent
        {
            get => (string)this["Exponent"];
            set => this["Exponent"] = value;
        }

        [ConfigurationProperty("DomainList", IsKey = false, IsRequired = false)]
        public string DomainList
        {
            get => (string)this["DomainList"];
            set => this["DomainList"] = value;
        }

        public string ToRSAKeyValueXml()
        {
            // Modulus and Exponent are inserted unescaped, so they must already hold the base64
            // text that the RSAKeyValue format expects.
            return $"<RSAKeyValue><Modulus>{Modulus}</Modulus><Exponent>{Exponent}</Exponent></RSAKeyValue>";
        }
    }

    /// <summary>
    /// BasicMap means each key appears in the config file as a plain PublicKey element, with no
    /// add, remove or clear directives.
    /// </summary>
    [ConfigurationCollection(typeof(PublicKey), AddItemName = "PublicKey", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class PublicKeyCollection : ConfigurationElementCollection
    {
        public PublicKey this[int index]
        {
            get => (PublicKey)BaseGet(index);
            // Setting an index replaces any element already there: it removes that element first,
            // then inserts the new one at the same position.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        public void Add(PublicKey serviceConfig)
        {
            BaseAdd(serviceConfig);
        }

        public void Clear()
        {
            BaseClear();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new PublicKey();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PublicKey)element).Id;
        }

        public void Remove(PublicKey publicKey)
        {
            // Removal is by Id, so whichever element carries the same Id is removed, not only this
            // instance.
            BaseRemove(publicKey.Id);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public void Remove(string name)
        {
            BaseRemove(name);
        }

        /// <summary>
        /// Hides the base non-generic enumerator so that foreach yields typed PublicKey items; the
        /// count is read once, before the loop starts.
        /// </summary>
        public new System.Collections.Generic.IEnumerator<PublicKey> GetEnumerator()
        {
            for (int count = Count, i = 0; i < count; i++)
                yield return BaseGet(i) as PublicKey;
        }
    }

    internal class RevokedKey : ConfigurationElement
    {
        [ConfigurationProperty("Id", IsKey = true, IsRequired = true)]
        public string Id
        {
            get => (string)this["Id"];
            set => this["Id"] = value;
        }

        public RevokedKey(string value)
        {
            this["Id"] = value;
        }
    }

    [ConfigurationCollection(typeof(RevokedKey), AddItemName = "RevokedKey")]
    internal class RevokedKeyCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new RevokedKey("");
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((RevokedKey)element).Id;
        }

        public void Add(string keyname)
        {
            Add(new RevokedKey(keyname));
        }

        public void Add(RevokedKey key)
        {
            // Adding an id that is already present is silently ignored, so this method never
            // creates duplicates.
            if (BaseGet(key.Id) == null)
                BaseAdd(key);
        }

        public void Remove(RevokedKey key)
        {
            BaseRemove(key.Id);
        }

        public new System.Collections.Generic.IEnumerator<RevokedKey> GetEnumerator()
        {
            for (int count = Count, i = 0; i < count; i++)
                yield return BaseGet(i) as RevokedKey;
        }
    }
}
