/*
 * Upper-bound comparisons for a range, either strict or inclusive of the limit.
 */
namespace Pridanor.Common.Data
{
  public enum MaxRangeOperator
  {
    LessThan,
    LessThanOrEqual,
  }
}
