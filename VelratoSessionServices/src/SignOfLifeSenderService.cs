/*
 * Runs a recurring dispatcher timer that calls OnTimerTick once every SendSignOfLifeInterval. The
 * timer is started in DoSetup and is detached and stopped in DoShutdown.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Velrato.Core.Internal;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services;

namespace Velrato.Session.Services
{
    public partial class SignOfLifeSenderService : ServiceAbs
    {
        private DispatcherTimer m_timer;

        /// <summary>
        /// External is required
        /// </summary>
        [ServiceRequest]
        public IRequestRemoteHandlerEngineLocatorService RequestRemoteHandlerEngineLocatorService { get; set; }
        public TimeSpan SendSignOfLifeInterval { get; set; }

        public SignOfLifeSenderService()
        {
            // The default is one minute. The interval is read only in DoSetup, so later changes do
            // not affect the running timer.
            SendSignOfLifeInterval = TimeSpan.FromMinutes(1);
        }

        public override void DoSetup()
        {
            base.DoSetup();
            m_timer = new DispatcherTimer();
            m_timer.Interval = SendSignOfLifeInterval;
            m_timer.Tick += OnTimerTick;
            m_timer.Start();
        }

        public override void DoShutdown()
        {
            base.DoShutdown();
            // Removing the handler drops the timer's reference to this service as well as ending
            // the ticks.
            m_timer.Tick -= OnTimerTick;
            m_timer.Stop();
        }
    }
}
