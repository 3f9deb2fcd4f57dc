/*
 * A startup rule that reacts to a receiver-in-ear error. It matches once the entry flow is
 * complete, no instrument is connecting, and the error handler names a side for either a dialog or
 * a push notification. When the app is inactive or unfocused, ExecuteAsync sends a push
 * notification; otherwise it shows the error dialog. While the dialog is awaited, an Ok status
 * from a change event dismisses it, and persisted values are cleared once the status is Ok.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ReceiverInEar;
using Model;
using Model.Managers;
using MvvmCross.Platform;
using Persistence;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class ReceiverInEarDialogRule : IRuleAsync
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<ReceiverInEarDialogRule>();

        private readonly IReceiverInEarManager _rieManager;
        private readonly IPersistenceManager _persistenceManager;
        private readonly IHearingModel _hearingModel;
        private readonly IAppStateManager _appStateManager;
        private readonly RieErrorHandler _rieErrorHandler;

        public ReceiverInEarDialogRule(IReceiverInEarManager rieManager, 
            IPersistenceManager persistenceManager,
            IHearingModel hearingModel,
            IAppStateManager appStateManager)
        {
            _rieManager = rieManager ?? throw new ArgumentNullException(nameof(rieManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            // The error handler is built through the IoC container instead of being passed in.
            _rieErrorHandler = Mvx.IocConstruct<RieErrorHandler>();
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
        }

        public bool ShowInDemoMode => false;

        public async Task<bool> IsMatchAsync()
        {
            // Yield makes the rest of the check run as a continuation and not synchronously inside
            // the caller.
            await Task.Yield();
            
            if(_persistenceManager.EntryFlowCompleted() == false)
            {
                return await Task.FromResult(false);
            }

            // No decision is made while an instrument is still connecting.
            if(_hearingModel.LiveHearingSystem.AnyConnectingHearingInstruments())
            {
                return await Task.FromResult(false);
            }

            // Either a dialog side or a push side other than None is enough to match.
            if(_rieErrorHandler.GetEarsideToShowDialogFor(_rieManager.CurrentRieStatus) != RieErrorSide.None)
            {
                return await Task.FromResult(true);
            }

            if(_rieErrorHandler.GetEarsideToSendPushNotificationFor(_rieManager.CurrentRieStatus) != RieErrorSide.None)
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(false);
        }

        public async Task<bool> ExecuteAsync()
        {
            await Task.Yield();
            
            // The inactive-or-unfocused path sends the push and persists that it was sent for that
            // side.
            if(_appStateManager.IsAppActive == false || _appStateManager.IsAppFocused == false)
            {
                var errorSide = _rieErrorHandler.GetEarsideToSendPushNotificationFor(_rieManager.CurrentRieStatus);
                _rieErrorHandler.SendRieErrorPushNotification(errorSide);
                _persistenceManager.SetDidSendRieErrorPushNotification(errorSide, true);
            }
            
            // Subscribed around the dialog so that a change to Ok while the dialog is open
            // dismisses it.
            _rieManager.RieStatusChanged += RieManager_RieStatusChanged;
            var earsideToShowRieErrorDialog = _rieErrorHandler.GetEarsideToShowDialogFor(_rieManager.CurrentRieStatus);
            // This condition is the complement of the push condition above, as read at that
            // moment, so one run takes either the push path or the dialog path.
            if(_appStateManager.IsAppActive && _appStateManager.IsAppFocused)
            {
                // The shown flag is persisted only when ShowRieErrorDialog returns true.
                if (await _rieErrorHandler.ShowRieErrorDialog(earsideToShowRieErrorDialog))
                {
                    _persistenceManager.SetDidShowRieErrorDialog(earsideToShowRieErrorDialog, true);
                }
            }
            _rieManager.RieStatusChanged -= RieManager_RieStatusChanged;
            
            // Both paths return true; only an Ok status also clears the handler's persisted
            // values.
            if(_rieManager.CurrentRieStatus.ErrorState == RieErrorState.Ok)
            {
                _rieErrorHandler.ClearPersistedValues();
                return true;
            }
            return true;
        }

        private void RieManager_RieStatusChanged(object sender, RieStatusChangedEventArgs e)
        {
            if (_rieManager.CurrentRieStatus.ErrorState == RieErrorState.Ok)
            {
                _rieErrorHandler.DismissRieErrorDialog();
            }
        }
    }
}
