namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// A record whose layout comes from the receiver's schema, so fields are reached by name rather
    /// than by property.
    /// </summary>
    public interface IDynamicRecord : IDescribable
    {
        /// <summary>
        /// Get a named (well known) field's value
        /// </summary>
        /// <param name="fieldName">Name of named/well known field.</param>
        object GetFieldValue(string fieldName);

        /// <summary>
        /// Set a named (well known) field's value.
        /// </summary>
        /// <param name="fieldName">Name of named/well known field.</param>
        /// <param name="value">Well known field data to set.</param>
        void SetFieldValue(string fieldName, object value);

        /// <summary>
        /// Get or set the field value for a named/well known field.
        /// </summary>
        /// <param name="field">Name of named/well known field.</param>
        /// <returns>Value of the named/well known field.</returns>
        object this[string field] { get; set; }

        /// <summary>
        /// Gets the underlying data in the record.
        /// </summary>
        byte[] GetData();

        /// <summary>
        /// Gets this record's offset.
        /// </summary>
        int Offset { get; }

        /// <summary>
        /// Sets the record data.
        /// </summary>
        /// <param name="data">Data to set.</param>
        /// <param name="offset">Offset into data to start reading.</param>
        void SetData(byte[] data, int offset);

        /// <summary>
        /// Get's byte data for the named/well known field.
        /// </summary>
        /// <param name="fieldName">Name of named/well known field.</param>
        byte[] GetFieldData(string fieldName);

        /// <summary>
        /// Get's the well known record id.
        /// </summary>
        int RecordId { get; }

        /// <summary>
        /// Get's a value indicating whether this record is a union.
        /// </summary>
        bool IsUnion { get; }

        /// <summary>
        /// Get's the well known name of the record.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns the well known field names defined for this record type in the schema.
        /// </summary>
        string[] GetFieldNames();

        /// <summary>
        /// Returns this record as an XML document.
        /// </summary>
        System.Xml.XmlDocument ToXml();

        /// <summary>
        /// Formats the record as an indented list of the well known fields it contains.
        /// </summary>
        /// <param name="separator">Indentation string to use.</param>
        string ToString(string separator);
    }
}
