using System;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Builds the inner command packet handed to the native library, which frames, checks and (for
    /// authenticated commands) encrypts it. Layout: a 4-byte header, the command (16 bits) and the payload
    /// length (16 bits), then the payload: the command's parameters one after the other, little-endian,
    /// each in the width the caller passes it (byte, bool as one byte, short/ushort, int/uint, long/ulong,
    /// a byte array as is, a dynamic enumeration in its schema width).
    /// </summary>
    public class PacketTools
    {
        private readonly int _maxPayloadLength;
        private byte[] _packet = Array.Empty<byte>();

        public PacketTools(int maxPayloadLength)
        {
            _maxPayloadLength = maxPayloadLength;
        }

        /// <summary>
        /// Composes the packet for a command and its parameters. The security level decides which native
        /// call sends the packet; it is not part of the packet.
        /// </summary>
        public void ComposePacket(SecurityLevel securityLevel, ReceiverCommand command, params object[] parameters)
        {
            byte[] payload = new byte[_maxPayloadLength];
            int length = 0;
            foreach (object parameter in parameters ?? Array.Empty<object>())
            {
                length += StoreBytes(parameter, payload, length);
            }

            _packet = new byte[PridanorConstants.MinHeaderLength + length];
            StoreBytes((short)command, _packet, 0);
            StoreBytes((ushort)length, _packet, 2);
            Array.Copy(payload, 0, _packet, PridanorConstants.MinHeaderLength, length);
        }

        public byte[] GetPacket()
        {
            return _packet;
        }

        /// <summary>
        /// Stores one parameter little-endian into the buffer at index.
        /// </summary>
        /// <returns>The number of bytes stored.</returns>
        public static int StoreBytes(object value, byte[] buffer, int index)
        {
            byte[] bytes;
            switch (value)
            {
                case byte b: bytes = new[] { b }; break;
                case sbyte sb: bytes = new[] { unchecked((byte)sb) }; break;
                case bool flag: bytes = new[] { ReceiverApiHelpers.BoolToByte(flag) }; break;
                case short s: bytes = BitConverter.GetBytes(s); break;
                case ushort us: bytes = BitConverter.GetBytes(us); break;
                case int i: bytes = BitConverter.GetBytes(i); break;
                case uint ui: bytes = BitConverter.GetBytes(ui); break;
                case long l: bytes = BitConverter.GetBytes(l); break;
                case ulong ul: bytes = BitConverter.GetBytes(ul); break;
                case byte[] array: bytes = array; break;
                case DynamicEnumeration enumeration: bytes = enumeration.GetBytes(); break;
                default:
                    throw new ArgumentException(string.Format(Resources.UnableToConvertParameter + " ({0})", value == null ? "null" : value.GetType().Name), nameof(value));
            }
            if (index + bytes.Length > buffer.Length)
            {
                throw new ArgumentException(string.Format("The payload cannot be longer than {0} bytes.", buffer.Length), nameof(buffer));
            }
            if (!BitConverter.IsLittleEndian && !(value is byte[]))
            {
                Array.Reverse(bytes);
            }
            Array.Copy(bytes, 0, buffer, index, bytes.Length);
            return bytes.Length;
        }
    }
}
