/*
 * Logical operators for joining conditions, with Unknown as the zero default.
 */
using System.Diagnostics.CodeAnalysis;

namespace Pridanor.Common.Data
{
  [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Int")]
  public enum ExpressionOperator
  {
    Unknown,
    And,
    Or,
  }
}
