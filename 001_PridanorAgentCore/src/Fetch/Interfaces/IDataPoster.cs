/*
 * Sends fetch results and exceptions to a server, each post carrying the host description from
 * IComputerInformation.
 */
using Pridanor.Agent.Core.Fetch.Models;
using System;
using System.Collections.Generic;
using System.Net;

namespace Pridanor.Agent.Core.Fetch.Interfaces
{
    public interface IDataPoster
    {
        void Init(IStatusHandler statusHandler);
        string PostResult(FetchResult result, IComputerInformation computerInfo, FetchCommandArgs fetchArgs);
        (HttpStatusCode statusCode, string body) PostResult(string url, Dictionary<string, string> headers, byte[] data, string contentType, IComputerInformation computerInfo);
        string PostException(Exception exception, IComputerInformation computerInfo, FetchCommandArgs fetchArgs);

    }
}
