/*
 * Checks whether text follows the bucket naming rules applied here (length, allowed characters,
 * label starts), with a throwing variant for argument checks.
 */
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Pridanor.Agent.Core.Extensions
{
    public static class S3BucketExtensions
    {
        public static bool IsValidS3Bucket(this string bucketName)
        {
            if (bucketName.IsNullOrWhiteSpace())
            {
                return false;
            }

            // Allowed length is 3 to 63 characters inclusive.
            if ((bucketName.Length < 3) | (bucketName.Length > 63))
            {
                return false;
            }

            // Permits only lowercase letters, digits, hyphens and dots, with a letter or digit
            // first.
            Regex regex = new Regex("^[a-z0-9][a-z0-9-.]*$");

            if (!regex.Match(bucketName, 0, bucketName.Length).Success)
            {
                return false;
            }

            // Each dot-separated label must be non-empty and start with a lowercase letter:
            // "my.bucket" passes, while "my..bucket" and "bucket.1a" fail.
            foreach (string s in bucketName.Split('.'))
            {
                if (s.Length == 0 || !Char.IsLower(s[0]))
                {
                    return false;
                }
            }

            return true;
        }

        public static void ThrowOnInvalidS3Bucket<T>(this string bucketName, Expression<Func<T>> variableExpression)
        {
            if (!IsValidS3Bucket(bucketName))
            {
                string paramName = ((MemberExpression)variableExpression.Body).Member.Name;
                throw new ArgumentException("must be a non empty valid S3 bucket name", paramName);
            }
        }
    }
}
