using System;
using System.Linq.Expressions;
using System.Net;

namespace Pridanor.Agent.Core.Extensions
{
    /// <summary>
    /// Useful extensions to the built-in IP Address string type.
    /// </summary>
    public static class IpAddressExtensions
    {
        /// <summary>
        /// Determines if the string is a valid IP address.
        /// </summary>
        /// <param name="ip">IP Address to test.</param>
        /// <returns>True if IP address is valid; otherwise, false.</returns>
        public static bool IsValidIPAddress(this string ip)
        {
            if (ip.IsNullOrWhiteSpace())
            {
                return false;
            }

            IPAddress address = null;
            return IPAddress.TryParse(ip, out address);
        }

        /// <summary>
        /// Checks to see if a string is null or an invalid IP address.  If
        /// it does, it throws either an ArgumentNullException or ArgumentException.
        /// </summary>
        /// <typeparam name="T">Inferred type of the variable expression.</typeparam>
        /// <param name="ip">The value to test.</param>
        /// <param name="variableExpression">Expression whose body is a variable.</param>
        /// <exception cref="ArgumentNullException">If the string is null.</exception>
        /// <exception cref="ArgumentException">If the value is invalid.</exception>
        public static void ThrowOnInvalidIpAddress<T>(this string ip, Expression<Func<T>> variableExpression)
        {
            if (!ip.IsValidIPAddress())
            {
                string variableName = ((MemberExpression)variableExpression.Body).Member.Name;
                string errorMessage = "must be a non empty, valid IP address";

                if (ip.IsNull())
                {
                    throw new ArgumentNullException(variableName, errorMessage);
                }
                else
                {
                    throw new ArgumentException(errorMessage, variableName);
                }
            }
        }
    }
}
