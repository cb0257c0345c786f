/*
 * A runtime enumeration value that compares against objects, integers or member names and converts
 * to compiled enums, names and several integer widths.
 */
namespace Pridanor.Receiver.Secure
{
    public interface IDynamicEnumeration
    {
        object Value { get; set; }

        bool Equals(object obj);
        bool Equals(int value);
        bool Equals(string valueName);

        T ToEnum<T>() where T : System.Enum;

        string ToString();
        int ToInt();
        byte ToByte();
        short ToInt16();
        int ToInt32();

        string Name { get; }
    }
}
