/*
 * Backs a test page of boolean switches. Most of the values are read from persistence user
 * settings by key, and each toggle command reads its own property and writes the opposite value.
 * Terms of use go through the terms manager instead of a stored setting. The ongoing satisfy
 * switch writes to every instrument of the current hearing system. The constructor resolves the
 * managers, subscribes to hearing system changes and attaches to the current system. From then on,
 * a system swap or a change of instrument state, selected program or program list raises all
 * properties, so bindings re-read every value, and ViewDestroy removes these subscriptions.
 */
using System;
using Gandalf.Managers.CustomBrandManager;
using Gandalf.Managers.TermsManager;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using Cloud;
using Model;
using Persistence;
using Gandalf.Classes;
using Common;
using System.ComponentModel;
using static Common.Singleton;

namespace Gandalf.ViewModels
{
    public class TestPage3ViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        /// <summary>
        /// Resolved once in the constructor from the Mvx singletons; every setting getter and
        /// toggle below reads it.
        /// </summary>
        private IPersistenceManager persistenceManager;
        private IHearingModel hearingModel;
        /// <summary>
        /// The system last attached; AttachToHearingSystem replaces it, and the satisfy members and
        /// teardown read it.
        /// </summary>
        private IHearingSystem hearingSystem;
        private ITermsManager termsManager;
        /// <summary>
        /// Captured at attach time; the handler subscriptions are later removed through the system
        /// passed to DetachFromHearingSystem, not through these two fields.
        /// </summary>
        private IHearingInstrument hiLeft;
        private IHearingInstrument hiRight;
        /// <summary>
        /// Passed into the constructor rather than resolved; the last-fitted ID getters read its
        /// current registration info on every call.
        /// </summary>
        private readonly ICloudManager _cloudManager;

        /// <summary>
        /// Read from storage on each get, so once bindings re-read it, it shows the last value a
        /// toggle wrote; the same holds for the other setting properties below.
        /// </summary>
        public bool EntryFlowCompleted
        {
            get
            {
                return persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed");
            }
        }

        /// <summary>
        /// Constant true, like every other ToggleAllowed and Allowed flag on this page except
        /// OngoingSatisfyToggleAllowed.
        /// </summary>
        public bool EntryFlowCompletedToggleAllowed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Comes from the terms manager, so its toggle uses AcceptTerms and DeclineTerms rather
        /// than writing a setting.
        /// </summary>
        public bool TermsOfUseAccepted
        {
            get
            {
                return termsManager.IsTermsAccepted();
            }
        }

        public bool TermsOfUseAcceptedToggleAllowed
        {
            get
            {
                return true;
            }
        }

        public bool HideDemoLabel
        {
            get
            {
                return persistenceManager.GetUserSettingAsBool("settings.hide.demo.label");
            }
        }

        public bool HideDemoLabelToggleAllowed
        {
            get
            {
                return true;
            }
        }

        public bool FinderFirstTimeDialogShown
        {
            get
            {
                return persistenceManager.GetUserSettingAsBool("settings.finder.first.time.dialog.shown");
            }
        }

        public bool FinderFirstTimeDialogShownToggleAllowed
        {
            get
            {
                return true;
            }
        }

        public bool AutoProgramChangeDialogShown
        {
            get
            {
                return persistenceManager.GetUserSettingAsBool("settings.auto.program.change.dialog.shown");
            }
        }

        public bool AutoProgramChangeDialogShownToggleAllowed
        {
            get
            {
                return true;
            }
        }

        public bool NudgingAcceleratedMode
        {
            get
            {
                return persistenceManager.GetUserSettingAsBool("settings.nudging.accelerated.mode");
            }
        }

        public bool NudgingAcceleratedModeAllowed
        {
            get
            {
                return true;
            }
        }

        public bool RestartIntroScreenMode
        {
            get
            {
                // Same key that ToggleRestartIntroScreenForTestCompleted writes.
                return persistenceManager.GetUserSettingAsBool("settings.nudging.restart.intro.screens");
            }
        }

        public bool RestartIntroScreenModeAllowed
        {
            get
            {
                return true;
            }
        }

        public bool NudgingInDemoMode
        {
            get
            {
                return persistenceManager.GetUserSettingAsBool("settings.nudging.in.demo.mode");
            }
        }

        public bool NudgingInDemoModeAllowed
        {
            get
            {
                return true;
            }
        }

        public bool OngoingSatisfy
        {
            get
            {
                // The best-available instrument is looked up twice. When it is Disconnected the &&
                // stops after the first call, so the result is false whatever that instrument's
                // OngoingSatisfy flag holds.
                return
                    hearingSystem.GetHearingInstrumentWithBestAvailableState().State != HearingInstrumentState.Disconnected &&
                    hearingSystem.GetHearingInstrumentWithBestAvailableState().OngoingSatisfy;
            }
        }

