/*
 * Drives a test page that shows, for the left and right hearing instruments of the current hearing
 * system, ten program slots: four programs, three streamer slots and three phone slots, each with
 * name, availability and selection per side. The user can select a slot per side, toggle
 * availability of programs 2 to 4 and the streamers, and switch a mode that selects the same
 * program on both sides. The constructor builds the commands, takes the hearing model singleton,
 * attaches to the current system's instruments and fills the fixed ten-entry ProgramsList. Later
 * changes to an instrument's state, selection or available programs, or a swap of the whole
 * hearing system, copy the computed properties into the slot view models again and raise every
 * property. Attaching must happen before anything reads hiLeft or hiRight, and the list must hold
 * ten entries before it is filled.
 */
using Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.ComponentModel;
using Model;
using Gandalf.ViewModels.TestPage;

namespace Gandalf.ViewModels
{
    /// <summary>
    /// Most public properties are computed on each read from the cached instruments, so they hold
    /// no state of their own; they only reach bindings when RaiseAllPropertiesChanged runs or when
    /// ReCreateProgramsList copies them into ProgramsList.
    /// </summary>
    public class TestPage2ViewModel : MvxViewModel
    {
        /// <summary>
        /// Taken once from the Mvx singleton registry in the constructor and kept for the page's
        /// life; its CurrentHearingSystemChanged event is what swaps hearingSystem.
        /// </summary>
        IHearingModel hearingModel;
        /// <summary>
        /// Replaced whenever the model reports a new current system; IsProgramAvailable, the
        /// selection commands and the toggles all act through it.
        /// </summary>
        IHearingSystem hearingSystem;

        /// <summary>
        /// Cached from hearingSystem in AttachToHearingSystem and read by every per-side property,
        /// so they must be refreshed together with hearingSystem.
        /// </summary>
        IHearingInstrument hiLeft;
        IHearingInstrument hiRight;

        /// <summary>
        /// Gates every per-side availability and selection flag: with DemoMode false all of them
        /// read false, although names are still read.
        /// </summary>
        public bool DemoMode => hearingModel.DemoMode;

        /// <summary>
        /// A side counts as connected only in the Connected state, so any other state hides that
        /// side's availability and selection.
        /// </summary>
        public bool HIStateConnectedLeft => hiLeft.State == HearingInstrumentState.Connected;
        public bool HIStateConnectedRight => hiRight.State == HearingInstrumentState.Connected;
        /// <summary>
        /// Used by the phone slots, which skip the availability check that programs and streamers
        /// require.
        /// </summary>
        public bool DemoModeHIConnectedLeft => DemoMode && HIStateConnectedLeft;
        public bool DemoModeHIConnectedRight => DemoMode && HIStateConnectedRight;

        /// <summary>
        /// The side only contributes its connection; whether the program exists is read from
        /// whichever instrument IsProgramAvailable picks, so a connected left side can show a
        /// program as available because of the other side's data.
        /// </summary>
        public bool P1AvailableLeft => DemoMode && HIStateConnectedLeft && IsProgramAvailable(ProgramIndex.Program1);
        public bool P1AvailableRight => DemoMode && HIStateConnectedRight && IsProgramAvailable(ProgramIndex.Program1);

        /// <summary>
        /// Selection requires availability, so an instrument sitting on a program that is marked
        /// unavailable shows no selected slot at all.
        /// </summary>
        public bool P1SelectedLeft => P1AvailableLeft && hiLeft.SelectedProgramIndex == ProgramIndex.Program1;
        public bool P1SelectedRight => P1AvailableRight && hiRight.SelectedProgramIndex == ProgramIndex.Program1;

        public bool P2AvailableLeft => DemoMode && HIStateConnectedLeft && IsProgramAvailable(ProgramIndex.Program2);
        public bool P2AvailableRight => DemoMode && HIStateConnectedRight && IsProgramAvailable(ProgramIndex.Program2);

        public bool P2SelectedLeft => P2AvailableLeft && hiLeft.SelectedProgramIndex == ProgramIndex.Program2;
        public bool P2SelectedRight => P2AvailableRight && hiRight.SelectedProgramIndex == ProgramIndex.Program2;

