using System;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Extended metadata used to configure how fields are serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldMetadataAttribute : Attribute
    {
        #region Properties

        /// <summary>
        /// Gets the behavior of the associated field during serialization.
        /// </summary>
        internal FieldBehavior Behavior { get; private set; }

        /// <summary>
        /// Gets an optional argument that can be specified during field serialization or parsing.
        /// </summary>
        internal object OptionalArgument1 { get; private set; }

        /// <summary>
        /// Gets an optional argument that can be specified during field serialization or parsing.
        /// </summary>
        internal object OptionalArgument2 { get; private set; }

        /// <summary>
        /// Gets an optional argument that can be specified during field serialization or parsing.
        /// </summary>
        internal object OptionalArgument3 { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new <see cref="FieldMetadataAttribute"/> without optional arguments.
        /// </summary>
        /// <param name="behavior">The <see cref="FieldBehavior"/> used when serializing the field.</param>
        public FieldMetadataAttribute(FieldBehavior behavior)
        {
            this.Behavior = behavior;
            this.OptionalArgument1 = null;
            this.OptionalArgument2 = null;
            this.OptionalArgument3 = null;
        }

        /// <summary>
        /// Instantiates a new <see cref="FieldMetadataAttribute"/>.
        /// </summary>
        /// <param name="behavior">Indicates the <see cref="FieldBehavior"/> used when 
        /// serializing the field.</param>
        /// <param name="optionalArgument1">An optional custom data argument for type serialization.</param>
        public FieldMetadataAttribute(FieldBehavior behavior, object optionalArgument1)
        {
            this.Behavior = behavior;
            this.OptionalArgument1 = optionalArgument1;
            this.OptionalArgument2 = null;
            this.OptionalArgument3 = null;
        }

        /// <summary>
        /// Instantiates a new <see cref="FieldMetadataAttribute"/>.
        /// </summary>
        /// <param name="behavior">Indicates the <see cref="FieldBehavior"/> used when 
        /// serializing the field.</param>
        /// <param name="optionalArgument1">An optional custom data argument for type serialization.</param>
        /// <param name="optionalArgument2">An optional custom data argument for type serialization.</param>
        public FieldMetadataAttribute(FieldBehavior behavior, object optionalArgument1,
            object optionalArgument2)
        {
            this.Behavior = behavior;
            this.OptionalArgument1 = optionalArgument1;
            this.OptionalArgument2 = optionalArgument2;
            this.OptionalArgument3 = null;
        }

        /// <summary>
        /// Instantiates a new <see cref="FieldMetadataAttribute"/>.
        /// </summary>
        /// <param name="behavior">Indicates the <see cref="FieldBehavior"/> used when 
        /// serializing the field.</param>
        /// <param name="optionalArgument1">An optional custom data argument for type serialization.</param>
        /// <param name="optionalArgument2">An optional custom data argument for type serialization.</param>
        /// <param name="optionalArgument3">An optional custom data argument for type serialization.</param>
        public FieldMetadataAttribute(FieldBehavior behavior, object optionalArgument1,
            object optionalArgument2, object optionalArgument3)
        {
            this.Behavior = behavior;
            this.OptionalArgument1 = optionalArgument1;
            this.OptionalArgument2 = optionalArgument2;
            this.OptionalArgument3 = optionalArgument3;
        }

        #endregion
    }
}
