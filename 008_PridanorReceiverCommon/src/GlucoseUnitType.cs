/*
 * Byte glucose unit: 0 None, 1 milligrams per decilitre, 2 millimoles per litre.
 */
namespace Pridanor.Receiver.Common
{
    public enum GlucoseUnitType : byte
    {
        None = 0,
        mgPerDL = 1,
        mmolPerL = 2
    }
}