        public bool P3AvailableLeft => DemoMode && HIStateConnectedLeft && IsProgramAvailable(ProgramIndex.Program3);
        public bool P3AvailableRight => DemoMode && HIStateConnectedRight && IsProgramAvailable(ProgramIndex.Program3);

        public bool P3SelectedLeft => P3AvailableLeft && hiLeft.SelectedProgramIndex == ProgramIndex.Program3;
        public bool P3SelectedRight => P3AvailableRight && hiRight.SelectedProgramIndex == ProgramIndex.Program3;

        public bool P4AvailableLeft => DemoMode && HIStateConnectedLeft && IsProgramAvailable(ProgramIndex.Program4);
        public bool P4AvailableRight => DemoMode && HIStateConnectedRight && IsProgramAvailable(ProgramIndex.Program4);

        public bool P4SelectedLeft => P4AvailableLeft && hiLeft.SelectedProgramIndex == ProgramIndex.Program4;
        public bool P4SelectedRight => P4AvailableRight && hiRight.SelectedProgramIndex == ProgramIndex.Program4;

        /// <summary>
        /// Streamer A maps to ProgramIndex.Streamer1, B to Streamer2 and C to Wireless; the same
        /// mapping is used by the names, commands and toggles below.
        /// </summary>
        public bool StreamerAAvailableLeft => DemoMode && HIStateConnectedLeft && IsProgramAvailable(ProgramIndex.Streamer1);
        public bool StreamerAAvailableRight => DemoMode && HIStateConnectedRight && IsProgramAvailable(ProgramIndex.Streamer1);

        public bool StreamerASelectedLeft => StreamerAAvailableLeft && hiLeft.SelectedProgramIndex == ProgramIndex.Streamer1;
        public bool StreamerASelectedRight => StreamerAAvailableRight && hiRight.SelectedProgramIndex == ProgramIndex.Streamer1;

        public bool StreamerBAvailableLeft => DemoMode && HIStateConnectedLeft && IsProgramAvailable(ProgramIndex.Streamer2);
        public bool StreamerBAvailableRight => DemoMode && HIStateConnectedRight && IsProgramAvailable(ProgramIndex.Streamer2);

        public bool StreamerBSelectedLeft => StreamerBAvailableLeft && hiLeft.SelectedProgramIndex == ProgramIndex.Streamer2;
        public bool StreamerBSelectedRight => StreamerBAvailableRight && hiRight.SelectedProgramIndex == ProgramIndex.Streamer2;

        public bool StreamerCAvailableLeft => DemoMode && HIStateConnectedLeft && IsProgramAvailable(ProgramIndex.Wireless);
        public bool StreamerCAvailableRight => DemoMode && HIStateConnectedRight && IsProgramAvailable(ProgramIndex.Wireless);

        public bool StreamerCSelectedLeft => StreamerCAvailableLeft && hiLeft.SelectedProgramIndex == ProgramIndex.Wireless;
        public bool StreamerCSelectedRight => StreamerCAvailableRight && hiRight.SelectedProgramIndex == ProgramIndex.Wireless;

        /// <summary>
        /// Phone slots show as selected whenever demo mode is on, the side is connected and the
        /// index matches, regardless of IsAvailable.
        /// </summary>
        public bool AutoPhoneSelectedLeft => DemoModeHIConnectedLeft && hiLeft.SelectedProgramIndex == ProgramIndex.AutomaticPhone;
        public bool AutoPhoneSelectedRight => DemoModeHIConnectedRight && hiRight.SelectedProgramIndex == ProgramIndex.AutomaticPhone;

        public bool IPhoneSelectedLeft => DemoModeHIConnectedLeft && hiLeft.SelectedProgramIndex == ProgramIndex.IPhone;
        public bool IPhoneSelectedRight => DemoModeHIConnectedRight && hiRight.SelectedProgramIndex == ProgramIndex.IPhone;

