/*
 * Holds one comparison of a named field against a value, built either from arguments or from an
 * XML element and written back to XML. Both constructors fill in a missing ValueName with
 * FieldName and a missing ValueType with string. The argument constructor also infers the type
 * from a non-null value. ToXml writes the type name that the XML constructor later resolves with
 * Type.GetType before it converts the stored value. ToString shows the operator in SQL form
 * through MapConditionOperatorToSql, while ToStringWithValue shows the enum name and the actual
 * value.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    // ==========================================================================
    //  Represents a Predicate (left_side, condition_operator, right_side) grouping
    //  used in a trigger or when filtering a field selection for a data set record.
    //
    //  EXAMPLE:
    //
    //      TotalBuyAmount > 1,200,000
    //
    //  Which can be expressed as a triad of ($TotalBuyAmount$, 
    //  ConditionalOperator.GreaterThan, 1200000)
    //
    // --------------------------------------------------------------------------
    public class ConditionPredicate : SearchCondition
    {
        public const string Tag = "ConditionPredicate";

        // ----------------------------------------------------------------------
        //  Properties
        // ----------------------------------------------------------------------
        public string             FieldName   { get; set; }
        public ConditionalOperator Operator   { get; set; }
        public string             ValueName   { get; set; }
        public object             Value       { get; set; }
        public Type               ValueType   { get; set; }

        
        /// <summary>
        /// Rejects an empty field name or the Unknown operator with ArgumentException. For example,
        /// ("TotalBuyAmount", GreaterThan, 1200000) ends with ValueName "TotalBuyAmount" and
        /// ValueType Int32.
        /// </summary>
        public ConditionPredicate(string fieldName, ConditionalOperator op, object value = null, string valueName = null, Type valueType = null)
        {
            // Check for validity of data values
            if (fieldName.IsNullOrEmpty()) throw new ArgumentException(Strings.Language.EmptyFieldName, "fieldName"); 
                                           
            if (op == ConditionalOperator.Unknown) throw new ArgumentException(Strings.Language.UnknownOperator, "op");
            
            // Let's Build!
            FieldName = fieldName;
            Operator  = op;
            Value     = value;
            ValueName = valueName;
            ValueType = valueType;
            
            // Reasonable Assumption?
            if (ValueName.IsNullOrEmpty()) ValueName = FieldName;
            
            // Well I could be more restrictive, but why?
            if (ValueType == null && Value != null)
            {
                // A caller-supplied ValueType wins over the value's runtime type, which is used
                // only when no type was given.
                ValueType = Value.GetType();
            }
            // Reasonable Assumption?
            else if (ValueType == null)
            {
                // With neither a value nor a type, the predicate is typed as string.
                ValueType = typeof (string);
            }
        }
        
        
        public ConditionPredicate(XmlElement fromXml)
        {
            if (fromXml == null)
                throw new ArgumentNullException("fromXml");
            
            // The element name must match Tag exactly, so a differently named element is refused
            // before any attribute is read.
            if (fromXml.Name != Tag)
                throw new ArgumentException(Strings.Language.InvalidXmlException, "fromXml");
            
            // Looks alright, let's start constructing.
            var xml = new XObject(fromXml);
            string valueTypeName = null;
            
            // Most these should have values of some kind
            FieldName = xml.GetAttribute<string>(XAttributeNames.ElementName);
            
            Operator = xml.GetAttributeAsEnum<ConditionalOperator>(XAttributeNames.Operator);
            
            // Both the NotCondition and ValueName attributes are optional, and when one is absent
            // the matching property is left unchanged.
            if (xml.HasAttribute(XAttributeNames.NotCondition))
                  IsNegated = xml.GetAttribute<bool>(XAttributeNames.NotCondition);
            
            if (xml.HasAttribute("ValueName"))
                  ValueName = xml.GetAttribute<string>("ValueName");
            
            if (xml.HasAttribute(XAttributeNames.ValueType))
                  valueTypeName = xml.GetAttribute<string>(XAttributeNames.ValueType);
            
            if (ValueName.IsNullOrEmpty()) ValueName = FieldName;
            
            // Type.GetType returns null for a name it cannot resolve, so such a name falls through
            // to the string default below.
            if (valueTypeName.IsNotNullOrEmpty())
                  ValueType = Type.GetType(valueTypeName);
            
            if (ValueType == null) ValueType = typeof (string);
            
            // Value is read last because its conversion depends on the ValueType settled above.
            if (xml.HasAttribute("Value"))
                  Value = xml.GetAttribute("Value", ValueType);
        }
        
        
        public override string ToString()
        {
            var mappedOperator = MapConditionOperatorToSql(Operator);
            var keyword = IsNegated ? "NOT" : "";
            // When the predicate is not negated the keyword is empty, so the text starts with a
            // space. For example, " [TotalBuyAmount] > (TotalBuyAmount)" shows ValueName, not the
            // value.
            var display = String.Format("{0} [{1}] {2} ({3})", keyword, FieldName, mappedOperator, ValueName);
            return display;
        }
        
        
        public string ToStringWithValue()
        {
            var operatr = Operator.ToString();
            var keyword = IsNegated ? "NOT" : "";
            var value = (Value == null) ? "" : Value.ToString();
            // For example, a negated predicate gives "NOT [TotalBuyAmount] GreaterThan (1200000)",
            // which uses the enum name rather than the SQL symbol.
            var display = String.Format("{0} [{1}] {2} ({3})", keyword, FieldName, operatr, value);
            return display;
        }
        
        
        public override XmlElement ToXml()
        {
            // The element is owned by a fresh XmlDocument, so callers that insert it into another
            // document must import it or use the overload that takes an owner.
            return ToXml(new XmlDocument());
        }
        
        
        public override XmlElement ToXml(XmlDocument ownerDocument)
        {
            var xml = new XObject(Tag, ownerDocument);
            
            xml.SetAttribute(XAttributeNames.ElementName, FieldName);
            xml.SetAttribute(XAttributeNames.Operator, Operator.ToString());
            xml.SetAttribute("ValueName", ValueName);
            xml.SetAttribute(XAttributeNames.ValueType, ValueType.ToString());
            
            // A null Value writes no attribute, and reading such XML back leaves Value null.
            if (Value != null)
                xml.SetAttribute("Value", Value, ValueType);
            
            // NotCondition is written only when it is true, which matches the XML constructor
            // treating a missing attribute as not negated.
            if (IsNegated) xml.SetAttribute(XAttributeNames.NotCondition, IsNegated);
            return xml.Element;
        }


        // ----------------------------------------------------------------------
        //  Maps a conditional operator to its SQL comparison syntax.
        // ---------------------------------------------------------------------
        public static string MapConditionOperatorToSql(ConditionalOperator op)
        {
            string oper = string.Empty;
            switch (op)
            {
                case ConditionalOperator.LessThan:          { oper = "<";  } break;
                case ConditionalOperator.GreaterThan:       { oper = ">";  } break;
                case ConditionalOperator.GreaterThanOrEqual:{ oper = ">="; } break;
                case ConditionalOperator.LessThanOrEqual:   { oper = "<="; } break;
                case ConditionalOperator.NotEqual:          { oper = "<>"; } break;
                case ConditionalOperator.Like:              { oper = "LIKE"; } break;
                case ConditionalOperator.NotLike:           { oper = "NOT LIKE"; } break;
                case ConditionalOperator.Equals:            { oper = "="; } break;
                // The XML constructor does not reject Unknown, so a predicate read with that
                // operator throws here when ToString is called.
                case ConditionalOperator.Unknown:           { throw new ArgumentOutOfRangeException(); }
                default: 
                    throw new ArgumentOutOfRangeException();
            }
            return oper;
        }
        
        
        // ----------------------------------------------------------------------
        //  A "predicate" is a single fragment of a bigger condition for
        //  some kind of selection criteria.
        // ----------------------------------------------------------------------
        public override List<ConditionPredicate> Predicates()
        {
            var preds = new List<ConditionPredicate>();
            // The list is empty only when ValueName is null or empty. After construction that
            // needs an empty field name read from XML or a later property change.
            if (ValueName.IsNotNullOrEmpty()) preds.Add(this);
            
            return preds;
        }
    }
}
