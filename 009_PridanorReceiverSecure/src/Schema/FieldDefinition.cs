/*
 * Describes one leaf field of a receiver data structure, built from an XML field node, and
 * converts its values between raw bytes and managed objects. Create reads the Type, Size and
 * TreatAs attributes, resolves the base type name and any array dimensions, and picks one of two
 * private constructors: one for enumeration fields and one for plain typed fields. Reading chains
 * ConvertReceiverBytesToReceiverValue and ConvertReceiverValueToManagedValue inside
 * ConverFieldFromBytes. Writing goes the other way, through ConvertFieldToBytes,
 * DoConverFieldToBytes and ConvertManagedValueToReceiverValue. The TreatAs modifier decides how a
 * raw receiver type is presented, for example a byte array shown as a string, MAC address or
 * certificate, and a static alias table supplies type names for Describe.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System;

namespace Pridanor.Receiver.Secure.Schema
{
	internal class FieldDefinition : StructureElementBase
	{
		private const string SizeAttributeName = "Size";

		private const string TypeAttributeName = "Type";

		private const string TreatAsAttributeName = "TreatAs";

		/// <summary>
		/// Maps runtime types to their C# keyword names for Describe; GetTypeAlias falls back to
		/// Type.Name for anything not listed, so TimeSpan is shown as "TimeSpan".
		/// </summary>
		private static readonly Dictionary<Type, string> _typeAliases;

		/// <summary>
		/// Set only for plain typed fields, from IsSignedNumericType on the receiver type; the
		/// enumeration constructor always sets it to false.
		/// </summary>
		internal bool IsSigned
		{
			get;
			private set;
		}

		internal bool IsEnumeration
		{
			get
			{
				return Enumeration != null;
			}
		}

		/// <summary>
		/// Non-null only for fields built by the enumeration constructor, which is what makes
		/// IsEnumeration true.
		/// </summary>
		internal EnumerationDefinition Enumeration
		{
			get;
			private set;
		}

		/// <summary>
		/// For arrays this holds the element type, for example byte for a byte array, while
		/// Dimensions carries the shape.
		/// </summary>
		internal Type ReceiverType
		{
			get;
			private set;
		}

		internal TreatAs TreatAs
		{
			get;
			private set;
		}

		/// <summary>
		/// Derived from ReceiverType, IsArray and TreatAs by ReceiverTypeToManagedType for plain
		/// fields; the enumeration constructor fixes it to int.
		/// </summary>
		internal Type ManagedType
		{
			get;
			private set;
		}

		/// <summary>
		/// An elemental field has no named children, so every lookup misses with offset -1 and a
		/// null result.
		/// </summary>
		internal override INamedElement FindNamedElement(string name, out int offset, bool traverse)
		{
			offset = -1;
			return null;
		}

		public sealed override string[] GetSubNames()
		{
			return Array.Empty<string>();
		}

		public sealed override FieldKind FieldKind
		{
			get
			{
				return FieldKind.Elemental;
			}
		}

		/// <summary>
		/// Returns null rather than an empty array, unlike GetSubNames, so callers must check for
		/// null.
		/// </summary>
		public override INamedElement[] GetChildFields()
		{
			return null;
		}

		public override string Comment
		{
			get
			{
				// Only a one-dimensional char array shown as a string gets a hint, formatted with
				// its length; for char[16] the number passed in is 16.
				if (TreatAs == TreatAs.String && ReceiverType == typeof(char) && IsArray)
				{
					if (Dimensions.Length == 1)
					{
						int num = Dimensions[0];
						return String.Format(Resources.TxtArrayHints, num);
					}
				}
				return string.Empty;
			}
		}

		public override string Describe(int indentationLevel)
		{
			try
			{
				// A null alias is turned into an empty string so the concatenation below cannot
				// fail.
				string text = FieldDefinition.GetTypeAlias(ManagedType) ?? "";
				// A certificate held in a byte array is described by its managed type name alone,
				// with no array dimensions.
				if (ManagedType == typeof(X509Certificate) && IsArray && Dimensions.Length != 0 && ReceiverType == typeof(byte))
				{
					return ReceiverApiHelpers.IndentText(text, indentationLevel);
				}
				// Strings carry their length inside the type, so dimensions are appended only for
				// other array types, for example "int" followed by the formatted dimensions of an
				// int[2,3].
				if (IsArray && Dimensions.Length != 0 && ManagedType != typeof(string))
				{
					text += MetadataTools.FormatArrayDimensions(Dimensions);
				}
				return ReceiverApiHelpers.IndentText(text, indentationLevel);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Looks the type up in the alias table; for a type that is not listed, such as Version, it
		/// returns Type.Name.
		/// </summary>
		internal static string GetTypeAlias(Type type)
		{
			if (_typeAliases.ContainsKey(type))
			{
				return _typeAliases[type];
			}
			return type.Name;
		}

		/// <summary>
		/// Builds an enumeration field: the raw type is the enumeration's underlying type, the
		/// field is never an array, and the managed type is int.
		/// </summary>
		private FieldDefinition(string name, int byteLength, int offset, EnumerationDefinition enumeration, int index,bool isPartOfUnion)
		{
			Name = name;
			ByteLength = byteLength;
			Offset = offset;
			ReceiverType = enumeration.UnderlyingType;
			Dimensions = Array.Empty<int>();
			Enumeration = (enumeration ?? throw new ArgumentNullException(Resources.ErrorEnumerationArgument));
			ManagedType = typeof(int);
			IsSigned = false;
			Index = index;
			unionElement = isPartOfUnion;
		}

		/// <summary>
		/// Builds a plain typed field, whose ManagedType is worked out before the TreatAs promotion
		/// below.
		/// </summary>
		private FieldDefinition(string name, int byteLength, int offset, Type receiverType, int[] arrayDimensions, TreatAs treatAs, int index,bool isPartOfUnion)
		{
			Name = name;
			ByteLength = byteLength;
			Offset = offset;
			ReceiverType = receiverType;
			Dimensions = arrayDimensions;
			this.TreatAs = treatAs;
			Enumeration = null;
			ManagedType = ReceiverTypeToManagedType(receiverType, IsArray, treatAs);
			// A one-dimensional char array with no modifier is promoted to String, so Comment and
			// the string conversions treat it as text; ManagedType is already string for it either
			// way.
			if (TreatAs == TreatAs.None && ReceiverType == typeof(char) && IsArray && Dimensions.Length == 1)
			{
				TreatAs = TreatAs.String;
			}
			Index = index;
			unionElement = isPartOfUnion;
		}

		/// <summary>
		/// Type is required and TreatAs is optional. Enumeration nodes take their byte length from
		/// the required Size attribute, while other fields compute it from the element type and
		/// dimensions.
		/// </summary>
		public static FieldDefinition Create(XmlNode definition, int offset, IDictionary<string, EnumerationDefinition> enumDefinitions,int index,bool isPartOfUnion)
		{
			if (definition == null)
			{
				throw new ArgumentNullException(Resources.ErrorFieldDefinitionArgument);
			}
			string xmlAttributeAsString = ReceiverApiHelpers.GetXmlAttributeAsString(definition, TypeAttributeName, true);
			string baseTypeName = FieldDefinition.GetBaseTypeName(xmlAttributeAsString);
			FieldDefinition fieldDefinition;
			if (EnumerationDefinition.IsFieldNodeAnEnum(definition))
			{
				string enumDefinitionName = EnumerationDefinition.GetEnumDefinitionName(definition);
				// The lookup key is lower-cased, so the enumeration dictionary is expected to be
				// keyed by lower-case names.
				EnumerationDefinition enumeration = enumDefinitions[enumDefinitionName.ToLower()];
				int xmlAttributeAsInteger2 = ReceiverApiHelpers.GetXmlAttributeAsInteger(definition, SizeAttributeName, true);
				fieldDefinition = new FieldDefinition(definition.Name, xmlAttributeAsInteger2, offset, enumeration, index,isPartOfUnion);
			}
			else
			{
				int[] dimensions = Array.Empty<int>();
				if (FieldDefinition.HasArraySpecifier(xmlAttributeAsString))
				{
					// The text after the base name is parsed for dimensions; for "int[4]" the base
					// is "int" and "[4]" is passed on.
					dimensions = StructureElementBase.GetArrayDimentions(xmlAttributeAsString.Substring(baseTypeName.Length));
				}
				Type receiverType = FieldDefinition.ParseReceiverTypeName(baseTypeName);
				// For example int with dimensions [2,3] gives 4 × 2 × 3 = 24 bytes.
				int byteLength = FieldDefinition.ComputeByteLength(receiverType, dimensions);
				TreatAs treatAs = FieldDefinition.ParseTreatAsAttribute(ReceiverApiHelpers.GetXmlAttributeAsString(definition, "TreatAs", false));
				fieldDefinition = new FieldDefinition(definition.Name, byteLength, offset, receiverType, dimensions, treatAs,index,isPartOfUnion)
				{
					IsSigned = ReceiverApiHelpers.IsSignedNumericType(receiverType)
				};
			}
			return fieldDefinition;
		}

		/// <summary>
		/// A missing, empty or all-whitespace attribute means no modifier; names match without
		/// regard to case, so "macaddress" gives MacAddress.
		/// </summary>
		internal static TreatAs ParseTreatAsAttribute(string treatAs)
		{
			if (treatAs == null)
			{
				return TreatAs.None;
			}
			treatAs = treatAs.Trim();
			if (treatAs.Length == 0)
			{
				return TreatAs.None;
			}
			TreatAs result;
			try
			{
				result = (TreatAs)Enum.Parse(typeof(TreatAs), treatAs, ignoreCase: true);
			}
			catch (Exception innerException) when (innerException is ArgumentException || innerException is OverflowException)
			{
				// Both kinds of parse failure are reported as invalid metadata, including the
				// trimmed text that was rejected.
				throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.ErrorTreatAsAttributeInMetadata + treatAs + Resources.ErrorNotRecognized);
			}
			return result;
		}

		internal static object ConvertManagedValueToReceiverValue(object managedValue, FieldDefinition metadata)
		{
			if (managedValue == null)
			{
				throw new ArgumentNullException(Resources.ErrorManagedValueArgument);
			}
			// An enumeration value is already in receiver form, so its stored receiver value is
			// returned before any type checks.
			if (managedValue is DynamicEnumeration dynamicEnumeration)
			{
				return dynamicEnumeration.ReceiverValue;
			}
			Type type = managedValue.GetType();
			bool isArray = metadata.IsArray;
			TreatAs treatAs = metadata.TreatAs;
			Type receiverType = metadata.ReceiverType;
			// Without a modifier, a value of the exact raw type, or a byte[] for a byte array,
			// passes through; anything else goes through Convert.ChangeType.
			if (treatAs == TreatAs.None)
			{
				if (type == receiverType)
				{
					return managedValue;
				}
				if (type == typeof(byte[]) && receiverType == typeof(byte) && isArray)
				{
					return managedValue;
				}
				try
				{
					return Convert.ChangeType(managedValue, receiverType);
				}
				catch
				{
					// Any conversion failure, whatever its type, is reported as an
					// invalid-metadata error.
					throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.ErrorConvertingManagedValue);
				}
			}
			if (isArray)
			{
				// Byte arrays dispatch on the modifier, and each case returns a byte array or a
				// value from a helper.
				if (receiverType == typeof(byte))
				{
					switch (treatAs)
					{
						case TreatAs.String:
							// Encoding.ASCII replaces characters above 127 with '?', so non-ASCII
							// text is not kept byte for byte.
							return Encoding.ASCII.GetBytes((string)managedValue);
						case TreatAs.MacAddress:
							return ReceiverApiHelpers.ConvertMacAddressToByteArray(managedValue.ToString());
						case TreatAs.UInt24:
							return ReceiverApiHelpers.ConvertInt32ToInt24ByteArray(Convert.ToInt32(managedValue));
						case TreatAs.Version:
							return ReceiverApiHelpers.ConvertVersionToByteArray((Version)managedValue);
						case TreatAs.TimeSpan:
							if (!(managedValue is TimeSpan))
							{
								throw new PridanorException(Resources.ErrorManagedValueType + metadata.Name + Resources.ErrorManagedValueTypeTimeSpan);
							}
							{
								TimeSpan timeSpan = (TimeSpan)managedValue;
								try
								{
									return ReceiverApiHelpers.ConvertTimeSpanToReceiverValue(timeSpan, receiverType);
								}
								catch (PridanorException ex)
								{
									throw new PridanorException(string.Format(Resources.ErrorParsingFieldAs, receiverType, ex.Message), ex.InnerException);
								}
							}
						case TreatAs.DateTime:
							return ReceiverApiHelpers.ConvertDateTimeToReceiverTime((DateTime)managedValue);
						case TreatAs.X509:
							if (managedValue is X509Certificate x509Certificate)
							{
								return x509Certificate.Export(X509ContentType.Cert);
							}
							throw new PridanorException(Resources.ErrorMisMatchCustomType);
						default:
							throw new ArgumentException(Resources.ErrorFieldNotRecognized, string.Format(Resources.ErrorFieldTreatAsValue, treatAs));
					}
				}
				// Among arrays that reach this point, only char arrays shown as String can be
				// written; any other element type or modifier throws.
				if (receiverType != typeof(char))
				{
					throw new PridanorException(Resources.ErrorArrayTypeNotSupported);
				}
				if (treatAs != TreatAs.String)
				{
					throw new PridanorException(string.Format(Resources.ErrorCannotConvertToArray, type, receiverType));
				}
				return Encoding.ASCII.GetBytes((string)managedValue);
			}
			// Outside arrays, a DateTime is converted only when the raw field is a uint; other raw
			// types fall through to the checks below.
			if (treatAs == TreatAs.DateTime && receiverType == typeof(uint))
			{
				if (!(managedValue is DateTime))
				{
					throw new PridanorException(Resources.ErrorManagedValueType + metadata.Name + Resources.ErrorManagedValueTypeDateTime);
				}
				return ReceiverApiHelpers.ConvertDateTimeToReceiverTime((DateTime)managedValue);
			}
			if (treatAs == TreatAs.TimeSpan)
			{
				if (!(managedValue is TimeSpan))
				{
					throw new PridanorException(Resources.ErrorManagedValueType + metadata.Name + Resources.ErrorManagedValueTypeTimeSpan);
				}
				TimeSpan timeSpan = (TimeSpan)managedValue;
				try
				{
					return ReceiverApiHelpers.ConvertTimeSpanToReceiverValue(timeSpan, receiverType);
				}
				catch (PridanorException ex)
				{
					throw new PridanorException(string.Format(Resources.ErrorConvertingTimeSpan, receiverType, ex.Message), ex.InnerException);
				}
			}
			if (treatAs == TreatAs.Version)
			{
				// The value must be a Version; a uint field gets the packed integer form from
				// ConvertVersionToInt32.
				Version version = managedValue as Version;
				if (version == null)
				{
					throw new PridanorException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorManagedValueTypeVersion, metadata.Name, Resources.TxtExpectedVersionType));
				}
				if (receiverType == typeof(uint))
				{
					return ReceiverApiHelpers.ConvertVersionToInt32(version);
				}
				if (receiverType == typeof(byte[]) && metadata.Dimensions.Length == 1 && metadata.Dimensions[0] == 4)
				{
					return ReceiverApiHelpers.ConvertVersionToByteArray(version);
				}
				throw new PridanorException(Resources.ErrorFieldsCustomType + metadata.Name + Resources.ErrorReceiverType);
			}
			// Numeric and enum raw types are converted with the current culture, using the
			// enumeration's underlying type when one is set.
			if (MetadataTools.IsNumericType(receiverType) || receiverType.IsEnum)
			{
				Type type2 = metadata.Enumeration?.UnderlyingType ?? receiverType;
				return Convert.ChangeType(managedValue, type2, CultureInfo.CurrentCulture);
			}
			// Any other combination is returned unchanged for DoConverFieldToBytes to classify.
			return managedValue;
		}

		internal static object ConvertReceiverBytesToReceiverValue(FieldDefinition metadata, byte[] data, int offset)
		{
			// Builds the error for a buffer that is too short, reporting the expected byte count
			// against the length of the whole input array.
			PridanorException NotEnoughData(int expected)
			{
				return new PridanorException(string.Format(Resources.ErrorNotEnoughBytes, expected, data.Length));
			}
			if (data == null)
			{
				throw new ArgumentNullException(Resources.ErrorReceiverBytesArgument);
			}
			// The bounds check runs before the copy, so Array.Copy never reads past the end of
			// data.
			if (!ReceiverApiHelpers.IsOffsetWithinArray(data, offset, metadata.ByteLength))
			{
				throw new ArgumentOutOfRangeException(Resources.ErrorOffsetInArray, string.Format(Resources.ErrorOffsetInArrayData, offset, data.Length, data.Length - metadata.ByteLength));
			}
			// Only the field's own ByteLength bytes are copied out, so every branch below works on
			// a slice that starts at index 0.
			byte[] array = new byte[metadata.ByteLength];
			Array.Copy(data, offset, array, 0, array.Length);
			object result;
			// Byte arrays are returned as the copied slice with no further decoding.
			if (metadata.ReceiverType == typeof(byte[]) || (metadata.ReceiverType == typeof(byte) && metadata.IsArray))
			{
				result = array;
			}
			else if (IsNumericType(metadata) && metadata.IsArray)
			{
				// Numeric arrays are rebuilt into a typed multi-dimensional array by a raw block
				// copy.
				result = DoConvertBytesToArray(array, metadata.ReceiverType, metadata.Dimensions);
			}
			else if (metadata.ReceiverType == typeof(byte))
			{
				if (array.Length < 1)
				{
					throw NotEnoughData(1);
				}
				// A byte field whose managed type is bool reads any non-zero byte as true.
				result = ((metadata.ManagedType == typeof(bool)) ? ((object)(array[0] != 0)) : ((object)array[0]));
			}
			else if (metadata.ReceiverType == typeof(sbyte))
			{
				if (array.Length < 1)
				{
					throw NotEnoughData(1);
				}
				result = (sbyte)array[0];
			}
			else if (metadata.ReceiverType == typeof(bool))
			{
				if (array.Length < 1)
				{
					throw NotEnoughData(1);
				}
				result = ((!metadata.IsArray) ? ((object)(array[0] != 0)) : DoConvertBytesToArray(array, metadata.ReceiverType, metadata.Dimensions));
			}
			else if (metadata.ReceiverType == typeof(char))
			{
				if (metadata.IsArray)
				{
					// Char arrays decode each byte as ASCII, so the array length equals
					// ByteLength.
					result = Encoding.ASCII.GetString(array).ToCharArray();
				}
				else
				{
					if (array.Length < 1)
					{
						throw NotEnoughData(1);
					}
					result = (char)array[0];
				}
			}
			else if (metadata.ReceiverType == typeof(short))
			{
				// BitConverter reads in the host's byte order; these branches do no length check
				// of their own, relying on ByteLength matching the type size.
				result = BitConverter.ToInt16(array, 0);
			}
			else if (metadata.ReceiverType == typeof(ushort))
			{
				result = BitConverter.ToUInt16(array, 0);
			}
			else if (metadata.ReceiverType == typeof(int))
			{
				result = BitConverter.ToInt32(array, 0);
			}
			else if (metadata.ReceiverType == typeof(uint))
			{
				result = BitConverter.ToUInt32(array, 0);
			}
			else if (metadata.ReceiverType == typeof(long))
			{
				result = BitConverter.ToInt64(array, 0);
			}
			else if (metadata.ReceiverType == typeof(ulong))
			{
				result = BitConverter.ToUInt64(array, 0);
			}
			else if (metadata.ReceiverType == typeof(double))
			{
				result = BitConverter.ToDouble(array, 0);
			}
			else if (metadata.ReceiverType == typeof(float))
			{
				result = BitConverter.ToSingle(array, 0);
			}
			else
			{
				throw new PridanorException(Resources.ErrorReceiverTypeNotSupported);
			}
			return result;
		}

		private static bool IsNumericType(FieldDefinition metadata)
		{
			return ReceiverApiHelpers.IsNumericType(metadata.ReceiverType);
		}

		/// <summary>
		/// Copies raw bytes straight into the storage of a typed array of the given shape. If data
		/// is shorter than the array, the tail stays zero. If data is longer, the extra bytes are
		/// ignored.
		/// </summary>
		private static Array DoConvertBytesToArray(byte[] data, Type elementType, int[] dimensions)
		{
			if (data == null)
			{
				throw new ArgumentNullException(Resources.ErrorDataArgument);
			}
			if (dimensions == null)
			{
				throw new ArgumentNullException(Resources.ErrorDimensionsArgument);
			}
			Array array = Array.CreateInstance(elementType, dimensions);
			// The element size is multiplied by each dimension's length; for short with dimensions
			// [2,3] that is 2 × 2 × 3 = 12 bytes, capped at data.Length.
			int num = Marshal.SizeOf(elementType);
			for (int i = 0; i < dimensions.Length; i++)
			{
				num *= array.GetLength(i);
			}
			int count = Math.Min(num, data.Length);
			Buffer.BlockCopy(data, 0, array, 0, count);
			return array;
		}

		/// <summary>
		/// Turns a decoded raw value into the form users see. Enumerations and the TreatAs modifier
		/// decide the result, and a value that already has the managed type with no modifier is
		/// returned as it is.
		/// </summary>
		internal static object ConvertReceiverValueToManagedValue(object receiverValue, FieldDefinition metadata)
		{
			if (receiverValue.GetType() == metadata.ManagedType && metadata.TreatAs == TreatAs.None)
			{
				return receiverValue;
			}
			if (metadata.IsEnumeration)
			{
				// Enumeration fields wrap the raw number, converted to int, in a value from their
				// definition.
				return metadata.Enumeration.CreateValue(Convert.ToInt32(receiverValue));
			}
			switch (metadata.TreatAs)
			{
				case TreatAs.None:
					return receiverValue;
				case TreatAs.String:
					if (metadata.IsArray && metadata.ReceiverType == typeof(byte))
					{
						// Trailing NUL padding is removed, so the bytes "AB\0\0" become "AB".
						return Encoding.ASCII.GetString((byte[])receiverValue).TrimEnd('\0');
					}
					if (metadata.IsArray && metadata.ReceiverType == typeof(char))
					{
						return new string((char[])receiverValue).TrimEnd('\0');
					}
					throw new PridanorException(Resources.ErrorNotRecognizedReceiverType);
				case TreatAs.DateTime:
					return ReceiverApiHelpers.ConvertReceiverTimeToDateTime((uint)receiverValue);
				case TreatAs.TimeSpan:
					try
					{
						return ReceiverApiHelpers.ConvertReceiverValueToTimeSpan(receiverValue);
					}
					catch (PridanorException ex2)
					{
						throw new PridanorException(string.Format("Error converting {0} to a time span. {1}", receiverValue.GetType(), ex2.Message), ex2.InnerException);
					}
				case TreatAs.MacAddress:
					return ReceiverApiHelpers.MacAddressToString((byte[])receiverValue);
				case TreatAs.Version:
					{
						int managedValue = Convert.ToInt32(receiverValue);
						return ReceiverApiHelpers.ConvertInt32ToVersion(managedValue);
					}
				// The raw value must be a boxed byte, and the field must carry an enumeration
				// definition to build the value from.
				case TreatAs.EventSubType:
					{
						byte b = (byte)receiverValue;
						return metadata.Enumeration.CreateValue(b);
					}
				case TreatAs.X509:
					// A byte array is parsed as a certificate, and a CryptographicException from
					// the parse is rethrown as a receiver error.
					try
					{
						if (receiverValue is byte[] buffer)
						{
							return new X509Certificate(buffer);
						}
						throw new PridanorException(Resources.ErrorBytesExpected);
					}
					catch (CryptographicException)
					{
						throw new PridanorException(Resources.ErrorCouldNotCreate509Certificate);
					}
				case TreatAs.UInt24:
					return ReceiverApiHelpers.ByteArrayToInt24((byte[])receiverValue);
				default:
					throw new PridanorException(string.Format(Resources.ErrorParsingWithUnrecognizedModifier, metadata.TreatAs));
			}
		}

		private static void FromBytes<T>(T[,] array, byte[] buffer) where T : struct
		{
			// The copy length is rows × columns × element size, capped at the buffer length, so a
			// short buffer fills only the leading elements.
			int num = Math.Min(array.GetLength(0) * array.GetLength(1) * Marshal.SizeOf(typeof(T)), buffer.Length);
			Buffer.BlockCopy(buffer, 0, array, 0, num);
		}

		/// <summary>
		/// Converts the value to exactly ByteLength bytes and writes them into data starting at
		/// offset.
		/// </summary>
		internal static void ConvertFieldToBytes(FieldDefinition metadata, byte[] data, int offset, object value)
		{
			byte[] array = DoConverFieldToBytes(value, metadata);
			Array.Copy(array, 0, data, offset, metadata.ByteLength);
		}

		/// <summary>
		/// Checks the arguments and bounds, decodes the raw value from the bytes, then converts it
		/// to its managed form.
		/// </summary>
		internal static object ConverFieldFromBytes(FieldDefinition metadata, byte[] data, int offset)
		{
			if (data == null)
			{
				throw new ArgumentNullException(Resources.ErrorDataArgument);
			}
			if (metadata == null)
			{
				throw new ArgumentNullException(Resources.ErrorMetadataArgument);
			}
			if (!ReceiverApiHelpers.IsOffsetWithinArray(data, offset, metadata.ByteLength))
			{
				throw new ArgumentOutOfRangeException(Resources.ErrorOffsetInArray, string.Format(Resources.ErrorOffsetInArrayData, offset, data.Length, data.Length - metadata.ByteLength));
			}
			return ConvertReceiverValueToManagedValue(ConvertReceiverBytesToReceiverValue(metadata, data, offset), metadata);
		}

		/// <summary>
		/// Accepts an enumeration value, a member name as a string, an int, or anything
		/// Convert.ToInt32 can handle; a FormatException from that conversion becomes a message
		/// naming the value's type.
		/// </summary>
		private static byte[] ConvertEnumerationFieldToBytes(object managedValue, FieldDefinition metadata)
		{
			DynamicEnumeration dynamicEnumeration = managedValue as DynamicEnumeration;
			if (dynamicEnumeration == null)
			{
				string text = managedValue as string;
				if (text != null)
				{
					dynamicEnumeration = metadata.Enumeration.CreateValue(text);
				}
				else if (managedValue is int)
				{
					int num = (int)managedValue;
					dynamicEnumeration = metadata.Enumeration.CreateValue(num);
				}
				else
				{
					try
					{
						int num2 = Convert.ToInt32(managedValue);
						dynamicEnumeration = metadata.Enumeration.CreateValue(num2);
					}
					catch (FormatException)
					{
						throw new PridanorException(string.Format(Resources.ErrorExpectingEnumOrString, managedValue.GetType()));
					}
				}
			}
			return dynamicEnumeration.GetBytes();
		}

		/// <summary>
		/// Enumerations are encoded by their definition; every other value is first mapped to its
		/// receiver form and then turned into bytes by its runtime type.
		/// </summary>
		private static byte[] DoConverFieldToBytes(object managedValue, FieldDefinition metadata)
		{
			if (managedValue == null)
			{
				throw new ArgumentNullException(Resources.ErrorManagedValueArgument);
			}
			if (metadata == null)
			{
				throw new ArgumentNullException(Resources.ErrorMetadataArgument);
			}
			if (metadata.IsEnumeration)
			{
				return ConvertEnumerationFieldToBytes(managedValue, metadata);
			}
			object obj = ConvertManagedValueToReceiverValue(managedValue, metadata);
			byte[] array;
			// Arrays built by the conversion step, such as ASCII strings or certificate exports,
			// are used as they are before resizing.
			if (obj.GetType() == typeof(byte[]))
			{
				array = (byte[])obj;
			}
			else if (obj is bool)
			{
				bool flag = (bool)obj;
				byte b = (flag ? ((byte)1) : ((byte)0));
				array = new byte[1]
				{
				b
				};
			}
			else if (obj is byte)
			{
				byte b2 = (byte)obj;
				array = new byte[1]
				{
				b2
				};
			}
			else if (obj is char)
			{
				char c = (char)obj;
				// The cast keeps only the low 8 bits of the character, so U+0141 is written as
				// 0x41.
				byte b3 = (byte)c;
				array = new byte[1]
				{
				b3
				};
			}
			else if (obj is short)
			{
				short value = (short)obj;
				// BitConverter writes in the host's byte order, matching how the read path decodes
				// these types.
				array = BitConverter.GetBytes(value);
			}
			else if (obj is ushort)
			{
				ushort value2 = (ushort)obj;
				array = BitConverter.GetBytes(value2);
			}
			else if (obj is int)
			{
				int value3 = (int)obj;
				array = BitConverter.GetBytes(value3);
			}
			else if (obj is uint)
			{
				uint value4 = (uint)obj;
				array = BitConverter.GetBytes(value4);
			}
			else if (obj is long)
			{
				long value5 = (long)obj;
				array = BitConverter.GetBytes(value5);
			}
			else if (obj is ulong)
			{
				ulong value6 = (ulong)obj;
				array = BitConverter.GetBytes(value6);
			}
			else if (obj is double)
			{
				double value7 = (double)obj;
				array = BitConverter.GetBytes(value7);
			}
			else if (obj is float)
			{
				float value8 = (float)obj;
				array = BitConverter.GetBytes(value8);
			}
			else
			{
				throw new PridanorException(string.Format(Resources.ErrorReceiverTypeIsNotRecognized, metadata.Name, obj.GetType()));
			}
			// The result is padded with zeros or cut to the field's size; "Hi" written to a
			// char[8] field becomes 'H', 'i' and six zero bytes.
			Array.Resize(ref array, metadata.ByteLength);
			return array;
		}

		/// <summary>
		/// Maps a raw type and modifier to the type users see. Char arrays with no modifier become
		/// string, and other unmodified types stay as they are.
		/// </summary>
		internal static Type ReceiverTypeToManagedType(Type receiverBaseType, bool isArray, TreatAs treatAs)
		{
			switch (treatAs)
			{
				case TreatAs.None:
					if (receiverBaseType == typeof(char) && isArray)
					{
						return typeof(string);
					}
					return receiverBaseType;
				case TreatAs.String:
					return typeof(string);
				case TreatAs.TimeSpan:
					return typeof(TimeSpan);
				case TreatAs.DateTime:
					return typeof(DateTime);
				case TreatAs.MacAddress:
					return typeof(string);
				case TreatAs.X509:
					return typeof(X509Certificate);
				case TreatAs.Version:
					return typeof(Version);
				case TreatAs.EventSubType:
					return typeof(DynamicEnumeration);
				// A three-byte integer is exposed as uint.
				case TreatAs.UInt24:
					return typeof(uint);
				default:
					throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.ErrorReceiverTypeNotFound);
			}
		}

		/// <summary>
		/// The enumeration's byte length is multiplied by each dimension; with no dimensions it is
		/// just the enumeration's length.
		/// </summary>
		internal static int ComputeByteLength(EnumerationDefinition enumeration, int[] dimensions)
		{
			int num = enumeration.ByteLength;
			for (int i = 0; i < dimensions.Length; i++)
			{
				int num2 = dimensions[i];
				num *= num2;
			}
			return num;
		}

		internal static int ComputeByteLength(Type receiverType, int[] dimensions)
		{
			// bool is counted as one byte, because Marshal.SizeOf reports the four-byte unmanaged
			// size for it.
			int num = ((receiverType != typeof(bool)) ? Marshal.SizeOf(receiverType) : 1);
			int num2 = num;
			int[] array = dimensions;
			foreach (int num3 in array)
			{
				num2 *= num3;
			}
			return num2;
		}

		/// <summary>
		/// Only the lower-case spellings listed are accepted; any other name throws an
		/// invalid-metadata error naming it.
		/// </summary>
		private static Type ParseReceiverTypeName(string receiverTypeName)
		{
			switch (receiverTypeName)
			{
				case "bool":
					return typeof(bool);
				case "byte":
				case "uint8":
					return typeof(byte);
				case "sbyte":
				case "int8":
					return typeof(sbyte);
				case "char":
					return typeof(char);
				case "short":
					return typeof(short);
				case "ushort":
					return typeof(ushort);
				case "int":
				case "int32":
					return typeof(int);
				case "uint32":
					return typeof(uint);
				case "uint64":
					return typeof(ulong);
				case "float":
					return typeof(float);
				default:
					throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, Resources.ErrorParsingType + receiverTypeName + Resources.ErrorNotRecognized);
			}
		}

		private static string GetBaseTypeName(string typeSpecifier)
		{
			if (HasArraySpecifier(typeSpecifier))
			{
				// The base name is the text before the first bracket, so "uint8[6]" gives "uint8";
				// this path does not trim or lower-case it.
				int num = typeSpecifier.IndexOf('[');
				return typeSpecifier.Substring(0, num);
			}
			// Plain type names are lower-cased and trimmed before matching, so " Int " resolves as
			// "int".
			return typeSpecifier.ToLower().Trim();
		}

		internal static bool HasArraySpecifier(string typeSpecifier)
		{
			// Strings of two characters or fewer cannot hold a name plus brackets; a bracket at
			// index 0, as in "[4]", does not count as an array specifier.
			if (typeSpecifier.Length > 2)
			{
				return typeSpecifier.IndexOf('[') > 0;
			}
			return false;
		}

		/// <summary>
		/// Fills the alias table once, before the class is first used.
		/// </summary>
		static FieldDefinition()
		{
			_typeAliases = new Dictionary<Type, string>
			{
				{
					typeof(ulong),
					"ulong"
				},
				{
					typeof(uint),
					"uint"
				},
				{
					typeof(ushort),
					"ushort"
				},
				{
					typeof(byte),
					"byte"
				},
				{
					typeof(sbyte),
					"sbyte"
				},
				{
					typeof(short),
					"short"
				},
				{
					typeof(int),
					"int"
				},
				{
					typeof(long),
					"long"
				},
				{
					typeof(float),
					"float"
				},
				{
					typeof(double),
					"double"
				},
				{
					typeof(decimal),
					"decimal"
				},
				{
					typeof(object),
					"object"
				},
				{
					typeof(bool),
					"bool"
				},
				{
					typeof(char),
					"char"
				},
				{
					typeof(string),
					"string"
				},
				{
					typeof(void),
					"void"
				}
			};
		}
	}
}