        public bool BTBSelectedLeft => DemoModeHIConnectedLeft && hiLeft.SelectedProgramIndex == ProgramIndex.BTBPhone;
        public bool BTBSelectedRight => DemoModeHIConnectedRight && hiRight.SelectedProgramIndex == ProgramIndex.BTBPhone;

        /// <summary>
        /// Names are read with no demo or connection check and no null check on the returned
        /// program, so GetProgramForIndex has to return a program for every index used here, for
        /// both sides.
        /// </summary>
        public string P1NameLeft => hiLeft.GetProgramForIndex(ProgramIndex.Program1).Name;
        public string P1NameRight => hiRight.GetProgramForIndex(ProgramIndex.Program1).Name;

        public string P2NameLeft => hiLeft.GetProgramForIndex(ProgramIndex.Program2).Name;
        public string P2NameRight => hiRight.GetProgramForIndex(ProgramIndex.Program2).Name;

        public string P3NameLeft => hiLeft.GetProgramForIndex(ProgramIndex.Program3).Name;
        public string P3NameRight => hiRight.GetProgramForIndex(ProgramIndex.Program3).Name;

        public string P4NameLeft => hiLeft.GetProgramForIndex(ProgramIndex.Program4).Name;
        public string P4NameRight => hiRight.GetProgramForIndex(ProgramIndex.Program4).Name;

        /// <summary>
        /// Same streamer-to-index mapping as the availability flags: A is Streamer1, B is
        /// Streamer2, C is Wireless.
        /// </summary>
        public string StreamerANameLeft => hiLeft.GetProgramForIndex(ProgramIndex.Streamer1).Name;
        public string StreamerANameRight => hiRight.GetProgramForIndex(ProgramIndex.Streamer1).Name;

        public string StreamerBNameLeft => hiLeft.GetProgramForIndex(ProgramIndex.Streamer2).Name;
        public string StreamerBNameRight => hiRight.GetProgramForIndex(ProgramIndex.Streamer2).Name;

        public string StreamerCNameLeft => hiLeft.GetProgramForIndex(ProgramIndex.Wireless).Name;
        public string StreamerCNameRight => hiRight.GetProgramForIndex(ProgramIndex.Wireless).Name;

        public string AutoPhoneNameLeft => hiLeft.GetProgramForIndex(ProgramIndex.AutomaticPhone).Name;
        public string AutoPhoneNameRight => hiRight.GetProgramForIndex(ProgramIndex.AutomaticPhone).Name;

        public string IPhoneNameLeft => hiLeft.GetProgramForIndex(ProgramIndex.IPhone).Name;
        public string IPhoneNameRight => hiRight.GetProgramForIndex(ProgramIndex.IPhone).Name;

        public string BTBNameLeft => hiLeft.GetProgramForIndex(ProgramIndex.BTBPhone).Name;
        public string BTBNameRight => hiRight.GetProgramForIndex(ProgramIndex.BTBPhone).Name;

        /// <summary>
        /// Side-independent availability, used as the ToggleAvailable value of each slot and in the
        /// toggle-allowed rules below.
        /// </summary>
        public bool P2Available => IsProgramAvailable(ProgramIndex.Program2);
        /// <summary>
        /// Programs 2 to 4 can only be switched on in order and off in reverse. Example: with P2
        /// and P3 available and P4 not, P2 is blocked because P3 is on, P3 is allowed because P2 is
        /// on and P4 is off, and P4 is allowed because P3 is on.
        /// </summary>
        public bool P2AvailableToggleAllowed => DemoMode && !P3Available;
        public bool P3Available => IsProgramAvailable(ProgramIndex.Program3);
        public bool P3AvailableToggleAllowed => DemoMode && P2Available && !P4Available;
        public bool P4Available => IsProgramAvailable(ProgramIndex.Program4);
        /// <summary>
        /// Unlike the other two rules, this one does not look at P4's own state, only at P3 being
        /// available.
        /// </summary>
        public bool P4AvailableToggleAllowed => DemoMode && P3Available;
        public bool StreamerAAvailable => IsProgramAvailable(ProgramIndex.Streamer1);
        public bool StreamerBAvailable => IsProgramAvailable(ProgramIndex.Streamer2);
        public bool StreamerCAvailable => IsProgramAvailable(ProgramIndex.Wireless);

