/*
 * Builds a schema from an XML document by first creating empty sorted dictionaries for common
 * enumerations, structures and unions, then loading the document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanor.Receiver.Secure.Schema
{
    public partial class ReceiverSchema
    {
        internal ReceiverSchema(XmlDocument schemaDocument)
        {
            CommonEnumerations = new SortedDictionary<string, EnumerationDefinition>();

            CommonStructures = new SortedDictionary<string, BasicStructureDefinition>();

            CommonUnions = new SortedDictionary<string, BasicUnionDefinition>();

            // Runs last, once all three dictionaries exist.
            DoLoadSchemaXml(schemaDocument);
        }
    }
}
