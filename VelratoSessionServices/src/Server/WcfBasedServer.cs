using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Server.Interfaces;

namespace Velrato.Server
{
    /// <summary>
    /// Serves WcfBasedClients over WCF net.tcp. The first request of each client id opens a session
    /// with an engine of its own from the factory; the session ends through its
    /// IUserSessionHandlerService, and the next request of that client opens a new one.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WcfBasedServer : IServer, IRequestHandlerService
    {
        public const string DefaultAddress = "net.tcp://localhost:9876/InterLinqService";

        private readonly Dictionary<string, UserSessionHandlerService> m_sessions = new Dictionary<string, UserSessionHandlerService>();
        private readonly Func<string, IRequestHandlerEngine> m_createEngineForClient;
        private readonly string m_address;
        private ServiceHost m_host;

        private WcfBasedServer(Func<string, IRequestHandlerEngine> createEngineForClient, string address)
        {
            m_createEngineForClient = createEngineForClient;
            m_address = address;
        }

        public static IServer Create(Func<string, IRequestHandlerEngine> createEngineForClient)
        {
            return Create(createEngineForClient, DefaultAddress);
        }

        public static IServer Create(Func<string, IRequestHandlerEngine> createEngineForClient, string address)
        {
            return new WcfBasedServer(createEngineForClient, address);
        }

        public void Start()
        {
            m_host = new ServiceHost(this);
            // Mono's host admits ten sessions at once unless told otherwise.
            m_host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000 });
            m_host.AddServiceEndpoint(typeof(IRequestHandlerService), CreateBinding(), m_address);
            m_host.Open();
            Logger.WriteInformation("Server listens on " + m_address);
        }

        public void Stop()
        {
            m_host.Close();
            lock (m_sessions)
            {
                foreach (var session in m_sessions.Values)
                {
                    session.End();
                }
                m_sessions.Clear();
            }
        }

        byte[] IRequestHandlerService.Process(string clientId, byte[] request)
        {
            try
            {
                Task<object> answer;
                // Queued under the lock, so a request never reaches a session that has ended.
                lock (m_sessions)
                {
                    UserSessionHandlerService session;
                    if (!m_sessions.TryGetValue(clientId, out session))
                    {
                        session = new UserSessionHandlerService(this, clientId, m_createEngineForClient);
                        m_sessions.Add(clientId, session);
                    }
                    answer = session.BeginProcess((IRequest)Deserialize(request));
                }
                return Serialize(answer.GetAwaiter().GetResult());
            }
            catch (Exception e)
            {
                // A check that fails inside a call made by reflection keeps its own message.
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                throw new FaultException<string>(e.Message, e.Message);
            }
        }

        /// <summary>
        /// Only the client's current session is removed; a session already replaced stays out.
        /// </summary>
        internal void RemoveSession(UserSessionHandlerService session)
        {
            lock (m_sessions)
            {
                UserSessionHandlerService current;
                if (m_sessions.TryGetValue(session.ClientId, out current) && current == session)
                {
                    m_sessions.Remove(session.ClientId);
                    session.End();
                    Logger.WriteInformation("Session of " + session.ClientId + " closed");
                }
            }
        }

        internal static NetTcpBinding CreateBinding()
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            return binding;
        }

        /// <summary>
        /// A null answer (a query's FirstOrDefault without a match) travels as no bytes.
        /// </summary>
        internal static byte[] Serialize(object value)
        {
            if (value == null)
            {
                return new byte[0];
            }
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        internal static object Deserialize(byte[] data)
        {
            if (data.Length == 0)
            {
                return null;
            }
            using (var stream = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
