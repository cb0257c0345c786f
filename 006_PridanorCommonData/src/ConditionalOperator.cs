/*
 * Comparison operators for building conditions, with Unknown as the zero default; the rest cover
 * equality, ordering, inequality and pattern matching through Like and NotLike.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Pridanor.Common.Data
{
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Double")]
    public enum ConditionalOperator
    {
        Unknown,
        Equals,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,
        NotEqual,
        Like,
        NotLike,
    }
}
