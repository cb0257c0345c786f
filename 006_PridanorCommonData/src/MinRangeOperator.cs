/*
 * Lower-bound comparisons for a range, either strict or inclusive of the limit.
 */
namespace Pridanor.Common.Data
{
  public enum MinRangeOperator
  {
    GreaterThan,
    GreaterThanOrEqual,
  }
}