        public bool OngoingSatisfyToggleAllowed
        {
            get
            {
                // The satisfy switch is offered only in demo mode with at least one paired
                // instrument, unlike the always-true flags above.
                return hearingModel.DemoMode && hearingSystem.AnyPairedHearingInstruments();
            }
        }

        public string LeftLastFittedId
        {
            get
            {
                AppRegistrationInfo appRegistrationInfo = _cloudManager.CurrentRegistrationInfo;

                // With no registration yet the getter yields null rather than an ID text;
                // otherwise the left model's LastFittedID is turned into a string.
                if (appRegistrationInfo == null)
                    return null;

                return appRegistrationInfo.HILeftModel.LastFittedID.ToString();
            }
        }

        public string RightLastFittedId
        {
            get
            {
                AppRegistrationInfo appRegistrationInfo = _cloudManager.CurrentRegistrationInfo;

                if (appRegistrationInfo == null)
                    return null;

                // Same steps as the left ID, but reading the right instrument model.
                return appRegistrationInfo.HIRightModel.LastFittedID.ToString();
            }
        }

        #region Commands

        public MvvmCross.Core.ViewModels.MvxCommand OnConsentForceLaunchCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnEntryFlowCompletedToggleCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnEntryFlowForceLaunchCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnTermsOfUseAcceptedToggleCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnHideDemoLabelToggleCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnFinderFirstTimeDialogShownToggleCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnAutoProgramChangeDialogShownToggleCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnOngoingSatisfyToggleCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnNudgingAccelaratedModeToggleCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnNudgingInDemoModeToggleCommand { get; private set; }
        public MvvmCross.Core.ViewModels.MvxCommand OnRestartIntroScreenForTestToggleCommand { get; private set; }
        #endregion Commands

