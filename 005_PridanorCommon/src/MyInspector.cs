/*
 * Turns HTTP 500 replies on a WCF client endpoint into a typed exception: when added to an
 * endpoint, the behavior registers itself as a message inspector, and each reply with status
 * InternalServerError has its body read as a WebServiceException and rethrown as a
 * WebFaultException carrying it. The body is parsed as JSON when the response content type
 * contains application/json, and otherwise with the default data contract reader.
 */
namespace Pridanor.Common
{
    using System;
    using System.Linq;

    using System.ServiceModel;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Description;
    using System.ServiceModel.Channels;

    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel.Web;

    public class MyInspector : IClientMessageInspector, IEndpointBehavior
    {
        #region IClientMessageInspector Members

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (reply != null)
            {
                // The HTTP response property supplies both the status code and the headers used
                // below to pick a serializer.
                var httpResponse = (HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name];

                if (httpResponse != null)
                {
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    {
                        Exception theFaultException = null;

                        // If reading or parsing the body fails for any reason, the empty catch
                        // leaves theFaultException null and the reply passes on unchanged.
                        try
                        {
                            WebServiceException originalError;

                            if (httpResponse.Headers[HttpRequestHeader.ContentType].ToLower().Contains("application/json"))
                            {
                                var serializer = new DataContractJsonSerializer(typeof(WebServiceException));
                                originalError = reply.GetBody<WebServiceException>(serializer);
                            }
                            else
                            {
                                originalError = reply.GetBody<WebServiceException>();
                            }

                            theFaultException = new WebFaultException<WebServiceException>(originalError, HttpStatusCode.InternalServerError);
                        }
                        catch
                        {
                        }

                        if (theFaultException != null)
                        {
                            // Throwing outside the try keeps the catch from swallowing this
                            // exception, so it reaches the code that called the proxy.
                            throw theFaultException;
                        }
                    }
                }
            }
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // No correlation state is needed, so AfterReceiveReply always receives null.
            return null;
        }

        #endregion

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Registering here makes AfterReceiveReply run for every reply on this client
            // endpoint.
            clientRuntime.MessageInspectors.Add(this);
        }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }

        #endregion
    }
}
