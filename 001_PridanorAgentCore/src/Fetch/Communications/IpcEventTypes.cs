namespace Pridanor.Agent.Core.Fetch.Communications
{
    /// <summary>
    /// Kinds of the messages StatusHandlerEx posts: progress (sent as update), the end of a receiver
    /// command (done, or error when it carries a text) and a result.
    /// </summary>
    public static class IpcEventTypes
    {
        public const string UpdateUpload = "UpdateUpload";
        public const string DoneReceiver = "DoneReceiver";
        public const string DataResult = "DataResult";
    }

    public static class IpcDateTime
    {
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fffzzz";
    }

    /// <summary>
    /// Keys of the data a finished receiver.update reports.
    /// </summary>
    public static class FirmwareUpdateExitReasonValues
    {
        public const string FirmwareVersion = "FirmwareVersion";
        public const string ApplicationVersion = "ApplicationVersion";
        public const string ResourceVersion = "ResourceVersion";
        public const string BootloaderVersion = "BootloaderVersion";
        public const string Description = "Description";
    }
}
