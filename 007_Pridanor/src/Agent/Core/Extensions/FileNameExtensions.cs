/*
 * Checks text before it is used as a file name or a path. It rejects null, empty or
 * whitespace-only text and any character the runtime reports as invalid. The Throw variants turn a
 * failed check into an ArgumentException named after the captured variable.
 */
using System;
using System.Linq.Expressions;
using System.IO;

namespace Pridanor.Agent.Core.Extensions
{
    public static class FileNameExtensions
    {
        public static bool IsValidFileName(this string fileName)
        {
            // The file-name character set is stricter and includes directory separators, so
            // "logs/a.txt" passes IsValidPath but fails here.
            return !fileName.IsNullOrWhiteSpace() && (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
        }

        public static bool IsValidPath(this string filePath)
        {
            return !filePath.IsNullOrWhiteSpace() && (filePath.IndexOfAny(Path.GetInvalidPathChars()) < 0);
        }

        public static void ThrowOnInvalidFileName<T>(this string fileName, Expression<Func<T>> variableExpression)
        {
            if (!IsValidFileName(fileName))
            {
                // Expects a lambda such as () => fileName whose body is a member access; that
                // member's name becomes ParamName.
                string paramName = ((MemberExpression)variableExpression.Body).Member.Name;
                throw new ArgumentException("cannot be null or contain invalid characters", paramName);
            }
        }

        public static void ThrowOnInvalidPath<T>(this string filePath, Expression<Func<T>> variableExpression)
        {
            if (!IsValidPath(filePath))
            {
                string paramName = ((MemberExpression)variableExpression.Body).Member.Name;
                throw new ArgumentException("cannot be null or contain invalid characters", paramName);
            }
        }
    }
}
