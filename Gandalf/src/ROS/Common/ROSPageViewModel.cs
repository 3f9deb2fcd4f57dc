/*
 * Gives the page view models of a ROS flow a shared base: a per-flow state object of type TState,
 * looked up by Guid in a TManager store, plus factory methods for the toolbar buttons that move
 * through, leave or cancel the flow. A page receives the flow id through Init, which fetches the
 * state. A continue button creates the state when it is missing, records the launcher and passes
 * the same id to the next page, so consecutive pages share one state object. CancelFlow removes
 * that state from the store, and the cancel and close buttons route through it. A static cloud
 * manager is resolved once per closed generic type, and ShowViewModel drops a navigation request
 * while another is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cloud;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Model;

namespace Gandalf.ROS.Common
{
    // poor man's autowire. this abstract class serves as a facade for the services needed by all(?) ROS-views
    public abstract class ROSPageViewModel<TManager, TState> : PageViewModelBase
        where TManager : NavigationStateManager<Guid, TState> // note that the state manager is required, since this is assumed to usually be non-null
        where TState : PageViewModelNavigationStateBase, new() // note that the state object is not required, and should never be assumed to be non-null
    {
        /// <summary>
        /// Created in the static constructor for each closed generic type, so every TManager/TState
        /// combination gets its own logger.
        /// </summary>
        private static readonly ILogger logger;

        /// <summary>
        /// Guards ShowViewModel against double taps; volatile so a write from one thread is seen by
        /// the next check. It is reset once the base navigation returns, whether it succeeded or
        /// failed.
        /// </summary>
        private volatile bool preventShowViewModel;

        /// <summary>
        /// Hook for derived pages, where an empty result means nothing is reported.
        /// RsrPageViewModel.CancelFlow sends a Leave tracking event with this text only when it is
        /// non-empty.
        /// </summary>
        protected virtual string LeaveView()
        {
            return string.Empty;
        }

        /// <summary>
        /// Drops the flow's entry from the shared store, so later lookups by the same id fail, then
        /// hands over to the base. StateData itself stays assigned on this instance. With no state
        /// there is nothing to remove and only the base runs.
        /// </summary>
        protected override void CancelFlow()
        {
            if (StateData != null)
            {
                Guid id = StateData.Id;
                StateDataManager.Remove(id);
                logger.Trace("ROSPageViewModel has removed state data with id: {0}", id);
            }

            base.CancelFlow();
        }

        /// <summary>
        /// Hands the page's PageElements collection to the base class as its element list.
        /// </summary>
        protected override ObservableCollection<PageElementViewModel> Elements { get { return PageElements; } }

        /// <summary>
        /// Runs once per closed generic type. It blocks on the singleton task, so the first use of
        /// the type waits until the cloud manager is available. A failure, including one that Wait
        /// wraps in an AggregateException, is logged and leaves CloudManager null, so static users
        /// must allow for null.
        /// </summary>
        static ROSPageViewModel()
        {
            logger = LogProvider.LogManager.GetLogger<ROSPageViewModel<TManager, TState>>();

            try
            {
                Task<ICloudManager> t = Singleton.Get<ICloudManager>();
                t.Wait();
                CloudManager = t.Result;
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get CloudManager with exception");
                CloudManager = null;
            }
        }

        /// <summary>
        /// Prefers the manager registered as an Mvx singleton, so every page of a flow reads the
        /// same store. The fallback as-cast yields a non-null value only when TManager is exactly
        /// NavigationStateManager&lt;Guid, TState&gt;; for a derived TManager type it gives null.
        /// </summary>
        protected ROSPageViewModel() : base()
        {
            try
            {
                // this will only work if someone, somewhere, has registered the state data manager implementation with an Mvx singleton
                StateDataManager = Mvx.GetSingleton<TManager>();
            }
            catch (Exception)
            {
                // do similar to what the Mvx.IocConstruct extension method does: attempt new()'ing it. if this is the case, the intent
                // is that every viewmodel creates its own instance of the state data manager, which isn't the design intent we want :)
                StateDataManager = new NavigationStateManager<Guid, TState>() as TManager;
            }
        }

        /// <summary>
        /// Guid.Empty means no flow: the lookup is skipped and StateData keeps its current value.
        /// An unknown id is only traced, not treated as an error. OnInitComplete runs in every
        /// case, found or not, so overrides must cope with a null StateData.
        /// </summary>
        public virtual void Init(PageViewModelInitArguments args)
        {
            if (args.FlowId != Guid.Empty)
            {
                TState stateData;
                if (StateDataManager.TryGetItem(args.FlowId, out stateData))
                    this.StateData = stateData;
                else
                    logger.Trace("Flow with id '{0}' not found", args.FlowId);
            }
            logger.Trace("--- PageViewModel.Init for Flow with id '{0}'", args.FlowId);
            OnInitComplete();
        }

        /// <summary>
        /// Called at the end of Init and, in RsrPageViewModel, again after demo mode is left, so
        /// overrides should be safe to run more than once.
        /// </summary>
        protected virtual void OnInitComplete() { }

        /// <summary>
        /// Null until Init finds the flow or a continue button starts a new one.
        /// </summary>
        protected TState StateData { get; set; }
        protected TManager StateDataManager { get; set; }
        /// <summary>
        /// Shared by all instances of the same closed type, and null if resolution failed in the
        /// static constructor.
        /// </summary>
        protected static ICloudManager CloudManager { get; private set; }

        // use this to specify the correct init arguments in case the next view model needs to use the collected state data
        protected PageViewModelInitArguments CreateNextPageArgs()
        {
            // Requires StateData to be set. The next page's Init uses this id to fetch the same
            // state object.
            return new PageViewModelInitArguments
            {
                FlowId = StateData.Id
            };
        }

        protected ToolbarButtonViewModel CreateGoToPreviousButton(Alignment alignment = Alignment.Left)
        {
            // Closes only this page and leaves the flow's state in the store, so the previous page
            // still finds it. The button is disabled while IsBusy is true.
            PageButtonCommand goBack = new SimplePageButtonCommand(
                execute: m => Close(this), 
                canExecute: m => !IsBusy);

            IconViewModel arrowleft = new IconViewModel { IconName = "icon_arrow_left_circle_s", NormalColor = SharedThemeManager.LightTheme.Brand };
            LabelViewModel prevLabel = new LabelViewModel
            {
                Text = new StringsIds("ROSNewRSRButtonPrevious"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter
            };

            return CreateButton(goBack, prevLabel, arrowleft, ToolbarButtonType.Standard, alignment, Alignment.Left);
        }

        protected ToolbarButtonViewModel CreateFooterTitle(StringsIds title, Alignment alignment = Alignment.Center)
        {
            PageButtonCommand showTitle = new SimplePageButtonCommand(
                execute: null,
                canExecute: null);

            // An empty icon model still counts as an icon for CreateButton's label-or-icon check.
            IconViewModel none = new IconViewModel();
            LabelViewModel titleLabel = new LabelViewModel
            {
                Text = title,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter
            };

            return CreateButton(showTitle, titleLabel, none, ToolbarButtonType.Standard, alignment, Alignment.Left);
        }

        protected ToolbarButtonViewModel CreateCancelButton(Alignment alignment = Alignment.Right)
        {
            // Always enabled, and it cancels at once without asking.
            // CreateCancelButtonWithConfirmation is the variant that shows a dialog first.
            PageButtonCommand cancel = new SimplePageButtonCommand(
                execute: m => CancelFlow(),
                canExecute: m => true);

            IconViewModel close = new IconViewModel { IconName = "icon_close_m", NormalColor = SharedThemeManager.LightTheme.Element };

            // Icon-only button: the null label is allowed because an icon is supplied.
            return CreateButton(cancel, null, close, ToolbarButtonType.Cancel, alignment, Alignment.Left);
        }

        protected ToolbarButtonViewModel CreateCancelButtonWithConfirmation(
            StringsIds dialogTitle,
            StringsIds dialogMessageBinaural,
            StringsIds dialogMessageMonaural,
            StringsIds cancelButtonText,
            StringsIds okButtonText, string uitestid,
            Action okAction = null,
            Alignment alignment = Alignment.Right)
        {
            PageButtonCommand cancel = new SimplePageButtonCommand(
                execute: m =>
                {
                    // Set before the dialog opens. The completion handler uses it to tell whether
                    // the dialog is still the active interaction.
                    IsDisplayingDialog = true;
                    // Blocks on the hearing model task. With fewer than two paired instruments,
                    // for example one, the monaural message is chosen; two or more select the
                    // binaural one.
                    var model = Singleton.Get<Model.IHearingModel>().Result;
                    bool isMonarual = model.CurrentHearingSystem.GetPairedHearingInstruments().Count < 2;
                    // Captured by both button commands. The completion handler reads whatever the
                    // last tapped button stored, and the value stays false if the dialog closes
                    // without a tap.
                    bool userHasConfirmed = false;
                    MvxCommand closeWithoutCancelCommand = new MvxCommand(() => userHasConfirmed = false);
                    MvxCommand closeWithCancelCommand = new MvxCommand(() => userHasConfirmed = true);
                    // The confirming (ok) button comes first. The declining button at index 1 gets
                    // the bold font set below.
                    List<DialogButtonViewModel> buttons = new List<DialogButtonViewModel>
                    {
                        DialogViewModelInitArguments.CreateDefaultButton(okButtonText, closeWithCancelCommand, true),
                        DialogViewModelInitArguments.CreateDefaultButton(cancelButtonText, closeWithoutCancelCommand, true),
                    };

                    var selectorFont = SharedThemeManager.LightTheme.FontStyles.Button2;
                    selectorFont.Weight = "Bold";
                    buttons[1].Label.FontStyle = selectorFont;

                    Action<DialogViewModel> confirmCancelDialogClosed = dlg =>
                    {
                        // the case we are handling here is when the user has managed to navigate away before tapping
                        // either of the two buttons in the 'exit' dialog. 
                        if (!IsDisplayingDialog)
                        {
                            return;
                        }

                        // blocking navigation here allows us to cancel out of the flow in a controlled ("deliberate") manner
                        if (userHasConfirmed)
                        {
                            // Installed before IsDisplayingDialog is cleared and before the cancel
                            // action runs, so the exit proceeds with navigation blocked.
                            NavigationStrategy = new ManualNavigationBlockedStrategy(() => { }) { IsNavigationBlockedValue = true };
                        }

                        IsDisplayingDialog = false;

                        if (userHasConfirmed)
                        {
                            // okAction replaces CancelFlow rather than running beside it, so a
                            // caller that passes one must end the flow itself if that is needed.
                            if (okAction != null)
                            {
                                okAction();
                            }
                            else
                            {
                                CancelFlow();
                            }
                        }
                    };

                    DialogViewModel.ShowDialog(
                        dialogTitle,
                        isMonarual ? dialogMessageMonaural : dialogMessageBinaural,
                        buttons,
                        orientation: GNOrientation.Horizontal,
                        uitestid: uitestid,
                        completionHandler: confirmCancelDialogClosed);
                },
                                                    canExecute: m => true);

            IconViewModel close = new IconViewModel { IconName = "icon_close_m", NormalColor = SharedThemeManager.LightTheme.Element };

            // Unlike CreateCancelButton, this leaves iconAlignment at CreateButton's default.
            return CreateButton(cancel, null, close, ToolbarButtonType.Cancel, alignment);
        }


        protected ToolbarButtonViewModel CreateRftCancelButtonWithConfirmation(Action okAction = null)
        {
            // Preset for the RFT abort dialog. It differs from the RFU preset only in the body
            // string keys.
            return CreateCancelButtonWithConfirmation(
                dialogTitle: new StringsIds("RFXInstallationErrorAbortNotificationTitle"),
                dialogMessageBinaural: new StringsIds("RFTInstallationErrorAbortNotificationBody"),
                dialogMessageMonaural: new StringsIds("RFTInstallationErrorAbortNotificationBodySingle"),

                cancelButtonText: new StringsIds("RFXInstallationErrorAbortNotificationDeclineButtonText"),
                okButtonText: new StringsIds("RFXInstallationErrorAbortNotificationConfirmButtonText"),
                okAction: okAction, alignment: Alignment.Right, uitestid: UITestIDs.DialogBoxHiInstallationAbort);
        }

        protected ToolbarButtonViewModel CreateRfuCancelButtonWithConfirmation(Action okAction = null)
        {
            return CreateCancelButtonWithConfirmation(
                dialogTitle: new StringsIds("RFXInstallationErrorAbortNotificationTitle"),
                dialogMessageBinaural: new StringsIds("RFUInstallationErrorAbortNotificationBody"),
                dialogMessageMonaural: new StringsIds("RFUInstallationErrorAbortNotificationBodySingle"),

                cancelButtonText: new StringsIds("RFXInstallationErrorAbortNotificationDeclineButtonText"),
                okButtonText: new StringsIds("RFXInstallationErrorAbortNotificationConfirmButtonText"),
                okAction: okAction, alignment: Alignment.Right, uitestid: UITestIDs.DialogBoxHiInstallationAbort);
        }

        protected ToolbarButtonViewModel CreateRsrCancelButtonWithConfirmation(Action okAction = null)
        {
            // The RSR preset uses the same body for monaural and binaural systems, so the
            // paired-instrument count does not change the text.
            return CreateCancelButtonWithConfirmation(
                dialogTitle: new StringsIds("FPRAbortAlertHeader"),
                dialogMessageBinaural: new StringsIds("ROSNewRSRAbortAlertBody"),
                dialogMessageMonaural: new StringsIds("ROSNewRSRAbortAlertBody"),
                cancelButtonText: new StringsIds("FPRAbortAlertButtonLabelDontClose"),
                okButtonText: new StringsIds("RemoteOptimizationRFXInstallationLabelCloseAfterInstall"),

                okAction: okAction, alignment: Alignment.Right, uitestid: UITestIDs.DialogBoxAbort);
        }

        /// <summary>
        /// The constraint limits targets to pages sharing this TManager/TState pair, so the next
        /// page can find the flow state by id.
        /// </summary>
        protected ToolbarButtonViewModel CreateContinueButton<T>(Alignment alignment = Alignment.Right, bool includeIcon = true, StringsIds text = null) where T : ROSPageViewModel<TManager, TState>
        {
            return CreateDynamicContinueButton(() => typeof(T), alignment, includeIcon, text);
        }

        /// <summary>
        /// The resolver is called on each tap rather than once, so the target page can depend on
        /// state at that moment.
        /// </summary>
        protected ToolbarButtonViewModel CreateDynamicContinueButton(Func<Type> viewModelResolveFunc, Alignment alignment = Alignment.Right, bool includeIcon = true, StringsIds text = null)
        {
            if (viewModelResolveFunc == null) throw new ArgumentNullException("viewModelResolveFunc");

            PageButtonCommand goNext = new SimplePageButtonCommand(
                execute: m =>
                {
                    // note that the implied contract is that every ROSPageViewModel has a state data object - or at least gets one
                    // assigned in its init method. if it doesn't, a new one is started so the flow can continue to the next view model
                    if (StateData == null)
                    {
                        // The new state is registered in the shared store under a fresh Guid, so
                        // the next page's Init can look it up.
                        StateData = StateDataManager.StartNew(Guid.NewGuid());
                    }

                    if ( StateData.Launcher == null )
                    {
                        // Only the first page that continues records itself. Later pages keep the
                        // original launcher, which RsrPageViewModel.CancelFlow closes.
                        StateData.Launcher = this;
                    }

                    // The notification is skipped when navigation is blocked, but ShowViewModel is
                    // still attempted below.
                    if ( !NavigationBlocked )
                    {
                        NavigationWillOccur();
                    }
                    ShowViewModel(viewModelResolveFunc(), new PageViewModelInitArguments
                    {
                        FlowId = StateData.Id // this is the change towards getting rid of the guid as payload for the view model init method
                    });
                },
                canExecute: m => !NavigationBlocked);

            // Without the icon, CreateButton still accepts the button because the label is always
            // set.
            IconViewModel arrowright = includeIcon ? new IconViewModel { IconName = "icon_arrow_right_circle_s", NormalColor = SharedThemeManager.LightTheme.Brand } : null;
            LabelViewModel nextLabel = new LabelViewModel
            {
                Text = text ?? new StringsIds("ROSNewRSRButtonNext"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight
            };
            return CreateButton(goNext, nextLabel, arrowright, ToolbarButtonType.Navigation, alignment, Alignment.Right);
        }

        /// <summary>
        /// Hides the base ShowViewModel to add the double-tap guard. It returns the base result, or
        /// false when a request is already pending.
        /// </summary>
        protected bool ShowViewModel(Type viewModelType, object parameterValuesObject, IMvxBundle presentationBundle = null)
        {
            //If more clicks then only one is obey
            if (preventShowViewModel)
            {
                // A second tap during a pending navigation ends here, and the caller sees the same
                // false as for a failed navigation.
                logger.Trace("Already showing view model, bailing out");
                return false;
            }
            else
                preventShowViewModel = true;

            if (base.ShowViewModel(viewModelType, parameterValuesObject, presentationBundle))
            {
                preventShowViewModel = false;
                return true;
            }
            preventShowViewModel = false;
            return false;
        }

        protected ToolbarButtonViewModel CreateStartButton(
            Action<PageViewModelBase> execute,
            Func<PageViewModelBase, bool> canExecute = null,
            Alignment alignment = Alignment.Center,
            StringsIds text = null)
        {
            // A null canExecute means the button is always enabled.
            PageButtonCommand startRequest = new SimplePageButtonCommand(execute, m => canExecute == null || canExecute(m));

            LabelViewModel startLabel = CreateButtonLabel(
                text ?? new StringsIds("RemoteOptimizationRFXInstallationButtonStart"),
                SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight);

            // There is no icon, so the label is what lets CreateButton accept this button.
            return CreateButton(startRequest, startLabel, null, ToolbarButtonType.Standard, alignment, Alignment.Left);
        }

        /// <summary>
        /// Unlike CreateContinueButton&lt;T&gt;, T has no constraint here.
        /// </summary>
        protected ToolbarButtonViewModel CreateDynamicStartButton<T>(Alignment alignment = Alignment.Center, StringsIds text = null)
        {
            return CreateDynamicStartButton(() => typeof(T), alignment, text);
        }

        protected ToolbarButtonViewModel CreateDynamicStartButton(Func<Type> viewModelResolveFunc, Alignment alignment = Alignment.Center, StringsIds text = null)
        {
            // Reuses the continue logic (state creation, launcher, flow id) and then restyles the
            // button: the icon is removed and the text replaced. The continue font, Navigation
            // type and right icon alignment remain.
            ToolbarButtonViewModel startButton = CreateDynamicContinueButton(viewModelResolveFunc, alignment, true, null);
            startButton.Icon = null;
            startButton.Label.Text = text ?? new StringsIds("RemoteOptimizationRFXInstallationButtonStart");
            return startButton;
        }

        protected ToolbarButtonViewModel CreateCloseButton(Action additionalAction = null)
        {
            PageButtonCommand close = new SimplePageButtonCommand(vm =>
            {
                // Read before CancelFlow, because RsrPageViewModel.CancelFlow sets StateData to
                // null and the launcher parent could no longer be reached afterwards.
                IMvxViewModel launcher = StateData?.LauncherParent;

                CancelFlow();

                if (launcher != null)
                {
                    Close(launcher);
                }
                // Runs after the flow is cancelled and the launcher parent is closed.
                additionalAction?.Invoke();
            }, vm => true);

            LabelViewModel closeLabel = CreateBoldButtonLabel(new StringsIds("RemoteOptimizationRFXInstallationLabelCloseAfterInstall"));
            return CreateButton(close, closeLabel, null, ToolbarButtonType.Standard, Alignment.Center, Alignment.Left);
        }

        protected ToolbarButtonViewModel CreateButton(
            PageButtonCommand cmd,
            LabelViewModel label = null,
            IconViewModel icon = null,
            ToolbarButtonType type = ToolbarButtonType.Standard,
            Alignment alignment = Alignment.Default,
            Alignment iconAlignment = Alignment.Left)
        {
            // At least one of label or icon is required. The command and alignments are taken as
            // given.
            if (label == null && icon == null) throw new InvalidOperationException("Creating a page button without either a label or an icon is not allowed");

            ToolbarButtonViewModel button = new ToolbarButtonViewModel
            {
                ButtonType = type,
                Click = cmd,
                HorizontalAlignment = alignment,
                Label = label,
                Icon = icon,
                IconHorizontalAlignment = iconAlignment,
            };

            return button;
        }

        /// <summary>
        /// Standard button font. The alternate and bold variants below use the toolbar center and
        /// action-right styles instead.
        /// </summary>
        protected LabelViewModel CreateButtonLabel(StringsIds text)
        {
            return CreateButtonLabel(text, SharedThemeManager.LightTheme.FontStyles.Button1);
        }

        protected LabelViewModel CreateAlternateButtonLabel(StringsIds text)
        {
            return CreateButtonLabel(text, SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter);
        }

        protected LabelViewModel CreateBoldButtonLabel(StringsIds text)
        {
            return CreateButtonLabel(text, SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight);
        }

        protected LabelViewModel CreateButtonLabel(StringsIds text, FontStyle style)
        {
            return new LabelViewModel
            {
                FontStyle = style,
                Text = text
            };
        }
    }
}
