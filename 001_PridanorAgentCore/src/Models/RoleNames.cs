namespace Pridanor.Agent.Core.Models
{
    /// <summary>
    /// The roles that may reset a reader, by what they stand for: a V3 session uploading data
    /// (Clinic) or storing it (Anonymous). They are names of Role.
    /// </summary>
    public static class RoleNames
    {
        public const string DataUploadProvider = Role.Clinic;
        public const string DataStorage = Role.Anonymous;
    }
}
