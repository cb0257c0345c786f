/*
 * Resolves a key name to its public key XML and records revoked key names.
 */
using System.Security.Cryptography;

namespace Pridanor.Agent.Core.Utils
{
    public interface IAgentPublicKeys
    {
        string GetXMLForKey(string keyname);
        void AddRevokedKey(string keyname);
        void AddRevokedKeys(string[] keynames);
    }
}
