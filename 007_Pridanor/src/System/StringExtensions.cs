/*
 * String checks in the System namespace that treat null and whitespace-only text alike, with a
 * throwing variant that names the argument from a lambda.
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

            // Trim removes leading and trailing Unicode whitespace, so a string of only spaces and
            // tabs counts as empty.
            return str.Trim().Count() == 0;
        }

        public static void IfNotNullOrWhiteSpaceThenRun(this string str, Action actionToRun)
        {
            if (!IsNullOrWhiteSpace(str))
            {
                // The action is checked and run only when the string has visible content.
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
                    variableName = ((MemberExpression)variableExpression.Body).Member.Name;
                }

                if (variableName != null)
                {
                    // A non-null, whitespace-only string also gets ArgumentNullException when a
                    // name is available.
                    throw new ArgumentNullException(variableName);
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }
    }
}
