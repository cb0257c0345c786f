/*
 * Timeout presets; Normal is the default zero value, followed by Brief and Medium.
 */
namespace Pridanor.Receiver.Secure
{
    public enum TimeoutLevel
    {
        Normal,
        Brief,
        Medium
    }
}
