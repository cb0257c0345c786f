using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Pridanor.Receiver.Secure.Schema
{
    /// <summary>
    /// Base class for all structure elements.
    /// </summary>
    /// <remarks>
    /// This class is derived from <see cref="IStructureElement"/> as an implementation
    /// convenience for the library itself.
    /// </remarks>
    public abstract class StructureElementBase : IStructureElement
    {
        internal const string FieldTypeAttributeName = "Type";
        private readonly string comment;
        private int byteLength;
        private int offset;
        private int index;
        private string name;
        private int[] dimensions;
        protected bool unionElement;

        /// <summary>
        /// Retrieves a human friendly xml representation of the <see cref="IStructureElement"/> (and its sub structures).
        /// </summary>
        /// <param name="indentationLevel">
        /// The indentation level to use. This value can be increased as needed by the using
        /// client code. A minimum value is assumed to be 0.
        /// </param>
        /// <returns>human readble xml representation of the <see cref="IStructureElement"/>.</returns>
        public abstract string Describe(int indentationLevel = 0);

        /// <summary>
        /// Returns the names of the sub elements of this structure's field. For example, for an enum, this will return
        /// a list of possible value names. For an event, the list will contain types of events.
        /// </summary>
        /// <returns>
        /// An array of <see cref="string"/> if this structure's field has any sub values. Otherwise, will return
        /// <see cref="string.Empty"/> array.
        /// </returns>
        public abstract string[] GetSubNames();

        /// <summary>
        /// Retrieves a list of child subfields of this element. For example, if this
        /// <see cref="IStructureElement"/> instance represents a structure, then this method will return all the child
        /// fields of the structure field. If this instance represents, say, a string, then the method will return
        /// an empty array.
        /// </summary>
        /// <returns>An array of <see cref="INamedElement"/> if the instance has children; otherwise <see cref="string.Empty"/> array.</returns>
        public abstract INamedElement[] GetChildFields();

        /// <summary>
        /// Gets the kind of field this structure element represents.
        /// </summary>
        public abstract FieldKind FieldKind { get; }

        internal abstract INamedElement FindNamedElement(string name, out int offset, bool traverse);

        /// <summary>
        /// Gets the name of the structure's field.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return name;
            }
            protected set
            {
                name = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the structure has a name.
        /// </summary>
        public bool HasName { get { return !string.IsNullOrEmpty(Name); } }

        /// <summary>
        /// Indicates whether this element's name is the same as the <paramref name="otherName"/>.
        /// The check is case insensitive.
        /// </summary>
        /// <param name="otherName">The other name to compare against.</param>
        /// <returns>True if names are same, false otherwise</returns>
        public bool IsSameName(string otherName)
        {
            return String.Compare(this.Name, otherName, true, CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>
        /// Gets the comment on the structure element, if any.
        /// </summary>
        public virtual string Comment => comment;

        /// <summary>
        /// Retrieves the array specifier (if this element is an array) like [8][4][2].
        /// </summary>
        /// <returns> The array spec; returns <see cref="string.Empty"/> if this element is
        /// not an array.
        /// </returns>
        internal string GetArraySpecifier()
        {
            string result = string.Empty;
            if (IsArray)
            {
                foreach (var arrayDimension in Dimensions)
                {
                    result += string.Format("[{0}]", arrayDimension);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets or set the byte length of the elements in the structure.
        /// </summary>
        public int ByteLength
        {
            get
            {
                return byteLength;
            }
            protected set
            {
                byteLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the start byte offset of this element in the parent structure's memory.
        /// </summary>
        public int Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }

        /// <summary>
        /// Gets or sets the 0 based index of this element with int the parent structure's collection of elements.
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        /// <summary>
        /// Indicates whether the element is an array.
        /// </summary>
        public bool IsArray { get { return Dimensions.Length > 0; } }

        /// <summary>
        /// Gets the array dimensions of this element, if any. If this element is
        /// not an array, the array length is zero.
        /// </summary>
        public int[] Dimensions
        {
            get
            {
                return dimensions;
            }
            protected set
            {
                dimensions = value;
            }
        }

        /// <summary>
        /// Returns whether the <see cref="GetSubNames"/> would yield
        /// a non empty array of strings.
        /// </summary>
        public bool HasSubNames
        {
            get
            {
                var subNames = GetSubNames();
                return subNames is null ? false : subNames.Length > 0;
            }
        }

        /// <summary>
        /// Indicates whether this instance is part of a union.
        /// </summary>
        public bool IsPartOfAUnion
        {
            get
            {
                return unionElement;
            }
        }

        /// <summary>
        /// Indicates whether this element has sub elements.This is similar to <see cref="HasSubNames"/>,
        /// except that this is for named elements (like structures, arrays).
        /// This property uses <see cref="GetChildFields"/> to determine the answer.
        /// </summary>
        public bool HasChildFields
        {
            get 
            {
                var fields = GetChildFields();
                return fields is null ? false : fields.Length != 0;
            }
        }


        internal static int[] GetArrayDimentions(string arrayDimentionSpecifier)
        {
            if (string.IsNullOrEmpty(arrayDimentionSpecifier))
            {
                return Array.Empty<int>();
            }

            int firstBracketPosition = arrayDimentionSpecifier.IndexOf('[');
            if (firstBracketPosition == -1)
            {
                return Array.Empty<int>();
            }

            arrayDimentionSpecifier = arrayDimentionSpecifier.Substring(firstBracketPosition);
            List<int> results = new List<int>();
            string value = arrayDimentionSpecifier;
            while (value.Length > 0)
            {
                if (value.First() == '[')
                {
                    var endIndex = value.IndexOf(']');
                    if (endIndex == -1)
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, SR.InvalidArrayDimension + arrayDimentionSpecifier);
                    }
                    var sizeString = value.Substring(1, endIndex - 1);
                    try
                    {
                        var lengthValue = int.Parse(sizeString, NumberStyles.Integer, CultureInfo.InvariantCulture);
                        results.Add(lengthValue);
                    }
                    catch (Exception ex)
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, SR.InvalidArrayDimension + arrayDimentionSpecifier, ex);
                    }

                    value = value.Substring(endIndex + 1);
                }
                else
                {
                    break;
                }
            }
            return results.ToArray();
        }

        protected StructureElementBase()
        {
            comment = string.Empty;
            dimensions = System.Array.Empty<int>();
        }

        protected StructureElementBase(string name, int byteLength, int offset, int index, bool isPartOfUnion)
            : this()
        {
            this.name = name;
            this.byteLength = byteLength;
            this.offset = offset;
            this.index = index;
            unionElement = isPartOfUnion;
        }
    }
}
