namespace Pridanor.Receiver.Secure
{
    #region Using Statements
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml;
    #endregion
    /// <summary>
    /// This class exposes helper methods that can be used by various Pridanor Receiver API classes.
    /// </summary>
    public static class ReceiverApiHelpers
    {
        #region Internal Methods

        /// <summary>
        /// Returns the value of the specified bit within the specified value.
        /// </summary>
        /// <param name="value">Value to extract a bit from.</param>
        /// <param name="position">Position of the bit within the specified value.</param>
        /// <returns><value>true</value> if the bit is set, otherwise <value>false</value>.</returns>
        /// <typeparam name="T">Value type.</typeparam>
        internal static bool IsBitSet<T>(T value, int position)
            where T : struct, IConvertible
        {
            return (value.ToInt64(CultureInfo.CurrentCulture) & (1L << position)) != 0;
        }

        /// <summary>
        /// Sets the value of the specified bit within the specified value.
        /// </summary>
        /// <param name="value">Value to set a bit within.</param>
        /// <param name="position">Position of the bit within the specified value.</param>
        /// <param name="set">Boolean value indicating whether to set or clear the bit.</param>
        /// <returns>The new value.</returns>
        /// <typeparam name="T">Value type.</typeparam>
        internal static T SetBit<T>(T value, int position, bool set)
            where T : struct, IConvertible
        {
            long longValue = value.ToInt64(CultureInfo.CurrentCulture);

            if (set)
            {
                longValue |= (1L << position);  // Set the bit.
            }
            else
            {
                longValue &= ~(1L << position); // Clear the bit.
            }

            return (T)Convert.ChangeType(longValue, value.GetType(), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets an integer from the bits at the specified position and length within an unsigned data value.
        /// </summary>
        /// <param name="integerData">Unsigned data value that contains the integer.</param>
        /// <param name="position">Zero-based index to start extracting the data from (0 is the least significant bit).</param>
        /// <param name="bitLength">Number of bits to extract the data from.</param>
        /// <returns>An integer created from the bits at the specified position and length.</returns>
        /// <typeparam name="T">The unsigned type of the data value to extract integer from.</typeparam>
        internal static long GetIntegerFromBits<T>(T integerData, int position, int bitLength)
            where T : struct, IConvertible
        {
            int maxLength = Marshal.SizeOf(integerData.GetType()) * 8;
            if (position + bitLength > maxLength)
            {
                throw new ArgumentOutOfRangeException(Resources.GetIntegerFromBits_OutOfRange);
            }

            long result = 0;

            // Copy the bits at the indicated position so that the first one lands at bit zero.
            for (int index = 0; index < bitLength; ++index)
            {
                bool setBit = IsBitSet(integerData, index + position);
                result = SetBit(result, index, setBit);
            }
        
            return result;
        }

        /// <summary>
        /// Sets an integer at the specified position and length within an unsigned data value.
        /// </summary>
        /// <param name="integerData">Unsigned data value that contains the integer.</param>
        /// <param name="position">Zero-based index to start setting the data (0 is the least significant bit).</param>
        /// <param name="bitLength">Number of bits to copy the data to.</param>
        /// <param name="value">Data value to copy.</param>
        /// <returns>A new value with the data copied to the proper position.</returns>
        /// <typeparam name="T">The unsigned type of the data value that contains the integer.</typeparam>
        internal static T SetIntegerFromBits<T>(T integerData, int position, int bitLength, object value)
            where T : struct, IConvertible
        {
            T newValue = integerData;
            long valueData = Convert.ToInt64(value);
            for (int index = 0; index < bitLength; ++index)
            {
                bool sourceBit = ReceiverApiHelpers.IsBitSet(valueData, index);
                newValue = ReceiverApiHelpers.SetBit(newValue, (position + index), sourceBit);
            }

            return newValue;
        }
        #endregion

        /// <summary>
        /// Determines whether the specified offset within the array is within the array.
        /// </summary>
        /// <param name="array">Generic array.</param>
        /// <param name="offset">Offset within the array.</param>
        /// <param name="size">Size of the data located at the offset.</param>
        /// <returns>true if the specified offset within the array is within the array, false otherwise.</returns>
        /// <typeparam name="T">Element type of the array.</typeparam>
        public static bool IsOffsetWithinArray<T>(T[] array, int offset, int size)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            return ((offset + size) <= array.Length);
        }

        /// <summary>
        /// Verifies that the length of the actual received data matches the expected size.
        /// </summary>
        /// <param name="expected">Expected length of the data.</param>
        /// <param name="actual">Length of the data received from the receiver.</param>
        /// <exception cref="PridanorException">Thrown when the provided lengths do not match.</exception>
        public static void VerifyPayloadLength(int expected, int actual)
        {
            if (expected != actual)
            {
                throw new PridanorException(String.Format(CultureInfo.CurrentCulture, Resources.VerifyLength_Length, actual, expected));
            }
        }

        /// <summary>
        /// Verifies that a given supplied parameter is within a specifed range.
        /// </summary>
        /// <param name="parameterName">Name of the parameter that is being tested.</param>
        /// <param name="minValue">Minimum value of the parameter.</param>
        /// <param name="maxValue">Maximum value of the parameter.</param>
        /// <param name="value">Actual value of the parameter.</param>
        public static void VerifyParameterRange(string parameterName, int minValue, int maxValue, int value)
        {
            if (value < minValue || value > maxValue)
            {
                throw new PridanorException(
                    String.Format(
                        CultureInfo.CurrentCulture,
                        String.Format(Resources.VerifyLength_Range, parameterName, minValue, maxValue)));
            }
        }

        /// <summary>
        /// Creates a byte array of the specified size filled with the specified value.
        /// </summary>
        /// <param name="size">Size of the array.</param>
        /// <param name="value">Value to default the array contents to.</param>
        /// <returns>Byte array of the specified size, filled with the specified value.</returns>
        public static byte[] CreateByteArray(int size, byte value = 0)
        {
            return Enumerable.Repeat(value, size).ToArray();
        }

        /// <summary>
        /// Converts a boolean value to a byte.
        /// </summary>
        /// <param name="value">The value to convert to a byte.</param>
        /// <returns><code>1</code> if the value is <code>true</code> and <code>0</code> if the value is false.</returns>
        public static byte BoolToByte(bool value)
        {
            return value ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Gets the initialization vector to use with encrypted and signed receiver databases based upon the firmware
        /// payload.
        /// </summary>
        /// <param name="payload">Firmware payload data.</param>
        /// <returns>The initialization vector.</returns>
        public static byte[] GetDatabaseHeaderIV(byte[] payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }

            const int sizeOfFirmwarePayload = 4;

            if (payload.Length < sizeOfFirmwarePayload)
            {
                throw new ArgumentException(String.Format(Resources.VerifyLength_Expected, sizeOfFirmwarePayload), "payload");
            }

            // Create the resulting IV, which is:
            // [seed data] + [4-byte firmware header] + [IV suffix]
            var result = new byte[16];

            int copyStart = 0;

            // Copy the seed data:
            Array.Copy(PridanorConstants.DatabaseHeaderIVPrefix, 0, result, copyStart, PridanorConstants.DatabaseHeaderIVPrefix.Length);

            copyStart += PridanorConstants.DatabaseHeaderIVPrefix.Length;

            // Copy the four bytes from the beginning of the firmware payload:
            Array.Copy(payload, 0, result, copyStart, sizeOfFirmwarePayload);

            copyStart += sizeOfFirmwarePayload;

            // Copy the suffix:
            Array.Copy(PridanorConstants.DatabaseHeaderIVSuffix, 0, result, copyStart, PridanorConstants.DatabaseHeaderIVSuffix.Length);

            return result;
        }

        /// <summary>
        /// Gets the initialization vector to use with encrypted and signed receiver databases based upon the firmware
        /// payload.
        /// </summary>
        /// <param name="payload">Firmware payload data.</param>
        /// <returns>The initialization vector.</returns>
        public static byte[] GetDatabaseRecordIV(byte[] payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }

            const int sizeOfFirmwarePayload = 12;

            if (payload.Length < sizeOfFirmwarePayload)
            {
                throw new ArgumentException(String.Format(Resources.VerifyLength_Expected, sizeOfFirmwarePayload), "payload");
            }

            // Create the resulting IV, which is:
            // [12 bytes from file header] + [IV suffix]
            var result = new byte[16];

            int copyStart = 0;

            // Copy the 12 bytes from the beginning of the firmware payload:
            Array.Copy(payload, 0, result, copyStart, sizeOfFirmwarePayload);

            copyStart += sizeOfFirmwarePayload;

            // Copy the suffix:
            Array.Copy(PridanorConstants.DatabaseRecordIVSuffix, 0, result, copyStart, PridanorConstants.DatabaseRecordIVSuffix.Length);

            return result;
        }

