/*
 * Wraps a generated forums service client so that each outgoing request carries an authentication
 * ticket as a SOAP header. Each constructor creates the client, using either its default endpoint
 * configuration or a named one, and then calls EstablishEndPoint. EstablishEndPoint attaches an
 * endpoint behavior that holds the ticket. When the client runtime is built, that behavior
 * registers a message inspector, and the inspector stamps the header on each request. The behavior
 * is attached in the constructor, before any call can open the channel.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using zalnoRa.msforums.ForumsServiceReference;
using Message = System.ServiceModel.Channels.Message;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace zalnoRa.msforums
{
    public class MicrosoftForumsService
    {
        /// <summary>
        /// The ticket behavior is attached only to the client created in the constructor, so a
        /// client assigned here later sends no ticket header.
        /// </summary>
        public ForumsServiceClient Service;
        /// <summary>
        /// The ticket this service was built with; only its own requests send it.
        /// </summary>
        private string AuthTicket = string.Empty;
        private string[] _brands = null;
        /// <summary>
        /// Brands are fetched once from the service and then kept for the life of this object.
        /// </summary>
        public string[] Brands { get { if (_brands == null) _brands = Service.GetActiveBrands(); return _brands; } }
        /// <summary>
        /// This stays empty when the one-argument constructor is used.
        /// </summary>
        public string ServiceName = "";

        public MicrosoftForumsService(string _AuthTicket)
        {
            Service = new ForumsServiceClient();
            EstablishEndPoint(_AuthTicket);

        }
        public MicrosoftForumsService(string _epServiceName,string _AuthTicket)
        {
            // The name is passed to the client as the endpoint configuration to load.
            ServiceName = _epServiceName;
            Service = new ForumsServiceClient(_epServiceName);
            EstablishEndPoint(_AuthTicket);
        }
        private bool EstablishEndPoint(string _AuthTicket)
        {
            AuthTicket = _AuthTicket;
            if (Service != null)
            {
                ClientBase<IForumsService> c = Service;
                if (c != null)
                {
                    // Removing any earlier copy keeps one inspector per endpoint, so the header is
                    // added only once per request.
                    if (c.Endpoint.Behaviors.Contains(typeof(ServiceBehavior)))
                    {
                        c.Endpoint.Behaviors.Remove(typeof(ServiceBehavior));
                    }
                    c.Endpoint.Behaviors.Add(new ServiceBehavior(AuthTicket));
                    // Both constructors ignore this result.
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only ApplyClientBehavior does work, because the behavior is used on the client side
        /// only.
        /// </summary>
        private class ServiceBehavior : IEndpointBehavior
        {
            private string AuthTicket;
            public ServiceBehavior(string _AuthTicket)
            {
                AuthTicket = _AuthTicket;
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime behavior)
            {
                // A single inspector carrying this behavior's ticket is added to the client
                // runtime's inspector list.
                behavior.MessageInspectors.Add(new ServiceMessageInspector(AuthTicket));
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }

        private class ServiceMessageInspector : IClientMessageInspector
        {
            private string AuthTicket;
            public ServiceMessageInspector(string _AuthTicket)
            {
                AuthTicket = _AuthTicket;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                // Every outgoing request carries the ticket in a "Passport" header in namespace
                // "ms".
                request.Headers.Add(MessageHeader.CreateHeader("Passport", "ms", AuthTicket));
                // No correlation state is needed, since AfterReceiveReply ignores the reply.
                return null;
            }
        }
    }
}
