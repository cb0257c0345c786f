/*
 * Outcome of a fetch. PostResult shows "Sending data..." only for Success.
 */
namespace Pridanor.Fetch.Core.Models
{
    public enum FetchStatus
    {
        Success = 0,
        Failure = 1
    }
}
