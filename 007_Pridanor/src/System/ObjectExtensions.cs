/*
 * Null-check helpers declared in the System namespace, so they apply to any object wherever System
 * is imported. ThrowOnNull takes the parameter name from a lambda such as () => value.
 */
using System.Linq.Expressions;

namespace System
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object obj)
        {
            return obj == null;
        }

        public static bool IsNotNull(this object obj)
        {
            return obj != null;
        }

        public static void IfNotNullThenRun<T>(this object obj, Action<T> actionToRun)
        {
            if (obj != null)
            {
                actionToRun.ThrowOnNull(() => actionToRun);
                // Throws InvalidCastException when obj is not a T.
                actionToRun((T)obj);
            }
        }

        public static void IfNotNullThenRun(this object obj, Action actionToRun)
        {
            if (obj != null)
            {
                actionToRun.ThrowOnNull(() => actionToRun);
                actionToRun();
            }
        }

        public static void ThrowOnNull<T>(this object obj, Expression<Func<T>> variableExpression = null)
        {
            if (obj.IsNull())
            {
                string variableName = null;
                if (variableExpression != null)
                {
                    // The lambda body must be a member access; a captured local compiles to a
                    // closure field, so its name comes through, and any other body throws
                    // InvalidCastException.
                    variableName = ((MemberExpression)variableExpression.Body).Member.Name;
                }

                if (variableName != null)
                {
                    throw new ArgumentNullException(variableName);
                }
                else
                {
                    // With no name available, only a bare ArgumentException is thrown.
                    throw new ArgumentException();
                }
            }
        }

        public static T GetAttribute<T>(this object obj) where T : class
        {
            T ret = default(T);

            // Inherited attributes are included; the first match is returned, or null when none
            // match.
            object[] attributes = obj.GetType().GetCustomAttributes(typeof (T), true);

            if(attributes.Length > 0)
            {
                ret = attributes[0] as T;
            }

            return ret;
        }
    }
}
