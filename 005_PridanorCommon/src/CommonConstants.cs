namespace Pridanor.Common
{
    /// <summary>
    /// Names shared by the programs that post telemetry.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// Key of the event name in a telemetry message (see the agent's DataPostHelper parameters).
        /// </summary>
        public const string PostMessageName = "event";
    }
}
