using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services;
using Velrato.Session.Interfaces;

namespace Velrato.Server
{
    /// <summary>
    /// The session of one client on the server: the engine the factory made for it, run on a thread
    /// of its own whose dispatcher also ticks the timers that services set up there. The server
    /// registers it in that engine's locator, where RemoveSession ends this session.
    /// </summary>
    public class UserSessionHandlerService : ServiceAbs, IUserSessionHandlerService
    {
        private readonly WcfBasedServer m_server;
        private readonly DispatcherFrame m_frame = new DispatcherFrame();
        private readonly Dispatcher m_dispatcher;
        private readonly IRequestHandlerEngine m_engine;

        internal UserSessionHandlerService(WcfBasedServer server, string clientId, Func<string, IRequestHandlerEngine> createEngineForClient)
        {
            m_server = server;
            ClientId = clientId;

            var started = new ManualResetEvent(false);
            Dispatcher dispatcher = null;
            var thread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                started.Set();
                Dispatcher.PushFrame(m_frame);
            });
            thread.IsBackground = true;
            thread.Start();
            started.WaitOne();
            m_dispatcher = dispatcher;

            try
            {
                m_engine = Invoke(() => createEngineForClient(clientId)).GetAwaiter().GetResult();
                ((ServiceRegistrationServiceIfc)((RequestHandlerEngine)m_engine).ServiceLocator).RegisterService(this);
            }
            catch
            {
                End();
                throw;
            }
            Logger.WriteInformation("Session of " + clientId + " opened");
        }

        public string ClientId { get; private set; }

        public void RemoveSession()
        {
            m_server.RemoveSession(this);
        }

        internal Task<object> BeginProcess(IRequest request)
        {
            return Invoke(() => m_engine.Process(request));
        }

        /// <summary>
        /// Requests queued before run first; then the thread ends.
        /// </summary>
        internal void End()
        {
            m_dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => m_frame.Continue = false));
        }

        /// <summary>
        /// Runs the call on the session's thread; the task holds its result or its exception.
        /// </summary>
        private Task<T> Invoke<T>(Func<T> call)
        {
            var task = new Task<T>(call);
            m_dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => task.RunSynchronously()));
            return task;
        }
    }
}
