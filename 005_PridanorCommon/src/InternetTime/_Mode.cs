namespace InternetTime
{
    /// <summary>
    /// Enumerator representing SNTP request and server response modes.
    /// </summary>
    public enum _Mode
    {
        /// <summary>
        /// Listed from zero; the wire mode field starts at one, so the value must be adjusted when
        /// converting.
        /// </summary>
        SymmetricActive,
        SymmetricPassive,
        Client,
        Server,
        Broadcast,
        Unknown
    }
}
