using System;
using Velrato.Session.Interfaces;

namespace Velrato.Session.Services
{
    public partial class SignOfLifeSenderService
    {
        /// <summary>
        /// Each tick tells the server that this client is alive, which resets its session timeout.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            RequestRemoteHandlerEngineLocatorService.GetRemoteEngine().Process(new ResetSessionTimeoutRequest());
        }
    }
}
