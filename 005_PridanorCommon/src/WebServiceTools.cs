/*
 * Builds WCF REST client channels, reads the caller's IP address and Authorization header from the
 * request now being served, and makes outgoing calls that carry either a given token or those
 * forwarded values. The lookup methods read the incoming properties of OperationContext.Current.
 * The Invoke extension methods open an OperationContextScope on the channel, attach an
 * HttpRequestMessageProperty to its outgoing properties and run the delegate inside that scope, so
 * the headers go with the calls made there. The Verify methods throw an OnlineException of type
 * InvalidArgument, with a DefaultLocale message formatted with the parameter name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace Pridanor.Common
{
    public static class WebServiceTools
    {
        private const string AUTHORIZATION_HEADER_KEY = "Authorization";

        /// <summary>
        /// Public copy of the private header name, so callers can read or set the same header.
        /// </summary>
        public const string AuthorizationHeaderKey = AUTHORIZATION_HEADER_KEY;
        /// <summary>
        /// 5,120,000 bytes = 1000 * 5120 = ~5MB
        /// </summary>
        public const int MaxReceivedMessageSize = 5120 * 1000;
        /// <summary>
        /// 5,120,000 bytes = 1000 * 5120 = ~5MB
        /// </summary>
        public const int MaxArrayLength = 5120 * 1000;
        /// <summary>
        /// 5,120,000 bytes = 1000 * 5120 = ~5MB
        /// </summary>
        public const int MaxStringContentLength = 5120 * 1000;
        /// <summary>
        /// Becomes the binding's SendTimeout, so the default of 60 means one minute.
        /// </summary>
        public const int SendTimeoutSeconds = 60;

        /// <summary>
        /// Returns a channel for contract T at baseServiceUrl. The limits default to the constants
        /// above. The channel is the object that the Invoke methods below cast to IContextChannel.
        /// </summary>
        public static T MakeRestWebServiceClient<T>(string baseServiceUrl,
            int maxReceivedMessageSize = WebServiceTools.MaxReceivedMessageSize,
            int maxArrayLength = WebServiceTools.MaxArrayLength,
            int maxStringContentLength = WebServiceTools.MaxStringContentLength,
            int sendTimeoutSeconds = WebServiceTools.SendTimeoutSeconds,
            bool useDefaultProxy = false)
            where T : class
        {
            // Sets the process-wide protocol list on every call, which affects every later
            // connection in the AppDomain, not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var uri = new Uri(baseServiceUrl);
            var binding = new WebHttpBinding(uri.Scheme == "https" ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None);
            binding.UseDefaultWebProxy = useDefaultProxy;
            binding.MaxReceivedMessageSize = maxReceivedMessageSize;
            binding.ReaderQuotas.MaxArrayLength = maxArrayLength;
            binding.ReaderQuotas.MaxStringContentLength = maxStringContentLength;
            binding.SendTimeout = TimeSpan.FromSeconds(sendTimeoutSeconds);

            var webChannelFactory = new WebChannelFactory<T>(binding, uri);
            // Added before CreateChannel so that it is part of the endpoint when the factory
            // opens.
            var behavior = new MyInspector();
            webChannelFactory.Endpoint.Behaviors.Add(behavior);

            var webChannel = webChannelFactory.CreateChannel();

            return webChannel;
        }

        /// <summary>
        /// Tries X-Forwarded-For, then X-Real-IP, then X-GWS-REMADDR, and takes the first that
        /// yields a value. Only then does it fall back to the transport's remote address, which
        /// behind a proxy is the proxy's own address. Returns an empty string outside a WCF call.
        /// It can return null when an HTTP request property exists but neither a header nor the
        /// remote address gives a value.
        /// </summary>
        public static string LookupWebServiceCallerIpAddress()
        {
            var callerIp = string.Empty;

            if (OperationContext.Current != null)
            {
                if (OperationContext.Current.IncomingMessageHeaders != null)
                {
                    var msg = OperationContext.Current.IncomingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name];

                    // The type test is false for null, so requests without an HTTP property skip
                    // the header lookups.
                    if (msg is HttpRequestMessageProperty)
                    {
                        var hrmp = (HttpRequestMessageProperty)msg;
                        callerIp = DoFetchCallerIpFromHeader(hrmp, "X-Forwarded-For");

                        if (callerIp.IsNullOrEmpty())
                        {
                            callerIp = DoFetchCallerIpFromHeader(hrmp, "X-Real-IP");
                        }

                        if (callerIp.IsNullOrEmpty())
                        {
                            callerIp = DoFetchCallerIpFromHeader(hrmp, "X-GWS-REMADDR");
                        }
                    }
                }
            }

            // Runs only when no header gave an address.
            if (callerIp.IsNullOrEmpty() && OperationContext.Current != null)
            {
                if (OperationContext.Current.IncomingMessageProperties != null)
                {
                    var remoteEndPoint = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name];

                    if (remoteEndPoint != null)
                    {
                        var remoteEndPointProp = remoteEndPoint as RemoteEndpointMessageProperty;

                        if (remoteEndPointProp != null && remoteEndPointProp.Address != null)
                        {
                            callerIp = remoteEndPointProp.Address;
                        }
                    }
                }
            }

            return callerIp;
        }

        /// <summary>
        /// Returns the first comma-separated entry, trimmed; a value "client, proxy1" yields
        /// "client". Returns null when the header is missing or blank, or when its first entry is
        /// blank, as in ", proxy1".
        /// </summary>
        private static string DoFetchCallerIpFromHeader(HttpRequestMessageProperty request, string headerName)
        {
            string retVal = null;

            if (request != null && request.Headers != null)
            {
                var ipAddresses = request.Headers.Get(headerName);

                if (!string.IsNullOrWhiteSpace(ipAddresses))
                {
                    ipAddresses = ipAddresses.Split(',').FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(ipAddresses))
                    {
                        retVal = ipAddresses.Trim();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the Authorization header exactly as received, with no splitting or trimming. The
        /// result is empty outside a WCF call and null when the HTTP property lacks the header.
        /// </summary>
        public static string LookupWebServiceCallerAuthorization()
        {
            var Authorization = string.Empty;

            if (OperationContext.Current != null)
            {
                if (OperationContext.Current.IncomingMessageHeaders != null)
                {
                    var msg = OperationContext.Current.IncomingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name];

                    if (msg is HttpRequestMessageProperty)
                    {
                        var hrmp = (HttpRequestMessageProperty)msg;

                        Authorization = DoFetchStringFromHeader(hrmp, WebServiceTools.AUTHORIZATION_HEADER_KEY);
                    }
                }
            }

            return Authorization;
        }

        /// <summary>
        /// webService must be a channel that implements IContextChannel, such as one from
        /// MakeRestWebServiceClient, or the cast throws. The token is sent as the whole
        /// Authorization value. Disposing the scope restores the previous context, so the header
        /// applies only to calls made inside method.
        /// </summary>
        public static T InvokeAuthorizedWebServiceCall<S, T>(this S webService, string token, Func<S, T> method)
        {
            T retVal;
            using (var scope = new OperationContextScope((IContextChannel)webService))
            {
                var hrmp = new HttpRequestMessageProperty();
                hrmp.Headers.Add(WebServiceTools.AUTHORIZATION_HEADER_KEY, token);
                // The scope's fresh context has no HTTP request property yet, so this Add does not
                // hit an existing key.
                OperationContext.Current.OutgoingMessageProperties.Add(HttpRequestMessageProperty.Name, hrmp);

                retVal = method(webService);
            }
            return retVal;
        }

        /// <summary>
        /// Same as the overload above, for operations with no result.
        /// </summary>
        public static void InvokeAuthorizedWebServiceCall<S>(this S webService, string token, Action<S> method)
        {
            using (var scope = new OperationContextScope((IContextChannel)webService))
            {
                var hrmp = new HttpRequestMessageProperty();
                hrmp.Headers.Add(WebServiceTools.AUTHORIZATION_HEADER_KEY, token);
                OperationContext.Current.OutgoingMessageProperties.Add(HttpRequestMessageProperty.Name, hrmp);

                method(webService);
            }
        }

        /// <summary>
        /// Relays the caller of the current incoming request to a downstream service. The IP
        /// address and Authorization header are read before the scope opens, because inside it
        /// OperationContext.Current is the outgoing channel's context, which has no incoming
        /// request.
        /// </summary>
        public static T InvokeProxyWebServiceCall<S, T>(this S webService, Func<S, T> method)
        {
            var ipAddress = WebServiceTools.LookupWebServiceCallerIpAddress();
            var authorizationHeaderValue = WebServiceTools.LookupWebServiceCallerAuthorization();
            T retVal;
            using (var scope = new OperationContextScope((IContextChannel)webService))
            {
                var hrmp = new HttpRequestMessageProperty();
                // The forwarded header holds only the one resolved address, not the full chain the
                // caller sent.
                if (ipAddress.IsNotNullOrEmpty())
                {
                    hrmp.Headers.Add("X-Forwarded-For", ipAddress);
                }

                if (authorizationHeaderValue.IsNotNullOrEmpty())
                {
                    hrmp.Headers.Add(WebServiceTools.AUTHORIZATION_HEADER_KEY, authorizationHeaderValue);
                }

                // The property is attached even when neither header was added.
                OperationContext.Current.OutgoingMessageProperties.Add(HttpRequestMessageProperty.Name, hrmp);

                retVal = method(webService);
            }

            return retVal;
        }

        /// <summary>
        /// Same as the overload above, for operations with no result.
        /// </summary>
        public static void InvokeProxyWebServiceCall<S>(this S webService, Action<S> method)
        {
            var ipAddress = WebServiceTools.LookupWebServiceCallerIpAddress();
            var authorizationHeaderValue = WebServiceTools.LookupWebServiceCallerAuthorization();
            using (var scope = new OperationContextScope((IContextChannel)webService))
            {
                var hrmp = new HttpRequestMessageProperty();
                if (ipAddress.IsNotNullOrEmpty())
                {
                    hrmp.Headers.Add("X-Forwarded-For", ipAddress);
                }

                if (authorizationHeaderValue.IsNotNullOrEmpty())
                {
                    hrmp.Headers.Add(WebServiceTools.AUTHORIZATION_HEADER_KEY, authorizationHeaderValue);
                }

                OperationContext.Current.OutgoingMessageProperties.Add(HttpRequestMessageProperty.Name, hrmp);

                method(webService);
            }
        }

        /// <summary>
        /// Unlike DoFetchCallerIpFromHeader, this returns the raw header value and null when the
        /// request or its headers are null.
        /// </summary>
        private static string DoFetchStringFromHeader(HttpRequestMessageProperty request, string headerName)
        {
            string retVal = null;

            if (request != null && request.Headers != null)
            {
                retVal = request.Headers.Get(headerName);
            }

            return retVal;
        }

        #region VerifyParams

        /// <summary>
        /// Rejects only Guid.Empty; every other Guid passes.
        /// </summary>
        public static void VerifyNonNullOrEmptyParam(Guid paramValue, string paramName)
        {
            if (paramValue == Guid.Empty)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidParameterMessage, paramName));
            }
        }

        /// <summary>
        /// Rejects both null and "", in contrast to VerifyNonNullParam(string, ...), which accepts
        /// "".
        /// </summary>
        public static void VerifyNonNullOrEmptyParam(string paramValue, string paramName)
        {
            if (paramValue.IsNullOrEmpty())
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidStringParameterMessage, paramName));
            }
        }

        /// <summary>
        /// Null and empty sequences get different messages. Any() starts enumerating the sequence,
        /// so a lazily built sequence is evaluated once here and again by later readers.
        /// </summary>
        public static void VerifyNonNullOrEmptyParam<T>(IEnumerable<T> paramValue, string paramName)
        {
            if (paramValue == null)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidEnumerableParameterMessage, paramName));
            }

            if (!paramValue.Any())
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidEnumerableEmptyParameterMessage, paramName));
            }
        }

        public static void VerifyNonNullParam(string paramValue, string paramName)
        {
            if (paramValue == null)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidStringNullParameterMessage, paramName));
            }
        }

        /// <summary>
        /// A string argument binds to the string overload at compile time, so this overload is used
        /// for other reference types and for boxed values.
        /// </summary>
        public static void VerifyNonNullParam(object paramValue, string paramName)
        {
            if (paramValue == null)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidParameterMessage, paramName));
            }
        }

        /// <summary>
        /// Zero passes; only values below zero throw.
        /// </summary>
        public static void VerifyNonNegativeInt(int paramValue, string paramName)
        {
            if (paramValue < 0)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidIntParameterMessage, paramName));
            }
        }

        /// <summary>
        /// A length equal to expected passes; the message gets paramName and expected.
        /// </summary>
        public static void VerifyMinimumLengthParam(int actual, int expected, string paramName)
        {
            if (actual < expected)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidParameterLengthMinimum, paramName, expected));
            }
        }

        /// <summary>
        /// A length equal to expected passes, so expected is an inclusive upper bound.
        /// </summary>
        public static void VerifyMaximumLengthParam(int actual, int expected, string paramName)
        {
            if (actual > expected)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidParameterLengthMaximum, paramName, expected));
            }
        }

        /// <summary>
        /// DateTimeOffset compares instants, so 10:00 +02:00 equals 08:00 +00:00 and passes. The
        /// message gets expected and then actual, formatted in the current culture.
        /// </summary>
        public static void VerifyMinimumDateParam(DateTimeOffset actual, DateTimeOffset expected, string paramName)
        {
            if (actual < expected)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidDateParameterMinimum, paramName, expected.ToString(), actual.ToString()));
            }
        }

        /// <summary>
        /// As the minimum check, with expected as an inclusive upper bound.
        /// </summary>
        public static void VerifyMaximumDateParam(DateTimeOffset actual, DateTimeOffset expected, string paramName)
        {
            if (actual > expected)
            {
                throw new OnlineException(ExceptionType.InvalidArgument, string.Format(DefaultLocale.InvalidDateParameterMaximum, paramName, expected.ToString(), actual.ToString()));
            }
        }
        #endregion
    }
}
