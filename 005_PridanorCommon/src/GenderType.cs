/*
 * Gender values with Unknown as zero, each tagged with a localization resource key.
 */
namespace Pridanor.Common
{
    public enum GenderType
    {
        [LocalizationKey("Common_Unknown")] 
        Unknown = 0,
        [LocalizationKey("Common_Male")] 
        Male,
        [LocalizationKey("Common_Female")] 
        Female,
    }
}