        #region Init and destroy
        /// <summary>
        /// Commands are built and singletons resolved before AttachToHearingSystem runs. Attaching
        /// raises every property, and the getters then read persistenceManager, termsManager and
        /// hearingModel.
        /// </summary>
        public TestPage3ViewModel(ICloudManager cloudManager)
        {
            // Init commands
            OnConsentForceLaunchCommand = new MvvmCross.Core.ViewModels.MvxCommand(LaunchConsentFlow);
            OnEntryFlowCompletedToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleEntryFlowCompleted);
            OnEntryFlowForceLaunchCommand = new MvvmCross.Core.ViewModels.MvxCommand(LaunchEntryFlow);
            OnTermsOfUseAcceptedToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleTermsOfUseAccepted);
            OnHideDemoLabelToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleHideDemoLabel);
            OnFinderFirstTimeDialogShownToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleFinderFirstTimeDialogShown);
            OnAutoProgramChangeDialogShownToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleAutoProgramChangeDialogShown);
            OnOngoingSatisfyToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleOngoingSatisfy);
            OnNudgingAccelaratedModeToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleNudgingAccelaratedModeCompleted);
            OnNudgingInDemoModeToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleNudgingInDemoModeCompleted);
            OnRestartIntroScreenForTestToggleCommand = new MvvmCross.Core.ViewModels.MvxCommand(ToggleRestartIntroScreenForTestCompleted);

            persistenceManager = Mvx.GetSingleton<IPersistenceManager>();
            hearingModel = Mvx.GetSingleton<IHearingModel>();
            termsManager = Mvx.GetSingleton<ITermsManager>();
            _cloudManager = cloudManager;

            // Subscribed before the first attach so that later system swaps detach and re-attach
            // this page; ViewDestroy removes the handler again.
            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;

            AttachToHearingSystem(hearingModel.CurrentHearingSystem);
        }

        /// <summary>
        /// As async void the command returns at once; the entry flow manager comes from the awaited
        /// Singleton helper, and its restart command is run with false.
        /// </summary>
        private async void LaunchEntryFlow()
        {
            (await Get<Classes.IEntryFlowManager>()).RestartEntryFlowCommand.Execute(false);
        }

        private async void LaunchConsentFlow()
        {
            // The request is awaited inside the method, but the command that calls this async void
            // method does not wait for it.
            var consentManager = await Get<Model.Consent.IConsentManager>();
            await consentManager.RequestConsentAsync(Model.Consent.ConsentState.NotAsked, true);

        }

        /// <summary>
        /// The finalizer unsubscribes from the last attached system's instruments. It does not
        /// remove the CurrentHearingSystemChanged handler added in the constructor.
        /// </summary>
        ~TestPage3ViewModel()
        {
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// The hearing model and the instruments outlive the page, so their handlers go with its
        /// view; until then they keep it reachable and the finalizer does not run.
        /// </summary>
        public override void ViewDestroy()
        {
            // Removed before detaching, so that a later system change cannot re-attach instrument
            // handlers once they are gone.
            hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            DetachFromHearingSystem(hearingSystem);
            base.ViewDestroy();
        }
        #endregion Init and destroy

        #region Helpers
        void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            // Detach comes before attach. If old and new are the same system, each instrument
            // still ends with a single subscription.
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            // Every attach must be matched by a detach on the same system. C# events keep
            // duplicate handlers, so a second attach would trigger two refreshes per change.
            hearingSystem = newHearingSystem;

            hiLeft = hearingSystem.HILeft;
            hiRight = hearingSystem.HIRight;

            hiLeft.PropertyChanged += HearingInstrumentPropertyChanged;
            hiRight.PropertyChanged += HearingInstrumentPropertyChanged;

            // Bindings re-read all values, since OngoingSatisfy and its toggle flag now depend on
            // the new system.
            RaiseAllPropertiesChanged();
        }

        void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            // Unsubscribes through the instruments the given system holds now, not through the
            // hiLeft and hiRight fields.
            oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;
        }

        void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast uses as, so a sender of another type becomes null; hi is only used inside
            // the name lambdas below.
            var hi = sender as IHearingInstrument;

            // Only a change of state, selected program or program list triggers a full refresh;
            // other instrument property changes are ignored here.
            if ((e.PropertyName == PropertyUtility.GetPropertyName<HearingInstrumentState>(() => hi.State)) ||
                (e.PropertyName == PropertyUtility.GetPropertyName<ProgramIndex>(() => hi.SelectedProgramIndex)) ||
                (e.PropertyName == PropertyUtility.GetPropertyName<IReadOnlyList<IProgram>>(() => hi.AvailablePrograms)))
            {
                RaiseAllPropertiesChanged();
            }
        }

        private void ToggleRestartIntroScreenForTestCompleted()
        {
            // Each setting toggle reads its property and stores the inverse; for example, a stored
            // false is written back as true.
            persistenceManager.SetUserSetting("settings.nudging.restart.intro.screens", !RestartIntroScreenMode);
        }

        private void ToggleNudgingAccelaratedModeCompleted()
        {
            persistenceManager.SetUserSetting("settings.nudging.accelerated.mode", !NudgingAcceleratedMode);
        }

        private void ToggleNudgingInDemoModeCompleted()
        {
            persistenceManager.SetUserSetting("settings.nudging.in.demo.mode", !NudgingInDemoMode);
        }

        private void ToggleEntryFlowCompleted()
        {
            persistenceManager.SetUserSetting("settings.entry.flow.completed", !EntryFlowCompleted);
        }

        private void ToggleTermsOfUseAccepted()
        {
            // Checks the terms manager directly at click time and then calls the opposite action.
            if (termsManager.IsTermsAccepted())
            {
                termsManager.DeclineTerms();
            }
            else
            {
                termsManager.AcceptTerms();
            }
        }

        private void ToggleHideDemoLabel()
        {
            persistenceManager.SetUserSetting("settings.hide.demo.label", !HideDemoLabel);
            // Called after the write, so anything it reads from storage already holds the new
            // hide-label value.
            DemoModeHelper.Refresh();
        }

        private void ToggleFinderFirstTimeDialogShown()
        {
            persistenceManager.SetUserSetting("settings.finder.first.time.dialog.shown", !FinderFirstTimeDialogShown);
        }

        private void ToggleAutoProgramChangeDialogShown()
        {
            persistenceManager.SetUserSetting("settings.auto.program.change.dialog.shown", !AutoProgramChangeDialogShown);
        }

        private void ToggleOngoingSatisfy()
        {
            // One value, taken from the best-available instrument, decides the new state for all
            // instruments, so instruments that differed end up the same.
            bool ongoingSatisfyValue = hearingSystem.GetHearingInstrumentWithBestAvailableState().OngoingSatisfy;
            // The explicit HearingInstrument type in the foreach casts each element; an element of
            // another type throws InvalidCastException.
            foreach (HearingInstrument hearingInstrument in hearingSystem.HearingInstruments)
            {
                hearingInstrument.SetSatisfyActivated(!ongoingSatisfyValue);
                // Turning satisfy off (old value true) sets progress to short.MaxValue, which is
                // 32767 as a ushort; turning it on sets 0.
                hearingInstrument.SetSatisfyProgress(ongoingSatisfyValue ? (ushort)short.MaxValue : (ushort)0);
            }
        }
        #endregion Helpers
    }
}
