using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace Pridanor.Common
{
    /// <summary>
    /// Generates an activation code from the computer's MAC address
    /// </summary>
    public class ActivationCodeGenerator : IActivationServiceProvider
    {
        /// <summary>
        /// Gets the request key for this PC based on the MAC address
        /// </summary>
        /// <returns></returns>
        public string GetRequestKey()
        {
            string requestKey = string.Empty;
            List<string> requestKeys = GetRequestKeys();
            
            if(requestKeys.Count > 0)
            {
                requestKey = requestKeys[0];
            }
            
            if(requestKey == string.Empty)
            {
                throw new PridaNorException("Unable to generate request key.");
            }

            return requestKey;
        }

        /// <summary>
        /// Get all possible reqest keys, as they contain different parts of the mac address, and the user may not activate 
        /// what we are picking first.
        /// </summary>
        /// <returns></returns>
        public List<string> GetRequestKeys()
        {
            List<string> requestKeys = new List<string>();
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            
            foreach(NetworkInterface nic in nics)
            {
                if(nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    string key = BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes()).Replace("-", "").Substring(6, 5);
                    requestKeys.Add(key.ToUpper());
                }
            }
            
            for(int i = 0; i < nics.Length; i++)
            {
                if(nics[i].NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                { 
                    // wireless
                    string key = BitConverter.ToString(nics[i].GetPhysicalAddress().GetAddressBytes()).Replace("-", "").Substring(6, 5);
                    requestKeys.Add(key.ToUpper());
                }
            }

            return requestKeys;
        }
        
        /// <summary>
        /// Generates the activation code based on the request key
        /// </summary>
        /// <param name="RequestKey"></param>
        /// <returns></returns>
        public string GetActivationCode(string RequestKey)
        {
            if (string.IsNullOrEmpty(RequestKey))
            {
                throw new PridaNorException(ProgramContext.TryResourceLookup("emptyRequestKey", "Could not find the request key"));
            }

            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

            byte[] shaBytes = sha1.ComputeHash(ASCIIEncoding.ASCII.GetBytes(RequestKey));

            string base64 = Convert.ToBase64String(shaBytes);

            char[] digits = new char[5];
            int index = 0;

            foreach (char letter in base64.ToCharArray())
            {     
                if (char.IsLetterOrDigit(letter))
                {
                    digits[index++] = letter;
 
                    if (index == 5)
                        break;
                }
            }

            while (index < 5)
                digits[index++] = 'A';

            string key = new string(digits).ToUpper();
            
            return key;
        }

        /// <summary>
        /// Given the activation code, determines if the request key matches and the activation code is correct
        /// </summary>
        /// <param name="activationCode"></param>
        /// <returns></returns>
        public bool IsValidActivationCode(string activationCode)
        {
            bool result = false;
            List<string> requestKeys = GetRequestKeys();
            
            foreach(string key in requestKeys)
            {
                string activationCodeInner = GetActivationCode(key);
                
                if(activationCode == activationCodeInner)
                {
                    result = true;
                    break;
                }
            }
               
            return result;
        }
    }
}
