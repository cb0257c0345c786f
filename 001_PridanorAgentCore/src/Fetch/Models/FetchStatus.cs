/*
 * Two-state outcome where, unlike FetchErrorCode, failure is positive.
 */
namespace Pridanor.Agent.Core.Fetch.Models
{
    public enum FetchStatus
    {
        Success = 0,
        Failure = 1
    }
}
