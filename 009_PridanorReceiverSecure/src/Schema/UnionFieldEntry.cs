/*
 * Describes one member of a union definition: the field it holds and the condition under which
 * that field applies. When the parent union has a dependent field, the condition is this entry's
 * DependentValue compared with that field's value. Otherwise the fixed Active flag decides.
 * Describe renders the entry as schema text, while GetFormattedDependentValue and IsActive read
 * the selector from a live record. All state is set once by a constructor and has private setters.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Pridanor.Receiver.Secure.Schema
{
    [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "API" )]
    internal class UnionFieldEntry : INamedElement, IDescribable
    {
        /// <summary>
        /// Sentinel that the second constructor stores when no selector value is supplied.
        /// </summary>
        internal const int NoDepenentValue = -1;

        private IStructureElement field;

        internal IStructureElement Field
        {
            get
            {
                return field;
            }
            private set
            {
                field = value;
            }
        }

        private int dependentValue;

        internal int DependentValue
        {
            get
            {
                return dependentValue;
            }
            private set
            {
                dependentValue = value;
            }
        }

        private bool active;

        internal bool Active
        {
            get
            {
                return active;
            }

            private set
            {
                active = value;
            }
        }

        /// <summary>
        /// Name, HasName and IsSameName all delegate to Field, so they need a non-null Field.
        /// </summary>
        public string Name
        {
            get
            {
                return Field.Name;
            }
        }

        public bool HasName
        {
            get
            {
                return Field.HasName;
            }
        }

        private BasicUnionDefinition parent;

        internal BasicUnionDefinition Parent
        {
            get
            {
                return parent;
            }
            private set
            {
                parent = value;
            }
        }

        /// <summary>
        /// Entries carry no comment of their own, so this is always empty.
        /// </summary>
        public string Comment
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a condition string first, then the field text, so the condition appears after the
        /// field name or structure header.
        /// </summary>
        public string Describe( int indentationLevel = 0 )
        {
            var parentUnion = Parent;

            string result = string.Empty;
            string condition;
            string dependentDescription;
            BasicStructureDefinition structureDefinition;

            if( Parent.HasDependentField )
            {
                int elementIndex;
                // The selector is looked up by name in the parent structure. The cast yields null
                // if the element is missing or is not an enumeration, and the raw number is then
                // printed instead.
                var dependentElement = ((StructureElementBase)parentUnion.ParentStructure).FindNamedElement( parentUnion.DependentField, out elementIndex, false ) as EnumerationDefinition;
                if( dependentElement == null )
                {
                    dependentDescription = string.Format( CultureInfo.InvariantCulture, "[{0}]", DependentValue );
                }
                else
                {
                    var @enum = dependentElement.CreateValue( DependentValue );
                    dependentDescription = string.Format( CultureInfo.InvariantCulture, "[{0} ({1})]", @enum, @enum.ToInt32() );
                }

                // dependentDescription already has brackets, so they nest. For structure Msg,
                // selector Type and a non-enum value 3, the result is "Msg.Type[[3]]".
                condition = parentUnion.ParentStructure.Name + "." + parentUnion.DependentField + "[" + dependentDescription + "]";
            }
            else if( Active )
            {
                condition = "(valid)";
            }
            else
            {
                condition = "(invalid)";
            }

            // Structure-typed members get a header line and then their own description one
            // indentation level deeper. Other members fit on one line.
            structureDefinition = Field as BasicStructureDefinition;
            if( structureDefinition != null )
            {
                string arraySpecifier = structureDefinition.GetArraySpecifier();
                result += ReceiverApiHelpers.IndentText( structureDefinition.Name + " {" + arraySpecifier + " | " + condition, indentationLevel );
                // The closing line is added only when the structure has a non-empty array
                // specifier.
                if( arraySpecifier.Length != 0 )
                {
                    result += ReceiverApiHelpers.IndentText( "}" + structureDefinition.Name + "." + Environment.NewLine, indentationLevel );
                }

                result = result + Environment.NewLine + structureDefinition.Describe( indentationLevel + 1 );
            }
            else
            {
                // Only this branch checks for null, because a null Field also makes
                // structureDefinition null and lands here.
                if( Field == null )
                {
                    throw new PridanorException( "Union with no dependent field and no name is invalid" );
                }

                result += ReceiverApiHelpers.IndentText( Field.Name + " " + Field.Describe( 0 ) + " " + condition, indentationLevel );
            }

            return result;
        }

        /// <summary>
        /// Formats this entry's selector value using the record's selector field. If that field is
        /// a DynamicEnumeration, DependentValue is assigned to the returned object and its
        /// formatted text is used. Otherwise the result is the plain number in brackets.
        /// </summary>
        public string GetFormattedDependentValue( IDynamicRecord parentRecord )
        {
            string result;

            var item = parentRecord.GetFieldValue( Parent.DependentField ) as DynamicEnumeration;
            if( item == null )
            {
                result = string.Format( CultureInfo.InvariantCulture, "[{0}]", DependentValue );
            }
            else
            {
                item.Value = DependentValue;
                result = item.FormattedValue;
            }

            return result;
        }

        /// <summary>
        /// Used for unions whose active member is chosen by a dependent field value.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors" )]
        internal UnionFieldEntry( BasicUnionDefinition parent, IStructureElement field, int dependentValue, bool active )
            : base()
        {
            Field = field;
            DependentValue = dependentValue;
            Active = active;
            Parent = parent;
        }

        /// <summary>
        /// Used when there is no selector value; DependentValue becomes the -1 sentinel.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors" )]
        internal UnionFieldEntry( BasicUnionDefinition parent, IStructureElement field, bool active )
            : base()
        {
            Field = field;
            DependentValue = NoDepenentValue;
            Active = active;
            Parent = parent;
        }

        public bool IsSameName( string caseInsensitiveName )
        {
            return Field.IsSameName( caseInsensitiveName );
        }

        /// <summary>
        /// Decides whether this member applies to the given record.
        /// </summary>
        internal bool IsActive( IDynamicRecord parentRecord )
        {
            if( !Parent.HasDependentField )
            {
                return Active;
            }
            else
            {
                // Enumeration values compare through ToInt32 and other values through
                // Convert.ToInt32. A selector holding 2 activates only the entry whose
                // DependentValue is 2.
                object item = parentRecord.GetFieldValue( Parent.DependentField );
                var @enum = item as DynamicEnumeration;
                var value = ( @enum == null ) ? Convert.ToInt32( item ) : @enum.ToInt32();
                return DependentValue == value;
            }
        }
    }
}
