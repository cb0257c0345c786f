/*
 * Gathers the library's message texts as string constants in several static classes, plus two
 * helpers that format a name into a message. Three kinds of text sit side by side: whole
 * sentences, composite format strings whose numbered slots callers fill through string.Format, and
 * fragments that start or end mid-sentence. The fragments read correctly only when joined with a
 * value and a matching fragment. Some constants hold single identifier-like words instead of
 * sentences. Several texts repeat under different names, and each is its own constant, so changing
 * one leaves the others as they are.
 */
namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Message texts of the library.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A plain phrase naming a range of 0 to 100 for batteryLevel, with no format slots.
        /// </summary>
        internal const string _120_0_to_100_0 = "batteryLevel (0 to 100)";
        internal const string AlreadyConnectedException = "The receiver is already connected.";
        internal const string AttributeName_Invalid = "The attribute name cannot be null or empty.";
        internal const string BadArgument = "The XML data cannot be null or empty.";
        internal const string BadLength = "The hexadecimal string cannot be null or empty.";
        /// <summary>
        /// This constant, like ErrorDataArgument, ErrorOffsetInArray, ErrorReceiverBytesArgument
        /// and whileWaiting, holds a single identifier-like word instead of a sentence. Such words
        /// read as parameter names and stay correct only while they match the parameter they name.
        /// </summary>
        internal const string ByteArray_ParameterName = "value";
        internal const string DataTypeInvalid = "The value is not of a numeric type the receiver uses for time spans.";
        internal const string DataVector_IncorrectSize = "The byte array has the wrong size.";
        internal const string DataVector_NullMessage = "The byte array cannot be null.";
        internal const string DecodedStringLengthIsUnexpected = "The encoded value has an unexpected length of {0} bytes.";
        internal const string DoNotSendStorageModeCommand = "Storage mode disconnects the receiver: use the method that puts the receiver into storage mode and disconnects.";
        internal const string EachByteIsTwoCharacters = "Each byte must be given as two hexadecimal characters.";
        internal const string ErrorArrayTypeNotSupported = "This array type is not supported.";
        internal const string ErrorBytesExpected = "A byte array was expected.";
        /// <summary>
        /// {0} takes the source type and {1} the element type of the target array, in that order.
        /// </summary>
        internal const string ErrorCannotConvertToArray = "Cannot convert a value of type {0} to an array of {1}.";
        internal const string ErrorConvertingManagedValue = "Error converting the managed value to the receiver type.";
        /// <summary>
        /// {0} is the target type and {1} follows the colon; ErrorParsingFieldAs uses the same
        /// two-slot layout.
        /// </summary>
        internal const string ErrorConvertingTimeSpan = "Error converting the time span to {0}: {1}";
        internal const string ErrorCouldNotCreate509Certificate = "Could not create an X.509 certificate from the field data.";
        internal const string ErrorDataArgument = "data";
        internal const string ErrorDimensionsArgument = "dimensions";
        internal const string ErrorEnumerationArgument = "enumeration";
        internal const string ErrorExpectingEnumOrString = "An enumeration or a string was expected, not {0}.";
        internal const string ErrorFieldDefinitionArgument = "definition";
        internal const string ErrorFieldNotRecognized = "The field type is not recognized.";
        internal const string ErrorFieldTreatAsValue = "treatAs ({0})";
        /// <summary>
        /// A fragment ending in a space. Joined with a field name and
        /// ErrorManagedValueTypeDateTime, it reads 'The value for field Start must be a DateTime.'
        /// ErrorManagedValueType holds the same text as a separate constant.
        /// </summary>
        internal const string ErrorFieldsCustomType = "The value for field ";
        internal const string ErrorManagedValueArgument = "managedValue";
        internal const string ErrorManagedValueType = "The value for field ";
        internal const string ErrorManagedValueTypeDateTime = " must be a DateTime.";
        internal const string ErrorManagedValueTypeTimeSpan = " must be a TimeSpan.";
        /// <summary>
        /// A format string, unlike the fragments above: {0} is the field and {1} the expected kind.
        /// Filling {1} with TxtExpectedVersionType gives 'The value for field X must be a version
        /// (major.minor.build.revision).'
        /// </summary>
        internal const string ErrorManagedValueTypeVersion = "The value for field {0} must be {1}.";
        internal const string ErrorMetadataArgument = "metadata";
        internal const string ErrorMisMatchCustomType = "The value does not match the field's type.";
        /// <summary>
        /// The expected count comes first and the given count second.
        /// Local.The_receiver_returned_0_bytes__whereas_1 takes its two counts the other way round.
        /// </summary>
        internal const string ErrorNotEnoughBytes = "Not enough data: {0} bytes expected, {1} bytes given.";
        /// <summary>
        /// Begins by closing a quote, so it ends sentences opened by ErrorParsingType or
        /// ErrorTreatAsAttributeInMetadata: ErrorParsingType, then X, then this text reads "The
        /// receiver type 'X' is not recognized."
        /// </summary>
        internal const string ErrorNotRecognized = "' is not recognized.";
        internal const string ErrorNotRecognizedReceiverType = "The receiver type is not recognized.";
        internal const string ErrorOffsetInArray = "offset";
        /// <summary>
        /// {0} is the rejected offset, {1} the data length and {2} the last usable offset; the
        /// caller computes all three.
        /// </summary>
        internal const string ErrorOffsetInArrayData = "Offset {0} is outside the data of {1} bytes; the last usable offset is {2}.";
        internal const string ErrorParsingFieldAs = "Unable to parse the field as {0}: {1}";
        internal const string ErrorParsingType = "The receiver type '";
        internal const string ErrorParsingWithUnrecognizedModifier = "Unable to parse the field: the TreatAs value {0} is not recognized.";
        internal const string ErrorReceiverBytesArgument = "data";
        internal const string ErrorReceiverType = " does not fit the field's receiver type.";
        internal const string ErrorReceiverTypeIsNotRecognized = "The receiver type of field {0} is not recognized for a value of type {1}.";
        internal const string ErrorReceiverTypeNotFound = "The field has no receiver type.";
        internal const string ErrorReceiverTypeNotSupported = "The receiver type is not supported.";
        internal const string ErrorTreatAsAttributeInMetadata = "The TreatAs attribute '";
        internal const string ExpectedPairingCodeLength = "The pairing code must be {0} characters long.";
        internal const string ExpectedTransmitterIdLength = "The transmitter ID must be {0} characters long.";
        internal const string FileNotFound = "File not found: ";
        /// <summary>
        /// Joins three pieces with nothing between them, so any spacing must come from the pieces
        /// themselves, as the trailing space of FormatTraceText_Timestamp provides.
        /// </summary>
        internal const string FormatTraceText_EntireMessage = "{0}{1}{2}";
        /// <summary>
        /// The HH:mm:ss.fff custom format gives a 24-hour time with milliseconds, so 14:03:07.25 is
        /// written '[14:03:07.250] '.
        /// </summary>
        internal const string FormatTraceText_Timestamp = "[{0:HH:mm:ss.fff}] ";
        internal const string GeneralFailureException = "The receiver is not connected.";
        internal const string GetIntegerFromBits_OutOfRange = "bitLength";
        /// <summary>
        /// Closes the quote opened by UnableToParse: with the value abc, the joined text reads
        /// "Unable to parse 'abc' as an integer in the metadata."
        /// </summary>
        internal const string IntegerMetadata = "' as an integer in the metadata.";
        internal const string InvalidParameter = "The parameter is not valid.";
        /// <summary>
        /// Opens a four-part message: this text, an attribute name, ReceiverResponse_OnNode, then a
        /// node name. For example: 'Attribute id not found on node Record'.
        /// </summary>
        internal const string ReceiverResponse_AttribNotFound = "Attribute ";
        internal const string ReceiverResponse_InvalidAttribute = "Invalid value for attribute ";
        internal const string ReceiverResponse_OnNode = " not found on node ";
        internal const string Resource_MissingMetadata = "The receiver schema is not available.";
        /// <summary>
        /// {0} takes the byte count and {1} the record name that ends the sentence.
        /// </summary>
        internal const string Resource_NotEnoughDataAvailableInTheReceiver0 = "The receiver returned less than the {0} bytes of a {1} record.";
        internal const string Resource_NoSerialPortName = "No serial port is known for this connection.";
        internal const string Resource_NotInAuthenticatedMode = "This operation needs an authenticated connection.";
        /// <summary>
        /// Holds its own {0} for a character count, so format it first. string.Format inserts an
        /// argument's text as it is, so passing this text unformatted into another message's slot
        /// would leave a literal '{0}' in the result.
        /// </summary>
        internal const string TxtArrayHints = "string of up to {0} characters";
        internal const string TxtExpectedVersionType = "a version (major.minor.build.revision)";
        internal const string UnableConvertUnsignedTypeToTimeSpan = "Unable to convert the value to a time span.";
        internal const string UnableToConvert = "Unable to convert the attribute value to an integer.";
        /// <summary>
        /// PacketTools.StoreBytes appends ' ({0})' to this text and formats it with the type name
        /// of a value it cannot store, or 'null'. For a double this gives 'Unable to convert the
        /// parameter. (Double)'. Because the text becomes part of that format string, an added
        /// brace would make string.Format throw a FormatException.
        /// </summary>
        internal const string UnableToConvertParameter = "Unable to convert the parameter.";
        internal const string UnableToConvertTimeSpanValue = "Unable to convert the time span value.";
        /// <summary>
        /// {0} is the earliest time that can be converted.
        /// ReceiverTools.ConvertDateTimeToReceiverTime builds the same sentence from its own
        /// literal and ReceiverValues.ReceiverBaseDateTime, so editing this text does not change
        /// that method's message.
        /// </summary>
        internal const string UnableToConvertToReceiverTime = "Unable to convert a time before {0} to receiver time.";
        internal const string UnableToConvertVectorToInteger = "Unable to convert the byte array to an integer.";
        internal const string UnableToParse = "Unable to parse '";
        internal const string VerificationResponseInvalidParameter = "The receiver rejected parameter {0} as invalid.";
        internal const string VerifyLength_Expected = "The data must be {0} bytes long.";
        internal const string VerifyLength_Length = "The payload length {0} does not match the expected length {1}.";
        /// <summary>
        /// {0} is the name, {1} the lower bound and {2} the upper bound, as in 'Offset must be
        /// between 0 and 15.'
        /// </summary>
        internal const string VerifyLength_Range = "{0} must be between {1} and {2}.";
        internal const string VerifyResp_BadCounter = "The receiver rejected the command: bad counter.";
        internal const string VerifyResp_Default = "Unexpected response {0} ({1}) from the receiver.";
        internal const string VerifyResp_InsufAuthority = "The receiver rejected the command: insufficient authority.";
        internal const string VerifyResp_InvalidCommand = "The receiver does not know the command.";
        internal const string VerifyResp_InvalidMode = "The receiver is in a mode that does not allow the command.";
        internal const string VerifyResp_InvalidParameter = "The receiver rejected a parameter as invalid.";
        internal const string VerifyResp_Nak = "The receiver did not acknowledge the command.";
        internal const string VerifyResp_ReceiverBusy = "The receiver is busy.";
        internal const string VerifyResp_ReceiverError = "The receiver reported an error.";
        internal const string whileWaiting = "whileWaiting";

        /// <summary>
        /// string.Format renders a null argument as an empty string, so a null name gives 'The
        /// value cannot be null or empty.' with two spaces. The name serialNumber gives 'The
        /// serialNumber value cannot be null or empty.'
        /// </summary>
        internal static string FormatConvenienceFunctionCodeDataRecordNullOrEmpty(string name)
        {
            return string.Format("The {0} value cannot be null or empty.", name);
        }

        internal static string FormatConvenienceFunctionNullOrEmpty(string name)
        {
            return string.Format("{0} needs a value that is not null or empty.", name);
        }

        internal static class ProductStrings
        {
            internal const string Exception_FirmwareAssemblyLoadMissingAttributeFormatString = "The firmware assembly {0} is missing {1}.";
            /// <summary>
            /// The sentence names the attribute before the assembly but keeps the assembly at {0},
            /// so callers pass the assembly first for both messages in this nested class.
            /// </summary>
            internal const string Exception_FirmwareAssemblyLoadBadIntFormatAttributeFormatString = "The attribute {1} of firmware assembly {0} is not an integer.";
        }
    }

    /// <summary>
    /// OperationExceptionMessage wraps a message and a code, so OperationFailedMessage with a code
    /// of 5 gives 'The operation failed (error 5).' The other texts here with a slot take a single
    /// code in {0}.
    /// </summary>
    internal static class SecureResources
    {
        internal const string AccessDeniedMessage = "Access denied";
        internal const string CertificateExchangeFailed = "The certificate exchange with the receiver failed (error {0}).";
        internal const string CryptoDecryptFailedMessage = "Decryption failed";
        internal const string DioReceiverOperationFailed = "The receiver operation failed (error {0}).";
        internal const string ErrorPortNotOpen = "The serial port is not open.";
        internal const string GenericErrorMessage = "The receiver library reported error {0}.";
        internal const string OperationExceptionMessage = "{0} (error {1}).";
        internal const string OperationFailedMessage = "The operation failed";
        internal const string UnexpectedResponseLengthMessage = "The response has an unexpected length";
        internal const string UntrustedMessage = "The receiver is not trusted";
    }

    internal static class Local
    {
        /// <summary>
        /// Begins with a space so it can follow a name directly, as in 'EgvRecord has the following
        /// subfields:'.
        /// </summary>
        internal const string Has_the_following_subfields_ = " has the following subfields:";
        internal const string Must_provide_a_record_name = "Must provide a record name";
        internal const string No_receivers_found = "No receivers found";
        internal const string Offset_must_be_a_multiple_of_ = "Offset must be a multiple of 4";
        /// <summary>
        /// {0} is the number of bytes returned and {1} the number expected.
        /// </summary>
        internal const string The_receiver_returned_0_bytes__whereas_1 = "The receiver returned {0} bytes, whereas {1} bytes were expected.";
        internal const string Payload_cannot_be_null__Nothing_in_Visual_Basic_ = "Payload cannot be null (Nothing in Visual Basic)";
        internal const string data = "data";
        internal const string enumName = "enumName";
        internal const string offset = "offset";
        internal const string recordName = "recordName";
    }

    internal static class Strings
    {
        internal const string DefaultParamName = "identifier";
        internal const string ExceptionMessage_CachedSchemaSet = "A schema is already cached under this identifier.";
        internal const string ExceptionMessage_InvalidSchemaCacheIdentifier = "The schema cache identifier cannot be null or empty.";
        internal const string ExceptionMessage_NullAuthenticationInformation = "The authenticator gave no authentication information.";
        internal const string ExceptionMessage_NullSessionKey = "The authenticator gave no session key and nonce.";
    }

    internal static class Literals
    {
        internal const string ErrorMessage_DecrypterIsNull = "No database decrypter is set.";
        internal const string ErrorMessage_EncryptedPartitionDataIsNull = "The encrypted partition data cannot be null.";
        internal const string ErrorMessage_PartitionInformationHasNotBeenRead = "The partition information has not been read from the receiver.";
        internal const string ErrorMessage_RawDatabaseIsNull = "The raw database cannot be null.";
        internal const string ErrorMessage_ReceiverSchemaIsNull = "The receiver schema cannot be null.";
        internal const string ErrorMessage_SchemaDefinitionXmlIsNull = "The schema definition XML cannot be null.";
    }

    /// <summary>
    /// Each NotFound constant opens a quote that its Suffix partner closes: DefinitionNotFound,
    /// then Meter, then DefinitionNotFoundSuffix reads "The definition 'Meter' was not found in the
    /// schema."
    /// </summary>
    internal static class ErrorMessages
    {
        internal const string DefinitionNotFound = "The definition '";
        internal const string DefinitionNotFoundSuffix = "' was not found in the schema.";
        internal const string RecordDefinitionNotFound = "The record definition '";
        internal const string RecordDefinitionNotFoundSuffix = "' was not found in the schema.";
        /// <summary>
        /// Holds the same text as RecordName.ParamEmptyOrNull, but as a separate constant, so
        /// editing one leaves the other unchanged.
        /// </summary>
        internal const string RecordNameEmptyOrNull = "The record name cannot be null or empty.";
        internal const string SchemaRootNotFound = "The schema has no ReceiverSchema root node.";
    }

    internal static class Params
    {
        internal const string Name = "name";
        internal const string ParamExceptionName = "definition";
    }

    internal static class Definition
    {
        internal const string ParamEmptyOrNull = "The schema definition cannot be null or empty.";
    }

    internal static class RecordName
    {
        internal const string ParamEmptyOrNull = "The record name cannot be null or empty.";
    }

    internal static class SR
    {
        /// <summary>
        /// Ends in ': ' so the dimension value can follow directly.
        /// </summary>
        internal const string InvalidArrayDimension = "Invalid array dimension: ";
    }

    internal static class PridanorExceptionStrings
    {
        internal const string UnknownPartition = "The partition is not known to the receiver.";
    }

    internal static class FailureReason
    {
        internal const string DontKnowFailure = "The update failed for an unknown reason.";
    }
}
