using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Pridanor.Agent.Core.Extensions
{
    /// <summary>
    /// Useful extensions to the built-in String type.
    /// </summary>
    public static class S3BucketExtensions
    {
        /// <summary>
        /// Determines if the string is a valid S3 Bucket Name
        ///  https://docs.aws.amazon.com/AmazonS3/latest/dev/BucketRestrictions.html
        /// </summary>
        /// <param name="bucketName">Bucket name to test.</param>
        /// <returns>True if the bucket name is valid; otherwise, false.</returns>
        public static bool IsValidS3Bucket(this string bucketName)
        {
            if (bucketName.IsNullOrWhiteSpace())
            {
                return false;
            }

            if (bucketName.Length < 3 | bucketName.Length > 63)
            {
                return false;
            }

            // Bucket names can consist only of lowercase letters, numbers, dots (.), and hyphens (-).
            // Bucket names must begin with a letter or number.
            Regex allowedCharsRegex = new Regex("^[a-z0-9][a-z0-9-.]*$");
            if (!allowedCharsRegex.Match(bucketName, 0, bucketName.Length).Success)
            {
                return false;
            }

            foreach (string label in bucketName.Split('.'))
            {
                if (label.Length == 0 || !(char.IsLower(label[0]) || char.IsDigit(label[0])))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks to see if a string is null or an invalid S3 Bucket Name.  If
        /// it does, it throws either an ArgumentNullException or ArgumentException.
        /// </summary>
        /// <typeparam name="T">Inferred type of the variable expression.</typeparam>
        /// <param name="bucketName">The value to test.</param>
        /// <param name="variableExpression">Expression whose body is a variable.</param>
        /// <exception cref="ArgumentNullException">If the string is null.</exception>
        /// <exception cref="ArgumentException">If the value is invalid.</exception>
        public static void ThrowOnInvalidS3Bucket<T>(this string bucketName, Expression<Func<T>> variableExpression)
        {
            if (!bucketName.IsValidS3Bucket())
            {
                string variableName = ((MemberExpression)variableExpression.Body).Member.Name;
                throw new ArgumentException("must be a non empty valid S3 bucket name", variableName);
            }
        }
    }
}
