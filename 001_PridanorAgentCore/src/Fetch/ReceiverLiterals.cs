namespace Pridanor.Agent.Core.Fetch
{
    /// <summary>
    /// Field names of the secure receiver's records and the texts ClaritySecureReceiverApi reports.
    /// </summary>
    public static class ReceiverLiterals
    {
        public static class Names
        {
            // firmware header attribute and ReceiverTimes field
            public const string ReceiverSerial = "SerialNumber";
            public const string SystemTime = "SystemTime";
        }

        public static class Text
        {
            public const string ChunkErrorMessage = "The exported partition holds a chunk of another record type.";
            public const string ChunkOverRunMessage = "The chunk at offset {0} of size {1} runs past the end of the exported partition.";
        }
    }
}
