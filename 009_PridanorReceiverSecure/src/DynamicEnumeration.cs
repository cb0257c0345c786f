using System;
using System.Collections.Generic;

using Pridanor.Receiver.Secure.Schema;

namespace Pridanor.Receiver.Secure
{
    public class DynamicEnumeration : StructureElementBase, IDynamicEnumeration
    {
        public const String UnnamedValue = "UnnamedValue";

        private readonly EnumerationDefinition _metadata;
        private Int32 _value;

        internal static DynamicEnumeration Create(EnumerationDefinition definition)
        {
            return new DynamicEnumeration(definition, definition.DefaultValue);
        }

        internal static DynamicEnumeration Create(EnumerationDefinition definition, Int32 value)
        {
            return new DynamicEnumeration(definition, value);
        }

        internal static DynamicEnumeration Create(EnumerationDefinition definition, String valueName)
        {
            return new DynamicEnumeration(definition, valueName);
        }

        private DynamicEnumeration(EnumerationDefinition definition, Int32 value)
        {
            _metadata = definition;
            _value = value;
        }

        private DynamicEnumeration(EnumerationDefinition definition, String valueName)
        {
            _metadata = definition;
            ByteLength = _metadata.ByteLength;
            _value = _metadata.FindValue(valueName);
        }

        /// <summary>
        ///     Enumerations do not have subelements, we use the array to store
        ///     an array of all available named values
        /// </summary>
        /// <returns></returns>
        public sealed override string[] GetSubNames()
        {
            return _metadata.GetNames();
        }

        /// <summary>
        ///     Enumerations do not have child fields.
        /// </summary>
        /// <returns></returns>
        public override INamedElement[] GetChildFields()
        {
            return null;
        }

        public sealed override FieldKind FieldKind => FieldKind.Enumeration;

        public override string Name
        {
            get => NamedValue;
            protected set => NamedValue = value;
        }

        internal override INamedElement FindNamedElement(string name, out int offset, bool traverse)
        {
            offset = -1;
            return null;
        }
        
        /// <summary>
        ///     Parameter setter/getter for this enumeration.
        ///     Since we have to be flexible this method allows one to set the enumeration
        ///     by passing a string name, a DynamicEnumeration or an int.
        /// </summary>
        public Object Value
        {
            get => _value;
            set
            {
                switch (value)
                {
                    case null:
                        throw new ArgumentException($"Enumeration {Name} cannot be null");

                    case String name:
                        SetValue(name);
                        return;

                    case Int32 valueInt32:
                        SetValue(valueInt32);
                        return;

                    case DynamicEnumeration dynamicEnumeration:
                        SetValue(dynamicEnumeration._value);
                        return;

                    default:
                        var valueType = value.GetType();

                        if (!valueType.IsEnum)
                            throw new ArgumentException($"Enumeration {Name} cannot be null");

                        // enums of type short, ushort, int, uint, long, ulong all fit into an int32
                        SetValue(System.Convert.ToInt32(value));
                        return;
                }
            }
        }

        /// <summary>
        ///     A friendly name for this value of the enumeration.
        ///     If we can't find a friendly name then just return the
        ///     name and value formatted as [name]:[value]
        /// </summary>
        private String NamedValue
        {
            get
            {
                try
                {
                    return _metadata.FindName(_value);
                }
                catch (KeyNotFoundException)
                {
                    return $"Unknown:{_value:X}";
                }
            }
            
            set => SetValue(value);
        }

        /// <summary>
        ///     Return the formatted enumeration value
        /// </summary>
        public String FormattedValue => $"{Name}({ToInt32():d})";

        /// <summary>
        ///     Set the value from a string parameter
        /// </summary>
        /// <param name="valueName"></param>
        public void SetValue(String valueName)
        {
            if (String.IsNullOrEmpty(valueName))
                throw new ArgumentException("Enumeration name cannot be null");

            _value = _metadata.FindValue(valueName);
        }

        /// <summary>
        ///     Set the value by passing an int, not often used.
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(Int32 value)
        {
            _metadata.VerifyValue(value);
            _value = value;
        }

