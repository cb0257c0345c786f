/*
 * Declares a versioned receiver schema that checks for record definitions by name, builds records
 * empty or from byte payloads, builds dynamic enumerations and their names, and exports itself as
 * XML.
 */
#pragma warning disable 1591

using System;

namespace Pridanor.Receiver.Secure.Schema
{
    using System.Xml;

    public interface IReceiverSchema
    {
        bool ContainsRecordDefinition(string recordName);

        IDynamicRecord CreateEmptyRecord(string recordName);

        Version Version { get; }

        IDynamicRecord CreateRecordFromPayload(string recordName, byte[] payload);

        /// <summary>
        /// This overload takes an int offset along with the payload; the one above takes the
        /// payload alone.
        /// </summary>
        IDynamicRecord CreateRecordFromPayload(string recordName, byte[] payload, int offset);

        DynamicEnumeration CreateEnumeration(string enumerationName);

        DynamicEnumeration CreateEnumeration(string enumerationName, int value);

        DynamicEnumeration CreateEnumeration(string enumerationName, string value);

        string[] CreateEnumerationNames(string enumerationName);

        XmlDocument ToXml();
    }
}

#pragma warning restore 1591