        /// <summary>
        /// When true, every selection command sets the same program on both sides through the
        /// hearing system; it starts true only if both instruments have the same selected program
        /// at construction.
        /// </summary>
        bool e2eProgramEnabled;
        /// <summary>
        /// Read-only; the only change is in ToggleE2EProgramEnabled, which raises it itself.
        /// </summary>
        public bool E2EProgramEnabled => e2eProgramEnabled;

        /// <summary>
        /// Each command is built once in the constructor and handed to its slot view model by
        /// ReCreateProgramsList, so the slot and this property share the same instance.
        /// </summary>
        public MvxCommand OnP1LeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnP1RightButtonSelectedCommand { get; private set; }

        public MvxCommand OnP2LeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnP2RightButtonSelectedCommand { get; private set; }

        public MvxCommand OnP3LeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnP3RightButtonSelectedCommand { get; private set; }

        public MvxCommand OnP4LeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnP4RightButtonSelectedCommand { get; private set; }

        public MvxCommand OnStreamerALeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnStreamerARightButtonSelectedCommand { get; private set; }

        public MvxCommand OnStreamerBLeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnStreamerBRightButtonSelectedCommand { get; private set; }

        public MvxCommand OnStreamerCLeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnStreamerCRightButtonSelectedCommand { get; private set; }

        public MvxCommand OnAutoPhoneLeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnAutoPhoneRightButtonSelectedCommand { get; private set; }

        public MvxCommand OnIPhoneLeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnIPhoneRightButtonSelectedCommand { get; private set; }

        public MvxCommand OnBTBLeftButtonSelectedCommand { get; private set; }
        public MvxCommand OnBTBRightButtonSelectedCommand { get; private set; }


        /// <summary>
        /// Only programs 2 to 4 and the three streamers get availability toggles; program 1 and the
        /// phone slots keep whatever toggle values the slot view model starts with.
        /// </summary>
        public MvxCommand OnP2AvailableToggleCommand { get; private set; }
        public MvxCommand OnP3AvailableToggleCommand { get; private set; }
        public MvxCommand OnP4AvailableToggleCommand { get; private set; }
        public MvxCommand OnStreamerAAvailableToggleCommand { get; private set; }
        public MvxCommand OnStreamerBAvailableToggleCommand { get; private set; }
        public MvxCommand OnStreamerCAvailableToggleCommand { get; private set; }

        /// <summary>
        /// Bound to the both-sides switch; it runs ToggleE2EProgramEnabled directly instead of
        /// through a lambda.
        /// </summary>
        public MvxCommand OnE2EProgramSwitchToggleCommand { get; private set; }

        /// <summary>
        /// The caller must detach the previous system first, since this method only adds handlers
        /// and never removes any; otherwise the old instruments keep calling into this page.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            // Stored before the instruments are read, because hiLeft and hiRight come from the new
            // system.
            hearingSystem = newHearingSystem;

            hiLeft = hearingSystem.HILeft;
            hiRight = hearingSystem.HIRight;

            // The same handler serves both sides; it uses only the property name, not which side
            // raised it.
            hiLeft.PropertyChanged += HearingInstrumentPropertyChanged;
            hiRight.PropertyChanged += HearingInstrumentPropertyChanged;

            // Raised at once so bindings re-read every computed property against the new
            // instruments.
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Uses the instruments of the system passed in rather than hiLeft and hiRight, so it still
        /// reaches the old instruments after the cached fields point elsewhere.
        /// </summary>
        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;
        }

        /// <summary>
        /// The ten entries are made once and then only mutated, never replaced or reordered, so the
        /// view keeps bound to the same objects while their fields are rewritten.
        /// </summary>
        public ObservableCollection<TestPageProgramViewModel> ProgramsList { get; set; } = new ObservableCollection<TestPageProgramViewModel>();

