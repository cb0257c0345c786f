/*
 * Contract for issuing request keys, producing an activation code for a given request key, and
 * checking whether an activation code is valid.
 */
using System.Collections.Generic;

namespace Pridanor.Common
{
    public interface IActivationServiceProvider
    {
        string GetRequestKey();
        List<string> GetRequestKeys();
        string GetActivationCode(string RequestKey);

        bool IsValidActivationCode(string activationCode);
    }
}