        /// <summary>
        /// Determines if the specified command is a "bootloader command" or not. Bootloader commands are only
        /// recognized by the receiver in bootloader mode.
        /// </summary>
        /// <param name="command">Command to test.</param>
        /// <returns>true if the command is a bootloader command; otherwise false.</returns>
        internal static bool IsBootloaderCommand(ReceiverCommand command)
        {
            return ReceiverApiHelpers.CommandHasEnumAttribute(typeof(BootloaderCommandAttribute), command);
        }

        /// <summary>
        /// Determines if the specified command has a member attribute.
        /// </summary>
        /// <param name="attributeType">Attribute type.</param>
        /// <param name="command">Command to test.</param>
        /// <returns>true if the command has the specified enum attribute.</returns>
        private static bool CommandHasEnumAttribute(Type attributeType, ReceiverCommand command)
        {
            // Retrieve the custom attributes for the command from the command enum.
            Type enumType = typeof(ReceiverCommand);
            MemberInfo memberInfo = enumType.GetMember(command.ToString()).Where(m => m.DeclaringType == enumType).FirstOrDefault();
            if (memberInfo != null)
            {
                if (memberInfo.CustomAttributes.Any())
                {
                    object[] customAttributesList = memberInfo.GetCustomAttributes(attributeType, false);
                    return customAttributesList != null && customAttributesList.Length > 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the security level required to execute the specified command.
        /// </summary>
        /// <param name="command">Command to check.</param>
        /// <returns>The required security level to use the specified command.</returns>
        internal static SecurityLevel GetCommandSecurityLevel(ReceiverCommand command)
        {
            if (ReceiverApiHelpers.CommandHasEnumAttribute(typeof(UnauthenticatedCommandAttribute), command))
            {
                return SecurityLevel.NotAuthenticated;
            }

            return SecurityLevel.Authenticated;
        }

        /// <summary>
        /// Compares two strings, ignoring case.
        /// </summary>
        /// <param name="string1">The first string to compare.</param>
        /// <param name="string2">The second string to compare.</param>
        /// <returns><code>true</code> if the strings are equal and <code>false</code> otherwise.</returns>
        public static bool EqualStringsIgnoreCase(string string1, string string2)
        {
            return String.Compare(string1, string2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Determines if a string begins with the specified string, ignoring case. Both strings must be non-null and
        /// non-empty.
        /// </summary>
        /// <param name="text">Text string to test.</param>
        /// <param name="prefix">Prefix string to check for.</param>
        /// <returns>true if the text string begins with the specified prefix string, ignoring case; otherwise, false.</returns>
        internal static bool StringStartsWithIgnoreCase(string text, string prefix)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(prefix))
            {
                return false;
            }

            return text.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Calculates how much time is left before an operation is expected to time out.
        /// </summary>
        /// <param name="start">When the operation started.</param>
        /// <param name="timeout">The timeout for the operation.</param>
        /// <returns>Amount of time left before the operation is expected to time out.</returns>
        internal static TimeSpan TimeLeft(DateTime start, TimeSpan timeout)
        {
            DateTime now = DateTime.Now;
            return now > start + timeout ? TimeSpan.Zero : start + timeout - now;
        }

        /// <summary>
        /// Determines based on when an operation was commenced and for how long it was permitted to use, if it has
        /// exceeded all permitted time and should stop.
        /// </summary>
        /// <param name="start">When the operation started.</param>
        /// <param name="timeout">The timeout for the operation.</param>
        /// <returns>true if the timeout has been hit; otherwise false.</returns>
        internal static bool TimeoutReached(DateTime start, TimeSpan timeout)
        {
            return ReceiverApiHelpers.TimeLeft(start, timeout) == TimeSpan.Zero;
        }
        #region Conversion Methods

        /// <summary>
        /// Converts the unsigned bytes to an ASCII string.
        /// </summary>
        /// <param name="value">Array of unsigned bytes.</param>
        /// <returns>ASCII display text for the data in the specified vector.</returns>
        public static string BytesToAsciiString(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(Resources.ByteArray_ParameterName, Resources.DataVector_NullMessage);
            }

            return Encoding.ASCII.GetString(value).Trim(new char[] { '\0' });
        }

        /// <summary>
        /// Converts the ASCII text of the specified string to an array of unsigned bytes.
        /// </summary>
        /// <param name="value">A string containing the text to convert.</param>
        /// <returns>An array of unsigned bytes equal in length to the specified string.</returns>
        public static byte[] AsciiStringToBytes(string value)
        {
            return Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// Converts an Int32 value to an Int24 byte array.
        /// </summary>
        /// <param name="value">Int32 value.</param>
        /// <returns>Byte array containing Int24 data.</returns>
        public static byte[] ConvertInt32ToInt24ByteArray(int value)
        {
            try
            {
                const int size = 3;
                byte[] data = new byte[size];
                Array.Copy(BitConverter.GetBytes(value), 0, data, 0, size);
                return data;
            }
            catch (Exception ex)
            {
                throw new PridanorException(Resources.UnableToConvertParameter, ex);
            }
        }

        /// <summary>
        /// Converts an Int32 value to a Version structure.
        /// </summary>
        /// <param name="value">Int32 value.</param>
        /// <returns>Version structure.</returns>
        public static Version ConvertInt32ToVersion(int value)
        {
            try
            {
                byte[] data = BitConverter.GetBytes((uint)value);
                return new Version(data[0], data[1], data[2], data[3]);
            }
            catch (Exception ex)
            {
                throw new PridanorException(Resources.UnableToConvertParameter, ex);
            }
        }

        /// <summary>
        /// Converts the Version structure to an byte array.
        /// </summary>
        /// <param name="value">Version structrue.</param>
        /// <returns>Integer value.</returns>
        public static byte[] ConvertVersionToByteArray(Version value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            try
            {
                return new byte[] { (byte)value.Major, (byte)value.Minor, (byte)value.Build, (byte)value.Revision };
            }
            catch (Exception ex)
            {
                throw new PridanorException(Resources.UnableToConvertParameter, ex);
            }
        }

        /// <summary>
        /// Converts the Version structure to an Int32 value.
        /// </summary>
        /// <param name="value">Version structrue.</param>
        /// <returns>Integer value.</returns>
        public static int ConvertVersionToInt32(Version value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            try
            {
                return BitConverter.ToInt32(ConvertVersionToByteArray(value), 0);
            }
            catch (Exception ex)
            {
                throw new PridanorException(Resources.UnableToConvertParameter, ex);
            }
        }

        /// <summary>
        /// Converts a string representation of a MAC address to a byte array.
        /// </summary>
        /// <param name="value">MAC address.</param>
        /// <returns>Byte array containing the MAC address.</returns>
        public static byte[] ConvertMacAddressToByteArray(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException(Resources.InvalidParameter, "value");
                }

                const string macAddressSeparator = ":";
                string[] strings = value.Split(new[] { macAddressSeparator }, StringSplitOptions.None);
                List<byte> result = new List<byte>();
                foreach (string item in strings)
                {
                    if (item.Length != 2)
                    {
                        throw new ArgumentException(Resources.EachByteIsTwoCharacters, "value");
                    }

                    result.Add(byte.Parse(item, NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                }

                return result.ToArray();
            }
            catch (Exception ex)
            {
                throw new PridanorException(Resources.UnableToConvertParameter, ex);
            }
        }

        /// <summary>
        /// Converts the value stored in a <see cref="T:System.TimeSpan"/> instance to the specified receiver parameter type.
        /// </summary>
        /// <param name="value"><see cref="T:System.TimeSpan"/> - Value of the parameter.</param>
        /// <param name="receiverType">Receiver value type.</param>
        /// <returns>Receiver value.</returns>
        public static object ConvertTimeSpanToReceiverValue(TimeSpan value, System.Type receiverType)
        {
            try
            {
                double values = value.TotalSeconds;
                return Convert.ChangeType(values, receiverType);
            }
            catch (Exception ex)
            {
                throw new PridanorException(Resources.UnableToConvertTimeSpanValue, ex);
            }
        }

        /// <summary>
        /// Converts the value stored in the specified receiver value to a <see cref="T:System.TimeSpan"/>.
        /// </summary>
        /// <param name="value">Receiver value.</param>
        /// <returns><see cref="T:System.Timespan"/>.</returns>
        public static TimeSpan ConvertReceiverValueToTimeSpan(object value)
        {
            if (!ReceiverApiHelpers.IsNumericIntegerType(value.GetType()))
            {
                throw new ArgumentException(Resources.DataTypeInvalid, "value");
            }

            try
            {
                return TimeSpan.FromSeconds((double)Convert.ChangeType(value, typeof(double)));
            }
            catch (Exception ex)
            {
                throw new PridanorException(Resources.UnableConvertUnsignedTypeToTimeSpan, ex);
            }
        }

        /// <summary>
        /// Converts 16-bit pixel data to a 32-bit color structure.
        /// </summary>
        /// <param name="pixelRawData">16-bit pixel raw data in native/App RGB565 format (no alpha).</param>
        /// <returns>24 bit color structure in native/App RGB565 format (no alpha).</returns>
        internal static Color GetPixelColor(ushort pixelRawData)
        {
            // Extract our 5-bit red, 6-bit green, and 5-bit blue component values from pixelData.
            int red = ((pixelRawData >> 11) & 0x1F) << 3;   // bits 15-11
            int green = ((pixelRawData >> 5) & 0x3F) << 2;  // bits 10-5
            int blue = (pixelRawData & 0x1F) << 3;  // bits 4-0
            return System.Drawing.Color.FromArgb(red, green, blue);
        }
        #endregion
        #region Helper Methods
        /// <summary>
        /// Converts a byte array of length three into a 32-bit signed integer.
        /// </summary>
        /// <param name="value">The bytes to convert into an integer.</param>
        /// <returns>A 32-bit signed integer value.</returns>
        /// <exception cref="PridanorException">If the input array could not be converted into an integer.</exception>
        public static int ByteArrayToInt24(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(Resources.ByteArray_ParameterName, Resources.DataVector_NullMessage);
            }

            if (value.Length != 3)
            {
                throw new ArgumentException(Resources.DataVector_IncorrectSize, Resources.ByteArray_ParameterName);
            }

            try
            {
                // Create an array the size of an unsigned integer to allow us to copy an unsigned int16 into an
                // unsigned int32.
                byte[] result = new byte[Marshal.SizeOf(typeof(int))];
                Array.Copy(value, 0, result, 0, 3); // copy the first 3 bytes
                return BitConverter.ToInt32(result, 0);
            }
            catch (Exception ex)
            {
                throw new PridanorException(Resources.UnableToConvertVectorToInteger, ex);
            }
        }

        /// <summary>
        /// Parses a hexadecimal string to simple integer value.
        /// </summary>
        /// <param name="hexString">Hex number string to parse.</param>
        /// <param name="result">Result of parsing.</param>
        /// <returns>True if the parsing succeeds, false otherwise.</returns>
        /// <exception cref="System.ArgumentException">Hex number string is null of empty.</exception>
        /// <exception cref="Pridanor.Receiver.Secure.ReceiverCommunicationException">Exception thrown if the string could not be parsed.</exception>
        internal static bool ParseIntValueFromHexString(string hexString, out int result)
        {
            if (string.IsNullOrEmpty(hexString))
            {
                throw new ArgumentException(Resources.BadLength, "hexString");
            }

            try
            {
                result = Convert.ToInt32(hexString, 16);

                return true;
            }
            catch (FormatException)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.UnableToParse + hexString + Resources.IntegerMetadata);
            }
        }
        #endregion
        #region Type Helpers

        /// <summary>
        /// Determines if a certain data type is a signed numeric type.
        /// </summary>
        /// <param name="type">Type to check.</param>
        /// <returns>true if the type is a signed numeric type; otherwise false.</returns>
        public static bool IsSignedNumericType(Type type)
        {
            TypeCode code = Type.GetTypeCode(type);
            switch (code)
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines if a certain data type is a numeric type.
        /// </summary>
        /// <param name="type">Type to check.</param>
        /// <returns>true if the type is a numeric type; otherwise false.</returns>
        public static bool IsNumericType(Type type)
        {
            if (IsNumericIntegerType(type))
            {
                return true;
            }

            TypeCode typeCode = Type.GetTypeCode(type);
            if ((typeCode == TypeCode.Single) ||
                (typeCode == TypeCode.Double) ||
                (typeCode == TypeCode.Decimal))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if a certain data type is a numeric integer type (e.g. no float, double or string types).
        /// </summary>
        /// <param name="type">Type to check.</param>
        /// <returns>true if the type is a numeric integer type; otherwise false.</returns>
        public static bool IsNumericIntegerType(Type type)
        {
            TypeCode typeCode = Type.GetTypeCode(type);
            while ((int)typeCode >= (int)TypeCode.SByte && (int)typeCode <= (int)TypeCode.UInt64)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region MAC Address Stringify/Parse

        /// <summary>
        /// Converts a MAC address to string.
        /// </summary>
        /// <param name="value">Byte array containing the MAC address.</param>
        /// <returns>Human readable MAC address.</returns>
        public static string MacAddressToString(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(Resources.ByteArray_ParameterName, Resources.DataVector_NullMessage);
            }

            const string MacAddressSeparator = ":";
            string result = string.Empty;

            foreach (byte @byte in value)
            {
                if (result.Length > 0)
                {
                    result += MacAddressSeparator;
                }

                result += string.Format(CultureInfo.CurrentCulture, "{0:X2}", @byte);
            }

            return result;
        }
        #endregion

        #region ReceiverTime Helpers

        /// <summary>
        /// Converts a DateTime value to a time value suitable for comparing against a receiver DateTime value.
        /// </summary>
        /// <param name="input">DateTime value to convert.</param>
        /// <returns>Value offset from the receiver base DateTime.</returns>
        /// <remarks>
        /// Receiver DateTime values are stored as 32-bit signed integers whose value is the number of seconds that
        /// elapsed since January 1 2009 00:00:00 UTC.
        /// </remarks>
        internal static uint ConvertDateTimeToReceiverTime(DateTime input)
        {
            if (input < PridanorConstants.ReceiverBaseDateTime)
            {
                throw new PridanorException(String.Format(Resources.UnableToConvertToReceiverTime, PridanorConstants.ReceiverBaseDateTime));
            }

            TimeSpan difference = input - PridanorConstants.ReceiverBaseDateTime;

            // Round off the time to the nearest second.
            return Convert.ToUInt32(difference.TotalSeconds);
        }

        /// <summary>
        /// Converts a time value to a DateTime value based upon the receiver base DateTime value.
        /// </summary>
        /// <param name="input">Value that represents the number of seconds since January 1, 2009 @ 00:00:00 UTC.</param>
        /// <returns>DateTime value.</returns>
        internal static DateTime ConvertReceiverTimeToDateTime(uint input)
        {
            DateTime result = PridanorConstants.ReceiverBaseDateTime;
            return result.AddSeconds(input);
        }
        #endregion

        /// <summary>
        /// Moves an uint into one variable from another as long as the 'small' value is actually smaller than the 'large' value.
        /// Side effect: If 'small' is actually large, then the two values are swapped.
        /// </summary>
        /// <param name="small">The small value.</param>
        /// <param name="large">The larger value.</param>
        internal static void ReorderSmallAndLarge(ref uint small, ref uint large)
        {
            if (small > large)
            {
                uint temporary = large;
                large = small;
                small = temporary;
            }
        }

        /// <summary>
        /// Convert a 16-bit value into the corresponding ReceiverCommand.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted ReceiverCommand.</returns>
        internal static ReceiverCommand GetReceiverCommandFromValue(short value)
        {
            ReceiverCommand result = ReceiverCommand.Null;
            if (Enum.IsDefined(typeof(ReceiverCommand), value))
            {
                result = (ReceiverCommand)value;
            }

            return result;
        }

        /// <summary>
        /// Verify the response code is a recognized command.
        /// </summary>
        /// <param name="result">The response code.</param>
        /// <exception cref="PridanorException">Thrown when the result is not recognized.</exception>
        public static void VerifyResponseCommand(short result)
        {
            VerifyResponseCommand(result, null);
        }

        /// <summary>
        /// Verify that the result of a command indicates success.
        /// </summary>
        /// <param name="response">The response code.</param>
        /// <param name="payload">The payload returned from the receiver.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown when the command response is a negative response.</exception>
        /// <exception cref="PridanorException">
        /// Thrown when the response code is not recognized or has an unexpected payload.
        /// </exception>
        public static void VerifyResponseCommand(short response, byte[] payload)
        {
            ReceiverCommand commandResponse = GetReceiverCommandFromValue(response);
            switch (commandResponse)
            {
                case ReceiverCommand.InvalidMode:
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMode, Resources.VerifyResp_InvalidMode);
                case ReceiverCommand.ReceiverBusy:
                    throw new ReceiverCommunicationException(ReceiverErrorCode.ReceiverBusy, Resources.VerifyResp_ReceiverBusy);
                case ReceiverCommand.Nak:
                    throw new PridanorException(Resources.VerifyResp_Nak);
                case ReceiverCommand.InvalidParameter:

                    // Check for a null or missing payload:
                    if (payload != null && payload.Length >= 1)
                    {
                        throw new PridanorException(String.Format(CultureInfo.CurrentCulture, Resources.VerificationResponseInvalidParameter, payload[0].ToString(CultureInfo.CurrentCulture)));
                    }
                    else
                    {
                        throw new PridanorException(Resources.VerifyResp_InvalidParameter);
                    }

                case ReceiverCommand.BadCounter:
                    throw new PridanorException(Resources.VerifyResp_BadCounter);
                case ReceiverCommand.InvalidCommand:
                    throw new PridanorException(Resources.VerifyResp_InvalidCommand);
                case ReceiverCommand.Ack:
                    return;
                case ReceiverCommand.InsufficientAuthority:
                    throw new PridanorException(Resources.VerifyResp_InsufAuthority);
                case ReceiverCommand.ReceiverError:
                    throw new PridanorException(Resources.VerifyResp_ReceiverError);
                case ReceiverCommand.Null:
                default:
                    throw new PridanorException(String.Format(CultureInfo.CurrentCulture, Resources.VerifyResp_Default, response.ToString(CultureInfo.CurrentCulture), commandResponse));
            }
        }

        /// <summary>
        /// Loads the specified Xml file without processing the DTD.
        /// </summary>
        /// <param name="fileName">Xml file to load.</param>
        /// <returns>XmlDocument containing all the nodes in the file.</returns>
        public static XmlDocument LoadXmlFromFileNoDtdProcessing(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(Resources.FileNotFound, "fileName");
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(Resources.FileNotFound + fileName, "fileName");
            }

            var settings = new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Prohibit,
                IgnoreComments = true
            };

            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                var document = new XmlDocument();
                document.Load(reader);
                return document;
            }
        }