        /// <summary>
        ///     Is this an enumeration value from a .NET enumeration type based
        ///     on this metadata.
        /// </summary>
        /// <param name="enumerationValue"></param>
        /// <returns></returns>
        public Boolean IsEnumValue(Object enumerationValue)
        {
            if (enumerationValue == null)
                throw new ArgumentNullException(nameof(enumerationValue));

            if (!enumerationValue.GetType().IsEnum)
                throw new ArgumentException("Parameter is not of Enum type", nameof(enumerationValue));

            var x = System.Convert.ToInt32(enumerationValue);
            var y = ToInt32();

            return x == y;
        }

        /// <summary>
        ///     Given the field length, will cast the integer value to
        ///     that of the value (which will be integer sized from data
        ///     manipulation)
        /// </summary>
        internal Object ReceiverValue
        {
            get
            {
                switch (_metadata.ByteLength)
                {
                    case 1:
                        return (Byte)_value;
                    case 2:
                        return (UInt16)_value;
                    case 4:
                        return (UInt32)_value;
                    default:
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata,
                            "Invalid byte field size");
                }
            }
        }

        /// <summary>
        ///     Set the value of this object by passing a byte array of the integer
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="offset"></param>
        public void SetValue(Byte[] bytes, int offset)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes));

            if (offset + _metadata.ByteLength > bytes.Length)
                throw new IndexOutOfRangeException(
                    "The dynamic enumeration cannot fit in the specified byte array at the offset");

            if (_metadata.ByteLength != bytes.Length - offset)
                throw new PridanorException(
                    $"An unsupported dynamic enumerations for a value of size {_metadata.ByteLength} matches a byte array of size {bytes.Length}");

            switch (_metadata.ByteLength)
            {
                case 1:
                    _value = bytes[offset];
                    return;

                case 2:
                    _value = BitConverter.ToUInt16(bytes, offset);
                    return;

                case 4:
                    _value = (Int32)BitConverter.ToUInt32(bytes, offset);
                    return;

                default:
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata,
                        "Invalid byte field size");
            }
        }

        /// <summary>
        ///     Get the byte field from this object. We need to resize the
        ///     byte field from being the integer to the value for our display.
        ///     This will also be the size by which the data array is cast
        /// </summary>
        /// <returns></returns>
        public Byte[] GetBytes()
        {
            switch (_metadata.ByteLength)
            {
                case 1:
                    return new[] {(Byte)_value};
                case 2:
                    return BitConverter.GetBytes((UInt16)_value);
                case 4:
                    return BitConverter.GetBytes((UInt32)_value);
                default:
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata,
                        "Invalid byte field size");
            }
        }

        /// <summary>
        ///     Object equality operator
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override Boolean Equals(Object obj)
        {
            if (obj == null)
                return false;

            var type = obj.GetType();

            if (type.IsEnum)
                return Equals(DoConvertToEnum(type), obj);
            
            if (!GetType().Equals(type))
                return false;

            var other = (DynamicEnumeration)obj;

            return _metadata == other._metadata && _value == other._value;
        }

        /// <summary>
        ///     Compare against an int value, this will only match on an exact name
        ///     or an exact value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Boolean Equals(Int32 value)
        {
            return _value == (UInt32)value;
        }

        /// <summary>
        ///     Compare agains a string value, this can match on an exact name
        ///     or an exact value
        /// </summary>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public Boolean Equals(String valueName)
        {
            if (valueName == null)
                return false;

            _metadata.VerifyName(valueName);
            return _value == _metadata.FindValue(valueName);
        }

        /// <summary>
        ///     Object equality, will only match on an exact name or value
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public Boolean Equals(DynamicEnumeration other)
        {
            if (ReferenceEquals(other, null))
                return false;

            return _value == other._value && Name == other.Name && _metadata == other._metadata;
        }

        /// <summary>
        ///     Equality operator, the left object must not be null
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Boolean operator ==(DynamicEnumeration left, String right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);

            return left.Equals(right);
        }

        /// <summary>
        ///     Inequality operator, the left object must not be null                     
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Boolean operator !=(DynamicEnumeration left, String right)
        {
            return !(left == right);
        }

        /// <summary>
        ///     Equality operator, the left object must not be null
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Boolean operator ==(DynamicEnumeration left, Int32 right)
        {
            return ReferenceEquals(left, null) ? false : left.Equals(right);
        }

        /// <summary>
        ///     Inequality operator, the left object must not be null
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Boolean operator !=(DynamicEnumeration left, Int32 right)
        {
            return !(left == right);
        }

        /// <summary>
        ///     Equality operator, left and right can be null and still work
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Boolean operator ==(DynamicEnumeration left, DynamicEnumeration right)
        {
            // if left is null, then only the right could be null
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);

            // we test left in the above function we only get here if left is not null
            return left.Equals(right);
        }

        /// <summary>
        ///     Inequality operator, left and right can be null and still work
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Boolean operator !=(DynamicEnumeration left, DynamicEnumeration right)
        {
            return !(left == right);
        }

        public T ToEnum<T>()
            where T : Enum
        {
            return (T) DoConvertToEnum(typeof(T));
        }

        /// <summary>
        ///     Given a .NET enumerationType, attempt to convert to value listed in this objects metadata
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns>The enum manipulated, Enum.None will be converted to Enum.None and nothing about the
        ///     returned instance will be related to the assigned metadata.</returns>
        private Object DoConvertToEnum(Type enumType)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException($"Type {enumType.Name} is not an enumeration type", nameof(enumType));

            // a .NET value will not fit in a value of a different size, a non-.NET enumeration
            // may be longer, so we need to construct the .NET enumeration value using it's
            // numeral type.
            return Enum.Parse(enumType, _value.ToString());
        }

        /// <summary>
        ///     Convert the value of the enumeration to a byte type, this value must be assigned
        ///     metadata for an enumeration of the correct size.
        /// </summary>
        /// <returns></returns>
        public Byte ToByte()
        {
            if (_metadata.ByteLength > 1 && _value > Byte.MaxValue)
                throw new PridanorException(
                    $"Attempting to cast enumeration of byte length {_metadata.ByteLength} to bytes when its length is too big");

            return System.Convert.ToByte(_value);
        }

        /// <summary>
        ///     Convert the value of the enumeration to a short type, this value must be assigned
        ///     metdata for an enumeration of the correct size.
        /// </summary>
        /// <returns></returns>
        public Int16 ToInt16()
        {
            if (_metadata.ByteLength > 2 && _value > Int16.MaxValue)
                throw new PridanorException(
                    $"Attempting to cast enumeration of byte length {_metadata.ByteLength} to short when its length is too big");

            return System.Convert.ToInt16(_value);
        }

        /// <summary>
        ///     Convert the value of the enumeration to int, this will automatically be
        ///     unchecked.
        /// </summary>
        /// <returns></returns>
        public Int32 ToInt()
        {
            unchecked
            {
                return _value;
            }
        }

        /// <summary>
        ///     Convert the value of the enumeration to int
        /// </summary>
        /// <returns></returns>
        public Int32 ToInt32()
        {
            return _value;
        }
        
        /// <summary>
        ///     Override ToString(), performs as NamedValue
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return NamedValue;
        }

        public static implicit operator Byte(DynamicEnumeration instance)
        {
            return instance == null ? (Byte) 0 : instance.ToByte();
        }

        public static implicit operator Int16(DynamicEnumeration instance)
        {
            return instance == null ? (Int16) 0 : instance.ToInt16();
        }

        public static implicit operator Int32(DynamicEnumeration instance)
        {
            return instance == null ? 0 : instance.ToInt32();
        }

        /// <summary>
        ///     Implicit cast from dynamic enumeration to string
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static implicit operator String(DynamicEnumeration instance)
        {
            return instance == null ? null : instance.NamedValue;
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                return _value.GetHashCode() * 17 * _value.GetHashCode();
            }
        }

        public override String Describe(int indentationLevel = 0)
        {
            return _metadata.Describe(indentationLevel);
        }
    }
}
