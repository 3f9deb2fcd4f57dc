/*
 * A startup rule that runs a consent request and holds until the consent UI reports that it will
 * exit. It matches only when a consent is scheduled and the VoIP manager is not bound.
 * ExecuteAsync subscribes to WillExit before it starts the request. It then blocks a pool thread
 * on an auto-reset event that the handler signals, and a flag lets it skip that wait when WillExit
 * was already raised during the request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gandalf.Managers.VoipManager;
using Model.Consent;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class ConsentRule : IRuleAsync
    {
        private readonly IConsentManager _consentManager;
        private readonly IVoipManager _voipManager;
        /// <summary>
        /// Signaled by the WillExit handler, and it resets itself after releasing a single waiter.
        /// </summary>
        private readonly AutoResetEvent _uiWillExitSignal = new AutoResetEvent(false);
        /// <summary>
        /// Set by the handler so the wait can be skipped when WillExit was raised before the
        /// request call returned.
        /// </summary>
        private bool _consentUiDidReportWillExit;

        public bool ShowInDemoMode => false;

        public ConsentRule(IConsentManager consentManager, IVoipManager voipManager)
        {
            _consentManager = consentManager;
            _voipManager = voipManager;
        }

        public Task<bool> IsMatchAsync()
        {
            // When an async flow is progress (scan or new hearing instrument), a local consent dialog is scheduled and BeginScheduledConsentRequest must be called explicitly
            return _consentManager.IsConsentScheduled && !_voipManager.IsBound ? Task.FromResult(true) : Task.FromResult(false);
        }

        public async Task<bool> ExecuteAsync()
        {
            try
            {
                // Reset on each run so an exit report from a previous execution does not skip this
                // run's wait.
                _consentUiDidReportWillExit = false;
                // Subscribed before the request starts so that an exit reported during the request
                // is not missed.
                _consentManager.WillExit += ConsentContextInstance_WillExit;

                if (_consentManager.IsConsentScheduled)
                {
                    _consentManager.BeginScheduledConsentRequest();
                }
                else
                {
                    await _consentManager.RequestConsentAsync(ConsentState.Unknown, true);
                }

                if (!_consentUiDidReportWillExit)
                {
                    // WaitOne blocks its thread, so it runs on a pool thread instead of the
                    // awaiting caller.
                    await Task.Run(() => _uiWillExitSignal.WaitOne());
                    await Task.Delay(3000); // Inflate delay to avoid race conditions with other rules
                }
                _consentManager.WillExit -= ConsentContextInstance_WillExit;
                return true;
            }
            catch (Exception)
            {
                // Any exception from the request or the wait makes the rule report false instead
                // of throwing.
                return false;
            }
        }

        private void ConsentContextInstance_WillExit(object sender, EventArgs e)
        {
            _consentUiDidReportWillExit = true;
            _uiWillExitSignal.Set();
        }
    }
}
