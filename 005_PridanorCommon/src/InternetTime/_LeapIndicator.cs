namespace InternetTime
{
    /// <summary>
    /// Leap indicator 
    /// </summary>
    public enum _LeapIndicator
    {
        /// <summary>
        /// Order gives zero through three, matching the two-bit field, with three as alarm.
        /// </summary>
        NoWarning,
        LastMinute61,
        LastMinute59,
        Alarm
    }
}
