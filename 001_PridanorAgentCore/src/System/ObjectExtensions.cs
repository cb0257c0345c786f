/*
 * Null checks and small reflection helpers added to every object. ThrowOnNull takes a lambda such
 * as () => name to put the variable's name into the exception.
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
            if (obj == null)
            {
                string variableName = null;
                if(variableExpression != null)
                {
                    // A captured variable compiles to a member access, so Member.Name yields its
                    // name; a lambda of any other shape fails this cast.
                    variableName = ((MemberExpression)variableExpression.Body).Member.Name;
                }
                
                if (variableName != null)
                {
                    throw new ArgumentNullException(variableName);
                }

                // Without an expression, the exception carries no parameter name.
                throw new ArgumentException();
            }
        }

        public static T GetAttribute<T>(this object obj) where T : class
        {
            T attribute = null;
            // Inherited attributes count, and only the first match is returned; the result is null
            // when there is none.
            var result = obj.GetType().GetCustomAttributes(typeof(T), true);

            if (result.Length > 0)
            {
                attribute = result[0] as T;
            }

            return attribute;
        }
    }
}
