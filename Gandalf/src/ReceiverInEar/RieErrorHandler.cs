/*
 * Turns the combined receiver status into user alerts and keeps per-side flags that stop an alert
 * from repeating. Callers ask GetEarsideToShowDialogFor or GetEarsideToSendPushNotificationFor
 * which side still needs an alert. They then pass that side to ShowRieErrorDialog or
 * SendRieErrorPushNotification. The persisted flags are only read or cleared here. They are
 * cleared when the combined status becomes Ok or when the configuration becomes None.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Classes;
using Model;
using Model.Managers;
using Gandalf.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ReceiverInEar
{
    public class RieErrorHandler : MvxViewModel
    {
        private readonly IReceiverInEarManager _rieManager;
        private readonly ILocalNotification _localNotification;
        private readonly Persistence.IPersistenceManager _persistenceManager;
        private readonly IHearingModel _hearingModel;
        private readonly IAppStateManager _appStateManager;

        private bool _dialogIsVisible;
        private MvxCommand _closeDialogCommand;
        
        public RieErrorHandler(IReceiverInEarManager rieManager, ILocalNotification localNotification, Persistence.IPersistenceManager persistenceManager, IHearingModel hearingModel, IAppStateManager appStateManager)
        {
            _rieManager = rieManager ?? throw new ArgumentNullException(nameof(rieManager));
            _localNotification = localNotification ?? throw new ArgumentNullException(nameof(localNotification));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            // This subscribes to the configuration of the system that is current at construction.
            // Flags are cleared at once if the status is already Ok, before status changes are
            // subscribed to.
            _hearingModel.CurrentHearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;

            ClearFlagsIfAllReceiversAreInOkState(_rieManager.CurrentRieStatus);
            _rieManager.RieStatusChanged += OnRieStatusChanged;
        }

        /// <summary>
        /// For None, the task completes with true at once. When the app is not focused, no dialog
        /// is shown and the result is false. For Left, Right or Both with a dialog shown, the task
        /// stays pending until the close command runs and then yields true.
        /// </summary>
        public Task<bool> ShowRieErrorDialog(RieErrorSide earside)
        {
            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

            switch (earside)
            {
                case RieErrorSide.Left:
                    {
                        StringsIds leftBody = new StringsIds("RieNotificationBodyCriticalErrorLeft");
                        ShowRieErrorDialog(leftBody, "DialogBoxRieNotificationLeft", taskCompletionSource);
                        break;
                    }
                    
                case RieErrorSide.Right:
                    {
                        StringsIds rightBody = new StringsIds("RieNotificationBodyCriticalErrorRight");
                        ShowRieErrorDialog(rightBody, "DialogBoxRieNotificationRight", taskCompletionSource);
                        break;
                    }

                case RieErrorSide.Both:
                    {
                        StringsIds bothBody = new StringsIds("RieNotificationBodyCriticalErrorBoth");
                        ShowRieErrorDialog(bothBody, "DialogBoxRieNotificationBoth", taskCompletionSource);
                        break;
                    }

                case RieErrorSide.None:
                    {
                        taskCompletionSource.SetResult(true);
                        break;
                    }
            }

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// The close command is kept in a field so that DismissRieErrorDialog can resolve this same
        /// task.
        /// </summary>
        private void ShowRieErrorDialog(StringsIds body, string uitestid, TaskCompletionSource<bool> taskCompletionSource)
        {
            if (_appStateManager.IsAppFocused)
            {
                StringsIds title = new StringsIds("RieNotificationTitleCriticalError");

                _closeDialogCommand = new MvvmCross.Core.ViewModels.MvxCommand(() =>
                {
                    _dialogIsVisible = false;
                    taskCompletionSource.SetResult(true);
                });

                var okButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConnectivityButtonOK"), _closeDialogCommand);

                _dialogIsVisible = true;
                DialogViewModel.ShowDialog(title, body, new DialogButtonViewModel[] { okButton }, uitestid);
            }
            else
            {
                taskCompletionSource.SetResult(false);
            }
        }

        /// <summary>
        /// Running the close command clears the visibility flag and completes the waiting
        /// ShowRieErrorDialog task with true.
        /// </summary>
        public void DismissRieErrorDialog()
        {
            if (_dialogIsVisible)
            {
                DialogViewModel.Close();
                _closeDialogCommand?.Execute();
            }
        }

        /// <summary>
        /// Uses the same body strings as the dialog; None, and any other value, sends nothing.
        /// </summary>
        public void SendRieErrorPushNotification(RieErrorSide earside)
        {
            switch (earside)
            {
                case RieErrorSide.Left:
                    {
                        StringsIds leftBody = new StringsIds("RieNotificationBodyCriticalErrorLeft");
                        SendRieErrorPushNotification(leftBody);
                        break;
                    }
                    
                case RieErrorSide.Right:
                    {
                        StringsIds rightBody = new StringsIds("RieNotificationBodyCriticalErrorRight");
                        SendRieErrorPushNotification(rightBody);
                        break;
                    }

                case RieErrorSide.Both:
                    {
                        StringsIds bothBody = new StringsIds("RieNotificationBodyCriticalErrorBoth");
                        SendRieErrorPushNotification(bothBody);
                        break;
                    }

                case RieErrorSide.None:
                default:
                    {
                        break;
                    }
            }
        }

        private void SendRieErrorPushNotification(StringsIds body)
        {
            StringsIds title = new StringsIds("RieNotificationTitleCriticalError");
            // Title and body are resolved to text and sent under the ReceiverError identifier.
            _localNotification.SendLocalNotification(title.Text, null, body.Text, LocalNotificationIdentifier.ReceiverError, true, null);
        }

        /// <summary>
        /// A null status, a status that is not NotOk, or both flags already set gives None. Both is
        /// returned even when one side was already shown. Example: Left/NotOk with the left flag
        /// false gives Left; once that flag is true it gives None.
        /// </summary>
        public RieErrorSide GetEarsideToShowDialogFor(RieStatus currentRieStatus)
        {
            if (currentRieStatus?.ErrorState == RieErrorState.NotOk)
            {
                bool didShowLeftRieErrorDialog = _persistenceManager.GetDidShowRieErrorDialog(RieErrorSide.Left);
                bool didShowRightRieErrorDialog = _persistenceManager.GetDidShowRieErrorDialog(RieErrorSide.Right);

                if (didShowLeftRieErrorDialog && didShowRightRieErrorDialog)
                {
                    return RieErrorSide.None;
                }

                if (currentRieStatus.HiSide == RieErrorSide.Both)
                {
                    return RieErrorSide.Both;
                }
                
                if (currentRieStatus.HiSide == RieErrorSide.Left)
                {
                    if (didShowLeftRieErrorDialog)
                    {
                        return RieErrorSide.None;
                    }
                    return RieErrorSide.Left;
                }

                if(currentRieStatus.HiSide == RieErrorSide.Right)
                {
                    if (didShowRightRieErrorDialog)
                    {
                        return RieErrorSide.None;
                    }
                    return RieErrorSide.Right;
                }
            }

            return RieErrorSide.None;
        }

        /// <summary>
        /// Applies the same rules as the dialog choice, but reads the separate push-notification
        /// flags.
        /// </summary>
        public RieErrorSide GetEarsideToSendPushNotificationFor(RieStatus currentRieStatus)
        {
            if (currentRieStatus?.ErrorState == RieErrorState.NotOk)
            {
                bool didPushLeftRieError = _persistenceManager.GetDidSendRieErrorPushNotification(RieErrorSide.Left);
                bool didPushRightRieError = _persistenceManager.GetDidSendRieErrorPushNotification(RieErrorSide.Right);

                if (didPushLeftRieError && didPushRightRieError)
                {
                    return RieErrorSide.None;
                }

                if (currentRieStatus.HiSide == RieErrorSide.Both)
                {
                    return RieErrorSide.Both;
                }

                if (currentRieStatus.HiSide == RieErrorSide.Left)
                {
                    if (didPushLeftRieError)
                    {
                        return RieErrorSide.None;
                    }
                    return RieErrorSide.Left;
                }

                if (currentRieStatus.HiSide == RieErrorSide.Right)
                {
                    if (didPushRightRieError)
                    {
                        return RieErrorSide.None;
                    }
                    return RieErrorSide.Right;
                }
            }

            return RieErrorSide.None;
        }
        
        /// <summary>
        /// A recovery to Ok clears both flag sets, so a later error can alert again.
        /// </summary>
        private void OnRieStatusChanged(object sender, EventArgs e)
        {
            ClearFlagsIfAllReceiversAreInOkState(_rieManager.CurrentRieStatus);
        }

        private void ClearFlagsIfAllReceiversAreInOkState(RieStatus currentRieStatus)
        {
            if (currentRieStatus?.ErrorState == RieErrorState.Ok)
            {
                ClearPersistedValues();
            }
        }

        private void OnHearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            if (hearingSystemConfiguration == HearingSystemConfiguration.None)
            {
                ClearPersistedValues();
            }
        }
        
        /// <summary>
        /// Resets the push flag first, then the dialog flag, each by passing Both.
        /// </summary>
        public void ClearPersistedValues()
        {
            _persistenceManager.SetDidSendRieErrorPushNotification(RieErrorSide.Both, false);
            _persistenceManager.SetDidShowRieErrorDialog(RieErrorSide.Both, false);
        }
    }
}
