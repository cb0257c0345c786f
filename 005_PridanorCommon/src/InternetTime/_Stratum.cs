namespace InternetTime
{
    /// <summary>
    /// Stratum values defined by RFC 2030.
    /// </summary>
    public enum _Stratum
    {
        /// <summary>
        /// Listed order gives zero through three; the wire field holds more values than these four.
        /// </summary>
        Unspecified,
        PrimaryReference,
        SecondaryReference,
        Reserved
    }
}
