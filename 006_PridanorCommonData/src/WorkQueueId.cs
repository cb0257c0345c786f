namespace Pridanor.Common.Data
{
    /// <summary>
    /// Ten queue ids: Default at 0, then Queue01 through Queue09 at 1 to 9.
    /// </summary>
    public enum WorkQueueId
    {
        Default = 0,
        Queue01 = 1,
        Queue02 = 2,
        Queue03 = 3,
        Queue04 = 4,
        Queue05 = 5,
        Queue06 = 6,
        Queue07 = 7,
        Queue08 = 8,
        Queue09 = 9
    }
}
