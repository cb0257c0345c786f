/*
 * String checks used for argument validation across the code; a string of only whitespace counts
 * the same as null.
 */
using System.Linq;
using System.Linq.Expressions;

namespace System
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string str)
        {
            if (str == null)
                return true;

            // Trim strips Unicode whitespace, so "  \t" counts as blank.
            if (str.Trim().Count() == 0)
                return true;

            return false;
        }

        public static void IfNotNullOrWhiteSpaceThenRun(this string str, Action actionToRun)
        {
            if (str != null)
            {
                actionToRun.ThrowOnNull(() => actionToRun);
                actionToRun();
            }
        }
        
        public static void ThrowOnNullOrWhiteSpace<T>(this string str, Expression<Func<T>> variableExpression = null)
        {
            if (IsNullOrWhiteSpace(str))
            {
                string variableName = null;
                if (variableExpression != null)
                {
                    // Same rule as ThrowOnNull: the lambda must name a variable or member, or this
                    // cast fails.
                    variableName = ((MemberExpression)variableExpression.Body).Member.Name;
                }

                if (variableName != null)
                {
                    // Empty and whitespace-only strings also raise ArgumentNullException when a
                    // name is given, not just null.
                    throw new ArgumentNullException(variableName);
                }

                throw new ArgumentException();
            }
        }
    }
}
