using System;
using System.IO;
using System.Linq.Expressions;

namespace Pridanor.Agent.Core.Extensions
{
    /// <summary>
    /// Useful extensions to the built-in file name string type.
    /// </summary>
    public static class FileNameExtensions
    {
        /// <summary>
        /// Determines if the string is a valid file name.
        /// </summary>
        /// <param name="fileName">File name to test.</param>
        /// <returns>True if file name has no invalid characters; otherwise, false.</returns>
        public static bool IsValidFileName(this string fileName)
        {
            return !fileName.IsNullOrWhiteSpace() && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Determines if the string is a valid path.
        /// </summary>
        /// <param name="filePath">File path to test.</param>
        /// <returns>True if file path has no invalid characters; otherwise, false.</returns>
        public static bool IsValidPath(this string filePath)
        {
            return !filePath.IsNullOrWhiteSpace() && filePath.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        /// <summary>
        /// Checks to see if a string is null or contains invalid file characters.  If
        /// it does, it throws an ArgumentException.
        /// </summary>
        /// <typeparam name="T">Inferred type of the variable expression.</typeparam>
        /// <param name="fileName">The value to test.</param>
        /// <param name="variableExpression">Expression whose body is a variable.</param>
        /// <exception cref="ArgumentException">If value is invalid.</exception>
        public static void ThrowOnInvalidFileName<T>(this string fileName, Expression<Func<T>> variableExpression)
        {
            if (!fileName.IsValidFileName())
            {
                string variableName = ((MemberExpression)variableExpression.Body).Member.Name;
                throw new ArgumentException("cannot be null or contain invalid characters", variableName);
            }
        }

        /// <summary>
        /// Checks to see if a string is null or contains invalid path characters.  If
        /// it does, it throws an ArgumentException.
        /// </summary>
        /// <typeparam name="T">Inferred type of the variable expression.</typeparam>
        /// <param name="filePath">The value to test.</param>
        /// <param name="variableExpression">Expression whose body is a variable.</param>
        /// <exception cref="ArgumentException">If value is invalid.</exception>
        public static void ThrowOnInvalidPath<T>(this string filePath, Expression<Func<T>> variableExpression)
        {
            if (!filePath.IsValidPath())
            {
                string variableName = ((MemberExpression)variableExpression.Body).Member.Name;
                throw new ArgumentException("cannot be null or contain invalid characters", variableName);
            }
        }
    }
}
