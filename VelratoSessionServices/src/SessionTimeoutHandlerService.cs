/*
 * Ends the user session when no reset arrives in time. DoSetup starts a dispatcher timer that
 * calls UserSessionHandlerService.RemoveSession each time SessionCloseTimeout elapses, and
 * ResetTimeout restarts that countdown.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services;
using Velrato.Session.Interfaces;

namespace Velrato.Session.Services
{
    public class SessionTimeoutHandlerService : ServiceAbs, ISessionTimeoutHandlerService
    {
        private DispatcherTimer m_timer;

        /// <summary>
        /// External is required
        /// </summary>
        [ServiceRequest]
        public IUserSessionHandlerService UserSessionHandlerService { get; set; }
        public TimeSpan SessionCloseTimeout { get; set; }

        public SessionTimeoutHandlerService()
        {
            // The default is 30 minutes. Only a value set before DoSetup takes effect, because the
            // interval is copied into the timer there.
            SessionCloseTimeout = TimeSpan.FromMinutes(30);
        }

        public override void DoSetup()
        {
            base.DoSetup();
            m_timer = new DispatcherTimer();
            m_timer.Interval = SessionCloseTimeout;
            m_timer.Tick += OnTimerTick;
            m_timer.Start();
        }

        public override void DoShutdown()
        {
            base.DoShutdown();
            m_timer.Tick -= OnTimerTick;
            m_timer.Stop();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // The timer keeps running after this call, so without a reset it fires again after
            // each further interval.
            UserSessionHandlerService.RemoveSession();
        }

        public void ResetTimeout()
        {
            Logger.WriteInformation("Reset session timeout");
            
            // Stopping and then starting a DispatcherTimer restarts the full interval, so the next
            // tick comes one SessionCloseTimeout after the latest reset. The null check skips the
            // restart when DoSetup has not run yet.
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Start();
            }
        }
    }
}
