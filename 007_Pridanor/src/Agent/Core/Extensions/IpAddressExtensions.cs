/*
 * Validates IP address text with IPAddress.TryParse and reports failures, choosing the exception
 * type by whether the input was null.
 */
using System;
using System.Linq.Expressions;
using System.Net;

namespace Pridanor.Agent.Core.Extensions
{
    public static class IpAddressExtensions
    {
        public static bool IsValidIPAddress(this string ip)
        {
            if (ip.IsNullOrWhiteSpace())
                return false;

            IPAddress address = null;

            return IPAddress.TryParse(ip, out address);
        }

        public static void ThrowOnInvalidIpAddress<T>(this string ip, Expression<Func<T>> variableExpression)
        {
            if (!IsValidIPAddress(ip))
            {
                string paramName = ((MemberExpression)variableExpression.Body).Member.Name;
                string message = "must be a non empty, valid IP address";
                // Null gets ArgumentNullException; empty, whitespace or unparsable text gets
                // ArgumentException, both with the same message.
                if (ip.IsNull())
                {
                    throw new ArgumentNullException(paramName, message);
                }
                else
                {
                    throw new ArgumentException(message, paramName);
                }
            }
        }
    }
}
