using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A condition that specifies the matching criteria when searching a database.
    /// </summary>
    public abstract class SearchCondition
    {
        /// <summary>
        /// Gets or sets whether the <see cref="SearchCondition"/> is negated.
        /// </summary>
        public bool IsNegated { get; set; } = false;

        /// <summary>
        /// Converts this <see cref="SearchCondition"/> into it's XML representation.
        /// </summary>
        /// <returns>An <see cref="XmlElement"/> that represents this <see cref="SearchCondition"/>.</returns>
        public abstract XmlElement ToXml();

        /// <summary>
        /// Converts this <see cref="SearchCondition"/> into it's XML representation.
        /// </summary>
        /// <param name="ownerDocument">The <see cref="XmlDocument"/> that will own the <see cref="XmlElement"/>.</param>
        /// <returns>An <see cref="XmlElement"/> that represents this <see cref="SearchCondition"/>.</returns>
        public abstract XmlElement ToXml(XmlDocument ownerDocument);

        /// <summary>
        /// Returns a <see cref="List{ConditionPredicate}"/> containing the predicates that form this condition.
        /// </summary>
        public abstract List<ConditionPredicate> Predicates();

        /// <summary>
        /// Negates the condition.
        /// </summary>
        /// <returns>This instance.</returns>
        public SearchCondition Negate()
        {
            this.IsNegated = !this.IsNegated;
            return this;
        }
    }

    /// <summary>
    /// A search condition expression that can be evaluated.
    /// </summary>
    public class ConditionExpression : SearchCondition
    {
        /// <summary>
        /// The name of the XML tag corresponding to an <see cref="ConditionExpression"/>.
        /// </summary>
        public const string Tag = "ConditionExpression";

        /// <summary>
        /// Gets the left condition.
        /// </summary>
        public SearchCondition LeftCondition { get; private set; }

        /// <summary>
        /// Gets or sets the operator for the condition.
        /// </summary>
        public ExpressionOperator Operator { get; set; }

        /// <summary>
        /// Gets the right condition.
        /// </summary>
        public SearchCondition RightCondition { get; set; }

        /// <summary>
        /// Gets whether the <see cref="ConditionExpression"/> has a right condition.
        /// </summary>
        public bool HasRightCondition
        {
            get { return this.Operator != ExpressionOperator.Unknown && this.RightCondition != null; }
        }

        /// <summary>
        /// Constructs a new <see cref="ConditionExpression"/> for a left condition.
        /// </summary>
        /// <param name="leftCondition">The <see cref="SearchCondition"/> forming the left condition.</param>
        /// <param name="op">The <see cref="ExpressionOperator"/> to evaluate the expression.</param>
        /// <param name="rightCondition">The <see cref="SearchCondition"/> forming the right condition.</param>
        public ConditionExpression(SearchCondition leftCondition,
            ExpressionOperator op = ExpressionOperator.Unknown, SearchCondition rightCondition = null)
        {
            if (leftCondition == null)
                throw new ArgumentNullException("leftCondition", "Expression must start with a condition.");
            if (op != ExpressionOperator.Unknown && rightCondition == null)
                throw new ArgumentNullException("rightCondition",
                    "If an operator is provided, a right condition must be specified.");
            if (op == ExpressionOperator.Unknown && rightCondition != null)
                throw new ArgumentException("If a right condition is provided, an operator must be specified.",
                    "rightCondition");
            this.LeftCondition = leftCondition;
            this.Operator = op;
            this.RightCondition = rightCondition;
        }

        /// <summary>
        /// Constructs a new <see cref="ConditionExpression"/> from a <see cref="XmlElement"/>.
        /// </summary>
        /// <param name="fromXml">The <see cref="XmlElement"/> to use to construct this instance.</param>
        public ConditionExpression(XmlElement fromXml)
        {
            if (fromXml == null)
                throw new ArgumentNullException("fromXml");
            if (fromXml.Name != Tag)
                throw new ArgumentException("Expected " + Tag + " XML element.", "fromXml");
            var xml = new XObject(fromXml);
            if (xml.HasAttribute(XmlNames.NotAttribute))
                this.IsNegated = xml.GetAttribute<bool>(XmlNames.NotAttribute);
            if (!fromXml.HasChildNodes)
                return;
            XmlElement lc = fromXml.ChildNodes[0] as XmlElement;
            if (lc != null)
            {
                if (lc.Name == ConditionPredicate.Tag)
                    this.LeftCondition = new ConditionPredicate(lc);
                else if (lc.Name == Tag)
                    this.LeftCondition = new ConditionExpression(lc);
            }
            if (fromXml.ChildNodes.Count != 2)
                return;
            this.Operator = xml.GetAttributeAsEnum<ExpressionOperator>(XmlNames.ExpressionOperatorAttribute);
            XmlElement rc = fromXml.ChildNodes[1] as XmlElement;
            if (rc == null)
                return;
            if (rc.Name == ConditionPredicate.Tag)
                this.RightCondition = new ConditionPredicate(rc);
            else if (rc.Name == ConditionExpression.Tag)
                this.RightCondition = new ConditionExpression(rc);
        }

        /// <summary>
        /// Returns text equivalent of the <see cref="ConditionExpression"/>.
        /// </summary>
        public override string ToString()
        {
            var negated = string.Empty;
            if (this.IsNegated)
                negated = "NOT ";
            var result = string.Empty;
            if (this.LeftCondition == null)
                return result;
            if (!this.HasRightCondition)
                return string.Format("{0}{1}", negated, this.LeftCondition.ToString());
            var op = MapExpressionOperatorToSql(this.Operator);
            return string.Format("{0}({1} {2} {3})", negated, this.LeftCondition.ToString(), op,
                this.RightCondition.ToString());
        }

        /// <summary>
        /// Returns a string used to represent an <see cref="ExpressionOperator"/> as SQL.
        /// </summary>
        /// <param name="op">The <see cref="ExpressionOperator"/> to map.</param>
        /// <returns>The SQL keyword for the operator.</returns>
        public static string MapExpressionOperatorToSql(ExpressionOperator op)
        {
            string action = string.Empty;
            switch (op)
            {
                case ExpressionOperator.And:
                    action = "AND";
                    break;
                case ExpressionOperator.Or:
                    action = "OR";
                    break;
                case ExpressionOperator.Unknown:
                    throw new ArgumentOutOfRangeException();
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return action;
        }

        /// <summary>
        /// Converts this <see cref="ConditionExpression"/> into it's XML representation.
        /// </summary>
        /// <returns>An <see cref="XmlElement"/> that represents this <see cref="ConditionExpression"/>.</returns>
        public override XmlElement ToXml()
        {
            return this.ToXml(new XmlDocument());
        }

        /// <summary>
        /// Converts this <see cref="ConditionExpression"/> into it's XML representation.
        /// </summary>
        /// <param name="ownerDocument">The <see cref="XmlDocument"/> that will own the <see cref="XmlElement"/>.</param>
        /// <returns>An <see cref="XmlElement"/> that represents this <see cref="ConditionExpression"/>.</returns>
        public override XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject xml = new XObject(Tag, ownerDocument);
            if (this.IsNegated)
                xml.SetAttribute(XmlNames.NotAttribute, this.IsNegated);
            if (LeftCondition != null)
            {
                XObject lc = new XObject(this.LeftCondition.ToXml(ownerDocument));
                xml.AppendChild(lc);
            }
            if (this.HasRightCondition)
            {
                xml.SetAttribute(XmlNames.ExpressionOperatorAttribute, this.Operator.ToString());
                XObject rc = new XObject(this.RightCondition.ToXml(ownerDocument));
                xml.AppendChild(rc);
            }
            return xml.Element;
        }

        /// <summary>
        /// Returns a <see cref="List{ConditionPredicate}"/> containing the predicates that form this condition.
        /// </summary>
        public override List<ConditionPredicate> Predicates()
        {
            var result = new List<ConditionPredicate>();
            if (this.LeftCondition != null)
            {
                result.AddRange(this.LeftCondition.Predicates());
                if (this.HasRightCondition)
                    result.AddRange(this.RightCondition.Predicates());
            }
            return result;
        }
    }
}
