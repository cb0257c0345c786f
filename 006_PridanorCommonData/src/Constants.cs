namespace Pridanor.Common.Data
{
    /// <summary>
    /// Names in a receiver download file (XPaths are relative to its root element).
    /// </summary>
    public static class Constants
    {
        public const string CN_ATTR_DOWNLOAD_STORED_BY_NAME = "@StoredByName";
        public const string CN_ATTR_EXTRA_DOWNLOAD_INFO_R2_LOGS = "ExtraDownloadInfo/@R2Logs";
        public const string CN_ATTR_EXTRA_DOWNLOAD_INFO_R2_ERROR = "ExtraDownloadInfo/@R2Error";
        public const string CN_NODE_LOG_DATA = "LogData";
    }
}
