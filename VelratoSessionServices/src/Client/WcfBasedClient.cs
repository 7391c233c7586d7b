using System;
using System.ServiceModel;
using Velrato.Client.Interfaces;
using Velrato.Core.Interfaces;
using Velrato.Server;
using Velrato.Server.Interfaces;

namespace Velrato.Client
{
    /// <summary>
    /// Sends requests BinaryFormatter-serialized over WCF net.tcp to a WcfBasedServer, which runs
    /// them on the engine it keeps for this client id.
    /// </summary>
    public class WcfBasedClient : IClient
    {
        private readonly string m_clientId;
        private readonly IRequestHandlerEngine m_localEngine;
        private readonly string m_address;
        private IRequestHandlerService m_server;

        private WcfBasedClient(string clientId, IRequestHandlerEngine localEngine, string address)
        {
            m_clientId = clientId;
            m_localEngine = localEngine;
            m_address = address;
        }

        public static IClient Create(string clientId, IRequestHandlerEngine localEngine)
        {
            return Create(clientId, localEngine, WcfBasedServer.DefaultAddress);
        }

        public static IClient Create(string clientId, IRequestHandlerEngine localEngine, string address)
        {
            return new WcfBasedClient(clientId, localEngine, address);
        }

        public void Connect()
        {
            m_server = new ChannelFactory<IRequestHandlerService>(WcfBasedServer.CreateBinding(), new EndpointAddress(m_address)).CreateChannel();
            ((IClientChannel)m_server).Open();
        }

        /// <summary>
        /// An exception on the server comes back as an exception with the same message.
        /// </summary>
        public object Process(IRequest request)
        {
            try
            {
                return WcfBasedServer.Deserialize(m_server.Process(m_clientId, WcfBasedServer.Serialize(request)));
            }
            catch (FaultException<string> fault)
            {
                throw new Exception(fault.Detail);
            }
        }

        public object ProcessLocal(IRequest request)
        {
            return m_localEngine.Process(request);
        }
    }
}