        /// <summary>
        /// Commands are created first because ReCreateProgramsList copies them into the slots;
        /// built later, the slots would hold null commands.
        /// </summary>
        public TestPage2ViewModel()
        {
            OnP1LeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.Program1));
            OnP1RightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.Program1));

            OnP2LeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.Program2));
            OnP2RightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.Program2));

            OnP3LeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.Program3));
            OnP3RightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.Program3));

            OnP4LeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.Program4));
            OnP4RightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.Program4));

            OnStreamerALeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.Streamer1));
            OnStreamerARightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.Streamer1));

            OnStreamerBLeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.Streamer2));
            OnStreamerBRightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.Streamer2));

            OnStreamerCLeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.Wireless));
            OnStreamerCRightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.Wireless));

            OnAutoPhoneLeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.AutomaticPhone));
            OnAutoPhoneRightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.AutomaticPhone));

            OnIPhoneLeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.IPhone));
            OnIPhoneRightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.IPhone));

            OnBTBLeftButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Left, ProgramIndex.BTBPhone));
            OnBTBRightButtonSelectedCommand = new MvxCommand(() => SetSelectedProgramIndex(HearingInstrumentSide.Right, ProgramIndex.BTBPhone));

            OnP2AvailableToggleCommand = new MvxCommand(() => ToggleProgramAvailable(ProgramIndex.Program2));
            OnP3AvailableToggleCommand = new MvxCommand(() => ToggleProgramAvailable(ProgramIndex.Program3));
            OnP4AvailableToggleCommand = new MvxCommand(() => ToggleProgramAvailable(ProgramIndex.Program4));
            OnStreamerAAvailableToggleCommand = new MvxCommand(() => ToggleProgramAvailable(ProgramIndex.Streamer1));
            OnStreamerBAvailableToggleCommand = new MvxCommand(() => ToggleProgramAvailable(ProgramIndex.Streamer2));
            OnStreamerCAvailableToggleCommand = new MvxCommand(() => ToggleProgramAvailable(ProgramIndex.Wireless));
            OnE2EProgramSwitchToggleCommand = new MvxCommand(ToggleE2EProgramEnabled);

            // The model is fetched before attaching, because the initial hearing system comes from
            // it.
            hearingModel = Mvx.GetSingleton<IHearingModel>();
            // Subscribed for the page's lifetime and removed in ViewDestroy.
            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            // Must come before the both-sides check and the list fill, which both read hiLeft and
            // hiRight.
            AttachToHearingSystem(hearingModel.CurrentHearingSystem);
            // Starts in both-sides mode only when both instruments already agree, so entering the
            // page never changes either instrument's selection.
            e2eProgramEnabled = (hiLeft.GetSelectedProgram().Index == hiRight.GetSelectedProgram().Index);

            // Add test page program view models
            for (int i = 0; i < 10; ++i)
                ProgramsList.Add(new TestPageProgramViewModel());

            // Runs only after the loop above has added ten entries, since it indexes the list up
            // to slot 9.
            ReCreateProgramsList();
        }

        ~TestPage2ViewModel()
        {
            // Runs only once nothing holds the page; detaches from whichever system is current at
            // that time.
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// The hearing model and the instruments outlive the page, so their handlers go with its
        /// view; until then they keep it reachable and the finalizer does not run.
        /// </summary>
        public override void ViewDestroy()
        {
            // Removed first so a system swap arriving during teardown cannot re-attach handlers to
            // new instruments.
            hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            DetachFromHearingSystem(hearingSystem);
            base.ViewDestroy();
        }

        /// <summary>
        /// The order matters: handlers leave the old instruments before the new ones are hooked up,
        /// and the slot list is rebuilt last so it reads the new instruments; attaching has already
        /// raised all properties by then.
        /// </summary>
        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
            ReCreateProgramsList();
        }

        /// <summary>
        /// Only State, SelectedProgramIndex and AvailablePrograms trigger a refresh; any other
        /// property change on either instrument is ignored.
        /// </summary>
        private void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // hi serves only as the target of the expressions that produce property names; its
            // value is not otherwise read.
            IHearingInstrument hi = sender as IHearingInstrument;

            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.SelectedProgramIndex) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.AvailablePrograms)
            )
            {
                // The slot list is refreshed before all properties are raised, so both views
                // update from the same instrument state.
                ReCreateProgramsList();
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// In both-sides mode the side is ignored and the hearing system sets the program on both;
        /// otherwise only the instrument for the given side changes.
        /// </summary>
        private void SetSelectedProgramIndex(HearingInstrumentSide side, ProgramIndex programIndex)
        {
            if (e2eProgramEnabled)
            {
                hearingSystem.SetSelectedProgramIndex(programIndex, true);
            }
            else
            {
                // Looks the instrument up through the current hearing system rather than using
                // hiLeft or hiRight.
                hearingSystem.GetHearingInstrumentForSide(side).SelectedProgramIndex = programIndex;
            }
        }

        /// <summary>
        /// Reads from the instrument that GetHearingInstrumentWithBestAvailableState returns; a
        /// disconnected instrument short-circuits to false before its program list is queried.
        /// </summary>
        private bool IsProgramAvailable(ProgramIndex programIndex)
        {
            IHearingInstrument hi = hearingSystem.GetHearingInstrumentWithBestAvailableState();

            return hi.State != HearingInstrumentState.Disconnected &&
                   hi.GetProgramForIndex(programIndex).IsAvailable;
        }

        /// <summary>
        /// Flips one program's availability on every instrument to the same value, taken from a
        /// single reading before the loop. If that flip turns off a program that any instrument has
        /// selected, both sides are moved to Program1.
        /// </summary>
        private void ToggleProgramAvailable(ProgramIndex programIndex)
        {
            // Read once, so every instrument gets the same new value even if their own flags
            // disagreed before the toggle.
            bool available = IsProgramAvailable(programIndex);
            bool userSelectedProgramNeedsToChange = false;
            // Fixed fallback: whichever side lost its selection, both sides end up on Program1.
            ProgramIndex userSelectedProgramIndexForOtherSideThanSource = ProgramIndex.Program1;

            // The loop variable's concrete type casts each element, so every instrument in the
            // system must be a HearingInstrument, and each program returned must be a Program for
            // the SetIsAvailable call on the next line to work.
            foreach (HearingInstrument hi in hearingSystem.HearingInstruments)
            {
                (hi.GetProgramForIndex(programIndex) as Program).SetIsAvailable(!available);
                // Set only when the program is being turned off and this instrument currently has
                // it selected; turning a program on never forces a reselection.
                if (available && hi.SelectedProgramIndex == programIndex)
                {
                    userSelectedProgramNeedsToChange = true;
                }

                // Each instrument is notified after its own availability change, before the next
                // instrument is processed.
                hi.RaiseAvailableProgramsPropertyChanged();
            }
            (hearingSystem as HearingSystem).RaiseFittingChangedEvent();

            // If the user selected program is making unavailable, we need to switch to another available program
            if (userSelectedProgramNeedsToChange)
            {
                // Runs once after the loop and after the fitting-changed event. Example: left on
                // Program3, right on Program1, toggling Program3 off sets the flag from the left
                // side, and both sides are then set to Program1.
                hearingSystem.SetSelectedProgramIndex(userSelectedProgramIndexForOtherSideThanSource, true);
            }
        }

        /// <summary>
        /// Turning the mode on aligns both sides when they differ; turning it off leaves both
        /// instruments as they are.
        /// </summary>
        private void ToggleE2EProgramEnabled()
        {
            // Alignment is needed only when entering the mode with mismatched selections; if both
            // sides already match, nothing is sent to the instruments.
            if (!e2eProgramEnabled && hiLeft.GetSelectedProgram().Index != hiRight.GetSelectedProgram().Index)
            {
                // The program to share is taken from the instrument with the best state. Example:
                // left on program 2, right on program 3, and the best-state instrument being the
                // right one, so both sides go to program 3.
                IProgram program = hearingSystem.GetHearingInstrumentWithBestAvailableState().GetSelectedProgram();
                hearingSystem.SetSelectedProgramIndex(program.Index, true);
            }
            // Flipped after any alignment, so the selection call above runs while the mode is
            // still off.
            e2eProgramEnabled = !e2eProgramEnabled;
            // Raised by hand because the property is computed from the field and has no setter.
            RaisePropertyChanged(() => E2EProgramEnabled);
        }

        /// <summary>
        /// Copies the computed per-side flags, names and commands into the fixed slots. Slots 0 to
        /// 3 are indexed by casting the ProgramIndex values, so those values must fall within the
        /// ten slots; the streamer and phone slots use the literal positions 4 to 9.
        /// </summary>
        private void ReCreateProgramsList()
        {
            // Program 1 gets no availability toggle, so this slot's toggle fields keep their
            // initial values.
            TestPageProgramViewModel testPageProgramViewModel = ProgramsList[(int)ProgramIndex.Program1];
            testPageProgramViewModel.AvailableLeft = P1AvailableLeft;
            testPageProgramViewModel.AvailableRight = P1AvailableRight;
            testPageProgramViewModel.NameLeft = P1NameLeft;
            testPageProgramViewModel.NameRight = P1NameRight;
            testPageProgramViewModel.SelectedLeft = P1SelectedLeft;
            testPageProgramViewModel.SelectedRight = P1SelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnP1LeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnP1RightButtonSelectedCommand;

            testPageProgramViewModel = ProgramsList[(int)ProgramIndex.Program2];
            testPageProgramViewModel.AvailableLeft = P2AvailableLeft;
            testPageProgramViewModel.AvailableRight = P2AvailableRight;
            testPageProgramViewModel.NameLeft = P2NameLeft;
            testPageProgramViewModel.NameRight = P2NameRight;
            testPageProgramViewModel.SelectedLeft = P2SelectedLeft;
            testPageProgramViewModel.SelectedRight = P2SelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnP2LeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnP2RightButtonSelectedCommand;

            // ToggleAvailable is the side-independent flag, while AvailableLeft and AvailableRight
            // above also depend on demo mode and each side's connection.
            testPageProgramViewModel.AvailableToggleCommand = OnP2AvailableToggleCommand;
            testPageProgramViewModel.ToggleAvailable = P2Available;

            testPageProgramViewModel = ProgramsList[(int)ProgramIndex.Program3];
            testPageProgramViewModel.AvailableLeft = P3AvailableLeft;
            testPageProgramViewModel.AvailableRight = P3AvailableRight;
            testPageProgramViewModel.NameLeft = P3NameLeft;
            testPageProgramViewModel.NameRight = P3NameRight;
            testPageProgramViewModel.SelectedLeft = P3SelectedLeft;
            testPageProgramViewModel.SelectedRight = P3SelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnP3LeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnP3RightButtonSelectedCommand;

            testPageProgramViewModel.AvailableToggleCommand = OnP3AvailableToggleCommand;
            testPageProgramViewModel.ToggleAvailable = P3Available;

            testPageProgramViewModel = ProgramsList[(int)ProgramIndex.Program4];
            testPageProgramViewModel.AvailableLeft = P4AvailableLeft;
            testPageProgramViewModel.AvailableRight = P4AvailableRight;
            testPageProgramViewModel.NameLeft = P4NameLeft;
            testPageProgramViewModel.NameRight = P4NameRight;
            testPageProgramViewModel.SelectedLeft = P4SelectedLeft;
            testPageProgramViewModel.SelectedRight = P4SelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnP4LeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnP4RightButtonSelectedCommand;

            testPageProgramViewModel.AvailableToggleCommand = OnP4AvailableToggleCommand;
            testPageProgramViewModel.ToggleAvailable = P4Available;

            // Streamer A always lands in slot 4, whatever value ProgramIndex.Streamer1 has.
            testPageProgramViewModel = ProgramsList[4];
            testPageProgramViewModel.AvailableLeft = StreamerAAvailableLeft;
            testPageProgramViewModel.AvailableRight = StreamerAAvailableRight;
            testPageProgramViewModel.NameLeft = StreamerANameLeft;
            testPageProgramViewModel.NameRight = StreamerANameRight;
            testPageProgramViewModel.SelectedLeft = StreamerASelectedLeft;
            testPageProgramViewModel.SelectedRight = StreamerASelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnStreamerALeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnStreamerARightButtonSelectedCommand;

            testPageProgramViewModel.AvailableToggleCommand = OnStreamerAAvailableToggleCommand;
            testPageProgramViewModel.ToggleAvailable = StreamerAAvailable;

            // Streamer B always lands in slot 5.
            testPageProgramViewModel = ProgramsList[5];
            testPageProgramViewModel.AvailableLeft = StreamerBAvailableLeft;
            testPageProgramViewModel.AvailableRight = StreamerBAvailableRight;
            testPageProgramViewModel.NameLeft = StreamerBNameLeft;
            testPageProgramViewModel.NameRight = StreamerBNameRight;
            testPageProgramViewModel.SelectedLeft = StreamerBSelectedLeft;
            testPageProgramViewModel.SelectedRight = StreamerBSelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnStreamerBLeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnStreamerBRightButtonSelectedCommand;

            testPageProgramViewModel.AvailableToggleCommand = OnStreamerBAvailableToggleCommand;
            testPageProgramViewModel.ToggleAvailable = StreamerBAvailable;

            // Streamer C always lands in slot 6 and uses the Wireless program index throughout.
            testPageProgramViewModel = ProgramsList[6];
            testPageProgramViewModel.AvailableLeft = StreamerCAvailableLeft;
            testPageProgramViewModel.AvailableRight = StreamerCAvailableRight;
            testPageProgramViewModel.NameLeft = StreamerCNameLeft;
            testPageProgramViewModel.NameRight = StreamerCNameRight;
            testPageProgramViewModel.SelectedLeft = StreamerCSelectedLeft;
            testPageProgramViewModel.SelectedRight = StreamerCSelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnStreamerCLeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnStreamerCRightButtonSelectedCommand;

            testPageProgramViewModel.AvailableToggleCommand = OnStreamerCAvailableToggleCommand;
            testPageProgramViewModel.ToggleAvailable = StreamerCAvailable;

            // Phone slots get no availability toggle, so their toggle fields keep their initial
            // values.
            testPageProgramViewModel = ProgramsList[7];
            // Phone slots are marked available on both sides at all times, even outside demo mode
            // or while disconnected, though their selected flags still require both.
            testPageProgramViewModel.AvailableLeft = true;
            testPageProgramViewModel.AvailableRight = true;
            testPageProgramViewModel.NameLeft = AutoPhoneNameLeft;
            testPageProgramViewModel.NameRight = AutoPhoneNameRight;
            testPageProgramViewModel.SelectedLeft = AutoPhoneSelectedLeft;
            testPageProgramViewModel.SelectedRight = AutoPhoneSelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnAutoPhoneLeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnAutoPhoneRightButtonSelectedCommand;

            // Same handling as the slot above, for the IPhone program index.
            testPageProgramViewModel = ProgramsList[8];
            testPageProgramViewModel.AvailableLeft = true;
            testPageProgramViewModel.AvailableRight = true;
            testPageProgramViewModel.NameLeft = IPhoneNameLeft;
            testPageProgramViewModel.NameRight = IPhoneNameRight;
            testPageProgramViewModel.SelectedLeft = IPhoneSelectedLeft;
            testPageProgramViewModel.SelectedRight = IPhoneSelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnIPhoneLeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnIPhoneRightButtonSelectedCommand;

            // Last of the ten slots, for the BTBPhone program index, with the same
            // always-available handling.
            testPageProgramViewModel = ProgramsList[9];
            testPageProgramViewModel.AvailableLeft = true;
            testPageProgramViewModel.AvailableRight = true;
            testPageProgramViewModel.NameLeft = BTBNameLeft;
            testPageProgramViewModel.NameRight = BTBNameRight;
            testPageProgramViewModel.SelectedLeft = BTBSelectedLeft;
            testPageProgramViewModel.SelectedRight = BTBSelectedRight;
            testPageProgramViewModel.LeftButtonSelectedCommand = OnBTBLeftButtonSelectedCommand;
            testPageProgramViewModel.RightButtonSelectedCommand = OnBTBRightButtonSelectedCommand;
        }
    }
}
