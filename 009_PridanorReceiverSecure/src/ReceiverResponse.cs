namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// The response byte a receiver returns; the values match the response codes in
    /// ReceiverCommand.
    /// </summary>
    public enum ReceiverResponse : byte
    {
        /// <summary>
        /// Command accepted.
        /// </summary>
        Ack = 0x1,
        InvalidParameter = 0x4,                 // invalid parameter or modifier passed with the command
        ReceiverError = 0x6                     // receiver is unable to process command due to internal error
    }
}
