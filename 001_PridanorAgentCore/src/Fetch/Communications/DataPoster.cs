using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Pridanor.Agent.Core.Fetch.Interfaces;

namespace Pridanor.Agent.Core.Fetch.Communications
{
    /// <summary>
    /// Base of the posters that send results to the server; a subclass does the HTTP POST.
    /// Init must be called with a status handler before posting.
    /// </summary>
    public abstract class DataPoster
    {
        public const string ACCEPT_TYPE = "application/xml, text/xml";

        protected ILogger logger;
        protected IHttpWebRequestFactory m_webRequestFactory;
        protected IStatusHandler statusHandler;

        protected DataPoster(ILogger logger, IHttpWebRequestFactory httpWebRequestFactory)
        {
            this.logger = logger;
            m_webRequestFactory = httpWebRequestFactory;
        }

        public void Init(IStatusHandler statusHandler)
        {
            this.statusHandler = statusHandler;
        }

        protected abstract Task<(HttpStatusCode, string)> post(string url, byte[] postData, string contentType,
            IComputerInformation computerInfo, Dictionary<string, string> headers = null);
    }
}
