using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Pridanor.Receiver.Secure.Schema
{
    /// <summary>
    ///     A public class that will permit a consumer of the library to load the receiver schema XML definition.
    ///     This class will then be able to create objects that represent the various records supported by the
    ///     receiver
    /// </summary>
    public partial class ReceiverSchema : IReceiverSchema
    {
        #region Private Constants

        internal static class SchemaNodeNames
        {
            #region Public Constants

            internal const String RootNodeName = "ReceiverSchema";

            internal const String VersionAttributeName = "version";
            internal const String SchemaIDAttributeName = "SchemaID";

            internal const string StructureIdAttributeName = "RecordID";
            internal const string StructureRecordRevisionAttributeName = "RecordRevision";

            internal const String FieldTypeAttributeName = "Type";

            internal const String FieldTypeAttributeStructSpecifier = "Struct:";
            internal const String FieldTypeAttributeUnionSpecifier = "Union:";
            internal const String FieldTypeAttributeEnumSpecifier = "Enum:";
            internal const String UnionDependentValue = "DependentValue";

            internal const String ReferencedTypeName = "TypeName";

            internal const String FieldCountAttributeName = "count";

            internal const String FieldTreatAsAttributeName = "treatAs";
            internal const String FieldTreatAsEnumAttributeName = "treatAsEnum";

            internal const String InnerUnionName = "Union";
            internal const String InnerEnumName = "Enum";

            internal const String StructuresNodeName = "Structures";
            internal const String EnumerationsNodeName = "Enumerations";
            internal const String CommonStructsXPath = "common/CommonStructs";
            internal const String DatabaseStructsXPathPrefix = "Database/";
            internal const String DatabaseStructsXPath = "Database/Structures";

            internal const String CommandsRootNodeName = "Commands";
            internal const String CommandsRootNodeXPathPrefix = "Commands/";

            internal const String CommandEnumerationsXPath = "Commands/Enumerations";
            internal const String CommandStructsXPath = "Commands/Structures";
            #endregion
        }

        #endregion
        #region Private Fields

        /// <summary>
        ///     Mapping of enumeration definitions common to the schema file
        /// </summary>
        private readonly IDictionary<String, EnumerationDefinition> CommonEnumerations = null;

        /// <summary>
        ///     Mapping of structure definitions common to the schema file
        /// </summary>
        private readonly IDictionary<String, BasicStructureDefinition> CommonStructures = null;

        /// <summary>
        ///     Mapping of union definitions common to the schema file
        /// </summary>
        private readonly IDictionary<String, BasicUnionDefinition> CommonUnions = null;

        /// <summary>
        ///     Dictionary of record definitions
        /// </summary>
        private Dictionary<string, RecordDefinition> _recordDefinitions;

        /// <summary>
        ///     XML node reference to the schema XML node
        /// </summary>
        private XmlNode _root = null;

        /// <summary>
        ///     Backing field for the Version property.
        /// </summary>
        private Version _version;

        /// <summary>
        ///     Backing field for the ID property.
        /// </summary>
        private String _id;

        private XmlDocument _cachedReceiverSchemaXml;

        #endregion
        #region Public Properties

        /// <summary>
        ///     The Version number for this receiver schema. This is used to detect interoperability problems by the receiver and
        ///     the client.
        /// </summary>
        public Version Version { get { return _version; } private set { _version = value; } }

        /// <summary>
        ///     The schema ID.
        /// </summary>
        public String ID { get { return _id; } private set { _id = value; } }

        public XmlDocument CachedReceiverSchemaXml { get { return _cachedReceiverSchemaXml; } private set { _cachedReceiverSchemaXml = value; } }
        #endregion
        #region Private Methods

        internal ReceiverSchema(String schemaXml)
        {

            CommonEnumerations = new SortedDictionary<string, EnumerationDefinition>();

            CommonStructures = new SortedDictionary<string, BasicStructureDefinition>();

            CommonUnions = new SortedDictionary<string, BasicUnionDefinition>();

            XmlDocument schemaDocument = ReceiverApiHelpers.LoadXmlFromStringNoDtdProcessing(schemaXml);

            DoLoadSchemaXml(schemaDocument);
        }

        /// <summary>
        /// Factory that will create a ReceiverSchema from an xml definition.
        /// </summary>
        /// <param name="definition">The XML definition of the Receiver Schema.</param>
        /// <returns>An updated ReceiverSchema object that can be used to create various records, enumerations, dependending on a IDynamicDataRecord.</returns>
        /// <exception cref="ArgumentException"><paramref name="definition"/> is null or empty.</exception>
        /// <exception cref="PridanorException">An error occurs that cannot be translated into a more specific exception.</exception>
        public static ReceiverSchema Create(String definition)
        {
            if (String.IsNullOrEmpty(definition))
            {
                throw new ArgumentException(Definition.ParamEmptyOrNull, Params.ParamExceptionName);
            }

            return new ReceiverSchema(definition);
        }

        /// <summary>
        /// Factory for ReceiverSchema. This will create a ReceiverSchema object based on the definition.
        /// </summary>
        /// <param name="definition">The schema definition in xml</param>
        /// <returns>A ReceiverSchema that can be used to create records, enumerations.</returns>
        public static ReceiverSchema Create(XmlDocument definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(Params.ParamExceptionName);
            }

            return new ReceiverSchema(definition);
        }

        /// <summary>
        ///     Create an empty dynamic record using the given record definition name.
        /// </summary>
        /// <param name="recordName">Name of the record type</param>
        /// <returns>IDynamicRecord instance representing an unfilled record</returns>
        /// <exception cref="PridanorException">The record definition was not found.</exception>
        public IDynamicRecord CreateEmptyRecord(string recordName)
        {
            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException(RecordName.ParamEmptyOrNull, Params.ParamExceptionName);
            }

            return this[recordName].CreateDynamicRecord();
        }

        /// <summary>
        ///     Given the name of an Enumeration, return the schema containing information about this enumeration.
        /// </summary>
        /// <param name="name">Name of the structure</param>
        /// <returns>EnumerationDefinition attached to the given name</returns>
        internal EnumerationDefinition GetEnumerationDefinition(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(Params.Name);
            }

            var nameLowercase = name.ToLower();

            if (CommonEnumerations.ContainsKey(nameLowercase))
            {
                return CommonEnumerations[nameLowercase];
            }
            else
            {
                throw new PridanorException(ErrorMessages.DefinitionNotFound + name + ErrorMessages.DefinitionNotFoundSuffix);
            }

        }

        /// <summary>
        /// Load enumerations, structures, unions common to all ReceiverSchemas.
        /// </summary>
        private void LoadCommonDefinitions()
        {
            LoadCommonEnumerations();
            LoadCommonStructures();
            LoadCommonUnions();
        }

        /// <summary>
        /// Load definitions common to all ReceiverSchemas: enumerations.
        /// </summary>
        private void LoadCommonEnumerations()
        {
            CommonEnumerations.Clear();

            var commonEnumerationsXPath = SchemaNodeNames.CommonStructsXPath + "/" + SchemaNodeNames.EnumerationsNodeName;

            foreach (XmlNode enumDefinitionNode in _root.SelectSingleNode(commonEnumerationsXPath).ChildNodes)
            {
                EnumerationDefinition enumerationDefinition = EnumerationDefinition.Create(enumDefinitionNode);
                CommonEnumerations.Add(enumerationDefinition.Name.ToLower(CultureInfo.CurrentCulture), enumerationDefinition);
            }
        }

        /// <summary>
        /// Load definitions common to for all ReceiverSchemas: structures.
        /// </summary>
        private void LoadCommonStructures()
        {
            CommonStructures.Clear();

            var commonStructuresXPath = SchemaNodeNames.CommonStructsXPath + "/" + SchemaNodeNames.StructuresNodeName;

            foreach (XmlNode structureNode in _root.SelectSingleNode(commonStructuresXPath).ChildNodes)
            {
                try
                {
                    BasicStructureDefinition commonStructure = BasicStructureDefinition.CreateBasicStructureDefinition(structureNode, 0, 0, CommonEnumerations, CommonStructures, requiresNamespace: false);
                    CommonStructures.Add(commonStructure.Name.ToLower(CultureInfo.CurrentCulture), commonStructure);
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Load unions common to all ReceiverSchemas.
        /// </summary>
        private void LoadCommonUnions()
        {
            CommonUnions.Clear();

            var commonUnionXPath = SchemaNodeNames.CommonStructsXPath + "/Unions";

            foreach (XmlNode unionNode in _root.SelectSingleNode(commonUnionXPath).ChildNodes)
            {
                try
                {
                    BasicUnionDefinition unionStructure = BasicUnionDefinition.CreateBasicUnionDefinition(null, unionNode, CommonEnumerations, CommonStructures);
                    CommonUnions.Add(unionStructure.Name.ToLower(CultureInfo.CurrentCulture), unionStructure);
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Process enumerations, structures and record definitions found in the schema layout
        /// </summary>
        private void ReadSchemaLayout()
        {
            // load the enumerations, structures
            LoadCommonDefinitions();

            Dictionary<string, RecordDefinition> schemaRecordDefinitions = new Dictionary<string, RecordDefinition>();

            //load all records found 
            var recordDefinitionXPath = SchemaNodeNames.DatabaseStructsXPath;

            foreach (XmlNode recordDefinitionNode in _root.SelectSingleNode(recordDefinitionXPath).ChildNodes)
            {
                try
                {
                    RecordDefinition recordDefinition = RecordDefinition.CreateRecordDefinition(recordDefinitionNode, CommonEnumerations, CommonStructures, CommonUnions);
                    var hashKey = recordDefinition.Name.ToLower();
                    schemaRecordDefinitions.Add(hashKey, recordDefinition);
                }
                catch (PridanorException)
                {
                    throw;
                }
            }

            _recordDefinitions = schemaRecordDefinitions;

            XmlNode commandEnumerationsNode = _root.SelectSingleNode(SchemaNodeNames.CommandEnumerationsXPath);
            var commandEnumerations = new List<EnumerationDefinition>();

            foreach (XmlNode enumDefinitionNode in commandEnumerationsNode.ChildNodes)
            {
                commandEnumerations.Add(EnumerationDefinition.Create(enumDefinitionNode));
            }

            foreach (EnumerationDefinition enumDef in commandEnumerations)
            {
                var enumName = enumDef.Name.ToLower();
                if (!CommonEnumerations.ContainsKey(enumName))
                {
                    CommonEnumerations.Add(enumName, enumDef);
                }
            }

            //search for command structures
            XmlNode databaseStructuresNode = _root.SelectSingleNode(SchemaNodeNames.CommandStructsXPath);
            List<RecordDefinition> databaseStructs = new List<RecordDefinition>();

            foreach (XmlNode unionOrStructNode in databaseStructuresNode.ChildNodes)
            {
                RecordDefinition recordDefinition = RecordDefinition.CreateRecordDefinition(unionOrStructNode, CommonEnumerations, CommonStructures, CommonUnions);
                databaseStructs.Add(recordDefinition);
            }

            foreach (RecordDefinition databaseStruct in databaseStructs)
            {
                var structName = databaseStruct.Name.ToLower();
                if (!_recordDefinitions.ContainsKey(structName))
                {
                    _recordDefinitions.Add(structName, databaseStruct);
                }
            }
        }

        /// <summary>
        /// Retrieves the xml document.
        /// </summary>
        public XmlDocument ToXml()
        {
            return CachedReceiverSchemaXml;
        }

        private void DoLoadSchemaXml(XmlDocument document)
        {
            CachedReceiverSchemaXml = document;

            XmlNodeList rootNodeList = document.GetElementsByTagName(SchemaNodeNames.RootNodeName);
            if (rootNodeList.Count == 0)
            {
                throw new PridanorException(ErrorMessages.SchemaRootNotFound);
            }
            _root = rootNodeList[0];
            Version = new Version(ReceiverApiHelpers.GetXmlAttributeAsString(_root, SchemaNodeNames.VersionAttributeName, true));
            ID = ReceiverApiHelpers.GetXmlAttributeAsString(_root, SchemaNodeNames.SchemaIDAttributeName, true);

            try
            {
                ReadSchemaLayout();
            }
            catch (System.Exception)
            {
                throw;
            }
        }


        #endregion
        #region Public Methods

        /// <summary>
        ///     Create a dynamic record of this type of record populated with the payload contents.
        /// </summary>
        /// <param name="recordName">the record type that is to be created.</param>
        /// <param name="payload">the serialized form of the record type.</param>
        /// <returns>A new dynamic data record populated with the payload.</returns>
        public IDynamicRecord CreateRecordFromPayload(String recordName, byte[] payload)
        {
            return CreateRecordFromPayload(recordName, payload, 0);
        }

        /// <summary>
        ///     Create a dynamic record of this type of record populated with the payload contents.
        /// </summary>
        /// <param name="recordName">the record type that is to be created.</param>
        /// <param name="payload">the serialized form of the record type.</param>
        /// <param name="offset">The zero based inclusive offset to the start of the record in the payload.</param>
        /// <exception cref="PridanorException">An error occurred while reading the payload.  (e.g. overflow, etc.)</exception>
        public IDynamicRecord CreateRecordFromPayload(String recordName, byte[] payload, int offset)
        {
            if (!WellKnownRecordNames.IsWellKnownRecordName(recordName))
            {
                throw new PridanorException(ErrorMessages.DefinitionNotFound + recordName + ErrorMessages.DefinitionNotFoundSuffix);
            }

            return DynamicRecord.Create(this[recordName], payload, offset);
        }

        /// <summary>
        /// Return the RecordDefinition that matches
        /// </summary>
        internal RecordDefinition this[string recordName]
        {
            get
            {
                if (String.IsNullOrEmpty(recordName))
                    throw new ArgumentException(ErrorMessages.RecordNameEmptyOrNull, Params.ParamExceptionName);

                try
                {
                    return _recordDefinitions[recordName.ToLower()];
                }
                catch (Exception e)
                {
                    throw new PridanorException(ErrorMessages.RecordDefinitionNotFound + recordName + ErrorMessages.RecordDefinitionNotFoundSuffix, e);
                }
            }
        }

        /// <summary>
        ///     Returns true/false if the recordName has a matching record definition in the schema
        /// </summary>
        /// <param name="recordName">the name of the record definition</param>
        /// <returns>true/false if it exists</returns>
        public bool ContainsRecordDefinition(string recordName)
        {
            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException(ErrorMessages.RecordNameEmptyOrNull, Params.ParamExceptionName);
            }

            return _recordDefinitions.ContainsKey(recordName.ToLower());
        }

        #endregion
        #region  DynamicEnumeration Interface Methods

        public DynamicEnumeration CreateEnumeration(string enumerationName)
        {
            return GetEnumerationDefinition(enumerationName).CreateValue();
        }

        /// <summary>
        /// Create an enumeration by name and value
        /// </summary>
        public DynamicEnumeration CreateEnumeration(string enumerationName, int value)
        {
            return GetEnumerationDefinition(enumerationName).CreateValue(value);
        }

        /// <summary>
        /// Create an enumeration by name and value
        /// </summary>
        public DynamicEnumeration CreateEnumeration(string enumerationName, string value)
        {
            return GetEnumerationDefinition(enumerationName).CreateValue(value);
        }

        public string[] CreateEnumerationNames(string enumerationName)
        {
            return GetEnumerationDefinition(enumerationName).GetNames();
        }

        #endregion
    }
}
