using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Pridanor.Common
{
    /// <summary>
    /// RSA key file utilities.
    /// </summary>
    public class RsaKeyFileUtil
    {
        /// <summary>
        /// Disables instantiation of this class.
        /// </summary>
        private RsaKeyFileUtil()
        {
        }

        /// <summary>
        /// Get the machine-level RSA key container filename for a particular key container name.
        /// </summary>
        /// <param name="keyContainerName">Name of the key container.</param>
        /// <returns>Path to the machine keyset file.</returns>
        public static string GetRsaMachineKeyContainerFilename(string keyContainerName)
        {
            string keyContainerPrefix = DoGetRsaKeyContainerPrefix(keyContainerName).ToLower();
            string machineGuid = DoGetMachineGuid();
            string keyContainerFilename = keyContainerPrefix + "_" + machineGuid;

            string machineKeyPath = GetRsaMachineKeyPath();

            return Path.Combine(machineKeyPath, keyContainerFilename);
        }
        
        /// <summary>
        /// Get the machine RSA key path.
        /// </summary>
        /// <returns>The machine RSA key path.</returns>
        /// <remarks>Normally there is no reason for user code to call this method.</remarks>
        public static string GetRsaMachineKeyPath()
        {
            string allUserData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string machineKeyPath = Path.Combine(allUserData, @"Microsoft\Crypto\RSA\MachineKeys");

            return machineKeyPath;
        }

        /// <summary>
        /// Given the RSA key container name, return the RSA key container prefix.
        /// </summary>
        /// <param name="keyContainerName">Name of the key container.</param>
        /// <returns>Key containter prefix.</returns>
        private static string DoGetRsaKeyContainerPrefix(string keyContainerName)
        {
            const int dwordSize = 4;

            HashAlgorithm hashAlgorithm = new MD5CryptoServiceProvider();
            byte[] hashBytes = hashAlgorithm.ComputeHash(Encoding.ASCII.GetBytes(keyContainerName.ToLower() + "\0"));

            for (int index = 0; index < dwordSize; index++)
            {
                Array.Reverse(hashBytes, index * dwordSize, dwordSize);
            }

            return DoBinaryToHexString(hashBytes);
        }

        /// <summary>
        /// Get the machine GUID.
        /// </summary>
        /// <returns>Return the machine GUID.</returns>
        private static string DoGetMachineGuid()
        {
            string machineGuid = string.Empty;

            // See the node "SOFTWARE\Microsoft\Cryptography\MachineGuid" in the registry.
            using (RegistryKey cryptographySubKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                if(cryptographySubKey != null)
                {
                    machineGuid = cryptographySubKey.GetValue("MachineGuid", string.Empty).ToString();
                }
            }

            return machineGuid;
        }

        /// <summary>
        /// Given a binary array, return a string representation of its value.
        /// </summary>
        /// <returns>String represetation of the byte array.</returns>
        /// <param name="binary">Byte array.</param>
        private static string DoBinaryToHexString(byte[] binary)
        {
            StringBuilder stringBuilder = new StringBuilder(binary.Length * 2);

            foreach (byte binaryByte in binary)
            {
                stringBuilder.AppendFormat("{0:x2}", binaryByte);
            }

            return stringBuilder.ToString();
        }
    }
}