        /// <summary>
        /// Loads the Xml data stored in a string into an XmlDocument object.
        /// </summary>
        /// <param name="xmlData">String containing application Xml data.</param>
        /// <returns>XmlDocument containing all the nodes in the string.</returns>
        public static XmlDocument LoadXmlFromStringNoDtdProcessing(string xmlData)
        {
            if (string.IsNullOrEmpty(xmlData))
            {
                throw new ArgumentException(Resources.BadArgument, "xmlData");
            }

            var settings = new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Prohibit,
                IgnoreComments = true
            };
            
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlData), settings))
            {
                var document = new XmlDocument();
                document.Load(reader);
                return document;
            }
        }

        /// <summary>
        /// Retrieves a boolean value stored in the specified attribute of an XmlNode.
        /// </summary>
        /// <param name="node">Node that contains the attribute to check.</param>
        /// <param name="attributeName">Attribute in the XmlNode to extract.</param>
        /// <param name="mustExist">Indicates that the attribute must not be empty or null.</param>
        /// <returns>Attribute value as a boolean.</returns>
        /// <exception cref="Pridanor.Receiver.Secure.ReceiverCommunicationException">Exception thrown if mustExist is true
        /// and the attribute was not found, or if the value was not a boolean value.
        /// </exception>
        public static bool GetXmlAttributeAsBool(XmlNode node, string attributeName, bool mustExist)
        {
            bool result;
            if (!bool.TryParse(GetXmlAttributeAsString(node, attributeName, mustExist), out result))
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.ReceiverResponse_InvalidAttribute + attributeName);
            }

            return result;
        }

        /// <summary>
        /// This function retrieves the given embedded resource filename and returns it as a text file.
        /// The path to the resource file is assumed to be at the root level.
        /// </summary>
        /// <param name="filename">The filename of the embedded resource without any path to it.</param>
        /// <returns>The file contents.</returns>
        public static string GetResourceTextFile(string filename)
        {
            string result = string.Empty;

            Assembly assembly = Assembly.GetExecutingAssembly();

            string resourcePath = assembly
                .GetManifestResourceNames()
                .Single(str => str.EndsWith(filename, StringComparison.InvariantCulture));

            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves a string value stored in the specified attribute of an XmlNode.
        /// </summary>
        /// <param name="node">Node that contains the attribute to check.</param>
        /// <param name="attributeName">Attribute in the XmlNode to extract.</param>
        /// <param name="mustExist">Indicates that the attribute must not be empty or null.</param>
        /// <returns>Attribute value as a string if the attribute exists; otherwise an empty string.</returns>
        /// <exception cref="Pridanor.Receiver.Secure.ReceiverCommunicationException">Exception thrown if mustExist is true,
        /// and the attribute was not found.
        /// </exception>
        public static string GetXmlAttributeAsString(XmlNode node, string attributeName, bool mustExist)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (string.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentException(Resources.AttributeName_Invalid, "attributeName");
            }

            XmlAttribute xmlAttribute = node.Attributes[attributeName];
            if (xmlAttribute == null)
            {
                if (mustExist)
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.ReceiverResponse_AttribNotFound + attributeName + Resources.ReceiverResponse_OnNode + node.Name);
                }

                return string.Empty;
            }

            string result = xmlAttribute.Value;
            if (string.IsNullOrEmpty(result) && mustExist)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.ReceiverResponse_AttribNotFound + attributeName + Resources.ReceiverResponse_OnNode + node.Name);
            }

            return string.IsNullOrEmpty(result) ? string.Empty : result.Trim();
        }

        /// <summary>
        /// Retrieves an integer value stored in the specified attribute of an XmlNode.
        /// </summary>
        /// <param name="node">Node that contains the attribute to check.</param>
        /// <param name="attributeName">Attribute in the XmlNode to extract.</param>
        /// <param name="mustExist">Indicates that the attribute must not be empty or null.</param>
        /// <param name="defaultValue">Default value to assign if the attribute does not exist.</param>
        /// <returns>Attribute value as an integer if the attribute exists; otherwise the default value passed.</returns>
        /// <exception cref="Pridanor.Receiver.Secure.ReceiverCommunicationException">Exception thrown if mustExist is true,
        /// and the attribute was not found or if the value was not an integer value.
        /// </exception>
        public static int GetXmlAttributeAsInteger(XmlNode node, string attributeName, bool mustExist, int defaultValue = 0)
        {
            string result = GetXmlAttributeAsString(node, attributeName, mustExist);
            if (!mustExist && string.IsNullOrEmpty(result))
            {
                return defaultValue;
            }

            try
            {
                return int.Parse(result, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
            }
            catch (Exception ex)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.UnableToConvert, ex);
            }
        }

        #region TraceText Helpers

        /// <summary>
        /// Removes the ending newline sequence frmo the specified text if it ends with one. Otherwise, this method
        /// just returns the passed in string unchanged.
        /// </summary>
        /// <param name="text">Text to remove ending newline sequence from.</param>
        /// <returns>The text without a trailing newline.</returns>
        private static string RemoveLastNewline(string text)
        {
            return !text.EndsWith(Environment.NewLine, StringComparison.InvariantCulture) ||
                text.Length < Environment.NewLine.Length ? text :
                text.Substring(0, text.Length - Environment.NewLine.Length);
        }

        /// <summary>
        /// Formats the specified trace text and replaces newline characters with a newline and timestamp prefix.
        /// </summary>
        /// <param name="format">Format string.</param>
        /// <param name="optionalData">Optional parameters.</param>
        /// <returns>The formatted text.</returns>
        public static string FormatTraceText(string format, params object[] optionalData)
        {
            string result = String.Format(format, optionalData);
            string timestamp = string.Format(Resources.FormatTraceText_Timestamp, DateTime.Now);
            result = RemoveLastNewline(result);
            result = result.Replace(Environment.NewLine, Environment.NewLine + timestamp);
            return String.Format(Resources.FormatTraceText_EntireMessage, timestamp, result, Environment.NewLine); 
        }

        /// <summary>
        /// Debug message hook; this implementation writes nothing.
        /// </summary>
        /// <param name="format">Format string.</param>
        /// <param name="optionalData">Optional parameters.</param>
        public static void WriteDebugMessage(string format, params object[] optionalData)
        {
        }

        /// <summary>
        /// Byte array debug hook; this implementation writes nothing.
        /// </summary>
        /// <param name="array">Byte array to write to debug window.</param>
        public static void DebugWriteByteArray(byte[] array)
        {
        }
        #endregion

        /// <summary>
        /// Indents each line of the supplied text with a number of tabs equal to level.
        /// </summary>
        /// <param name="textToIndent">The text to indent.</param>
        /// <param name="level">How many tabs to indent.</param>
        /// <returns>The given text with every line indented by 'level' tabs.</returns>
        public static string IndentText(string textToIndent, int level)
        {
            string[] lines = textToIndent.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            string result = string.Empty;
            string tab = level > 0 ? new string(Enumerable.Repeat('\t', level).ToArray()) : string.Empty;

            foreach (string line in lines)
            {
                if (result.Length > 0)
                {
                    result += Environment.NewLine;
                }

                result += tab + line;
            }

            return result;
        }
    }
}
