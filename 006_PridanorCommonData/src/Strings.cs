/*
 * Constant message texts for the search-condition code, nested under Language, that describe three
 * rejected inputs: an empty field name, an Unknown operator, and XML that is not a valid
 * condition.
 */
namespace Pridanor.Common.Data
{
    /// <summary>
    /// Messages of the search-condition classes.
    /// </summary>
    internal static class Strings
    {
        internal static class Language
        {
            internal const string EmptyFieldName = "The field name must not be empty.";
            internal const string UnknownOperator = "The operator must not be Unknown.";
            internal const string InvalidXmlException = "The XML is not a valid condition.";
        }
    }
}
