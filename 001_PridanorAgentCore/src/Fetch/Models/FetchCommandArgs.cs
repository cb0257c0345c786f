namespace Pridanor.Agent.Core.Fetch.Models
{
    /// <summary>
    /// The arguments of a fetch (fetch.run's query string) that IDataPoster sends with a result.
    /// </summary>
    public class FetchCommandArgs
    {
        public string Arguments { get; set; }
    }
}
