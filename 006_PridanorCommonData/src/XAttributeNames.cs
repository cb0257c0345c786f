/*
 * Attribute-name strings for search-condition XML, split over two static classes; both
 * XAttributeNames.NotCondition and XmlNames.NotAttribute hold the same "Not" name.
 */
namespace Pridanor.Common.Data
{
    /// <summary>
    /// Attribute names of the search-condition XML.
    /// </summary>
    public static class XAttributeNames
    {
        public const string ElementName = "ElementName";
        public const string Operator = "Operator";
        public const string NotCondition = "Not";
        public const string ValueType = "ValueType";
    }

    public static class XmlNames
    {
        public const string NotAttribute = "Not";
        public const string ExpressionOperatorAttribute = "ExpressionOperator";
    }
}
