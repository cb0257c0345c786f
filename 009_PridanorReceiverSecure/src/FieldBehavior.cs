/*
 * Int-backed hints for how a record field's bytes are interpreted, with None as the default value
 * 0.
 */
namespace Pridanor.Receiver.Secure
{
    public enum FieldBehavior
    {
        None,
        TreatAsString,
        TreatAsMacAddress,
        TreatUInt32AsDateTime,
        TreatAsTimeSpan,
        TreatAsEventSubType,
        TreatAsUInt24,
        TreatAsVersion
    }
}
