/*
 * Lifecycle states of a queued work item, with Unknown as the zero default.
 */
namespace Pridanor.Common.Data
{
    public enum WorkItemState
    {
        Unknown,
        NotProcessed,
        InProcess,
        Processed,
        Failed,
    }
}
