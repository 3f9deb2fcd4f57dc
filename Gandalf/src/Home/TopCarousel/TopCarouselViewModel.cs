/*
 * Drives the top carousel of program items, keeping Items in step with the program definitions
 * offered by ProgramManager and fading all item titles in and out on touch.
 * ReflectProgramViewModel first resizes Items in MatchNumberOfItems, then fills them position by
 * position from ShownDefinitions in UpdateItemInformation, and each hearing-instrument event
 * override reruns it. Items call back into this owner: DoSelect turns an item's position back into
 * its shown definition and runs ProgramManager's click command, while DoMove and WasSelected
 * forward to commands assigned from outside. Title fading is a polling async loop that shares the
 * alpha and target-time fields with the touch handlers.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Gandalf.Home.Program;
using Gandalf.Managers.VolumeManager;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Model;
using CyveZo.App.Tracking.Gandalf.Extensions;

#endregion

namespace Gandalf.Home.TopCarousel
{
    public class TopCarouselViewModel : HIConnectedViewModel, IProgramItemViewModelOwner
    {

        #region  AnimationStuff

        const double AnimationDuration = 300; // How fast the animation should go. 
        const double AnimationDurationDelay = 1000; // Duration of delay before animation starts

        /// <summary>
        /// Alpha state shared by the touch handlers and RunTimerLoop: the loop interpolates from
        /// startLabelAlpha to targetLabelAlpha and writes currentLabelAlpha to every item.
        /// </summary>
        float targetLabelAlpha;
        float startLabelAlpha;
        float currentLabelAlpha;

        /// <summary>
        /// End time of the running fade. default(DateTime) marks that no loop is running, and
        /// RunTimerLoop resets it to that value when it finishes.
        /// </summary>
        DateTime targetLabelTime;

        #endregion


        #region Initializers

        public TopCarouselViewModel(IVolumeManager volumeManager) : base(volumeManager)
        {
            TouchDown = new MvxCommand(OnTouchDown);
            TouchUp = new MvvmCross.Core.ViewModels.MvxCommand(OnTouchUp);

            // ProgramManager must be assigned before the ReflectProgramViewModel call at the end
            // of the constructor, which reads it.
            ProgramManager = Mvx.GetSingleton<ProgramManager>();

            SelectProgramItemCommand = new MvvmCross.Core.ViewModels.MvxCommand<ProgramItemViewModel>(
                SelectProgramItem, CanSelectProgramItem);

            SelectionMoveCommand = new MvvmCross.Core.ViewModels.MvxCommand<uint>(MoveItem);
            SelectionMoveToSelectedCommand = new MvvmCross.Core.ViewModels.MvxCommand(MoveToSelected);

            EvaluateTopNudging = new MvvmCross.Core.ViewModels.MvxCommand(EvalNudgingAction);

            ReflectProgramViewModel();
        }


        #endregion


        #region Properties and Mvx Commands

        ObservableCollection<ProgramItemViewModel> items = new ObservableCollection<ProgramItemViewModel>();

        public ObservableCollection<ProgramItemViewModel> Items
        {
            get
            {
                return items;
            }
            // Replacing the collection raises no change notification.
            set
            {
                items = value;
            }
        }

        public IMvxCommand SelectProgramItemCommand { get; private set; }

        public MvxCommand EvaluateTopNudging { get; private set; }

        public MvxCommand<uint> SelectionMoveCommand { get; private set; }

        public MvxCommand SelectionMoveToSelectedCommand { get; private set; }

        /// <summary>
        /// Assigned from outside; WasSelected runs it only when it is set and CanExecute accepts
        /// the item.
        /// </summary>
        ICommand selectionChanged;

        public ICommand SelectionChanged
        {
            get
            {
                return selectionChanged;
            }

            set
            {
                this.selectionChanged = value;
            }
        }

        ICommand movedChanged;

        public ICommand MovedChanged
        {
            get
            {
                return movedChanged;
            }

            set
            {
                this.movedChanged = value;
            }
        }


        public ICommand TouchDown
        {
            get;
        }

        public ICommand TouchUp
        {
            get;
        }

        private bool evalNudging;

        public bool EvalNudging
        {
            get
            {
                return evalNudging;
            }
            // Notifies on every set, even with an unchanged value, so each EvalNudgingAction call
            // raises the notification again.
            set
            {
                evalNudging = value;
                RaisePropertyChanged(() => EvalNudging);
            }
        }

        #endregion


        #region Transition stuff

        void OnTouchDown()
        {
            // Touch down fades titles in over 300 ms.
            ApplyTargetAlphaAnimation(1.0f, AnimationDuration);
        }

        void OnTouchUp()
        {
            // Touch up holds the titles for 1000 ms and then fades them out during the final 300
            // ms of the 1300 ms span, because RunTimerLoop only interpolates within the last
            // AnimationDuration.
            ApplyTargetAlphaAnimation(0.0f, AnimationDuration + AnimationDurationDelay);
        }

        void ApplyTargetAlphaAnimation(float target, double timespan)
        {
            // Starting from the current alpha lets a reversed fade continue from wherever the
            // previous one had reached instead of jumping.
            startLabelAlpha = currentLabelAlpha;
            targetLabelAlpha = target;

            // While a loop is running and the target differs, only the end time is moved; the
            // running loop rereads targetLabelTime on each tick, so this branch starts no second
            // loop.
            if (targetLabelTime != default(DateTime) && currentLabelAlpha != targetLabelAlpha)
            {
                // Prolong the animation if we're animating
                DateTime now = DateTime.Now;
                targetLabelTime = now.AddMilliseconds(timespan + now.Subtract(targetLabelTime).TotalMilliseconds);
            }
            else
            {
                targetLabelTime = DateTime.Now.AddMilliseconds(timespan);
                RunTimerLoop();
            }
        }

        /// <summary>
        /// Polls every 25 ms until the end time passes. Because it is async void, it runs
        /// unobserved after the caller returns.
        /// </summary>
        async void RunTimerLoop()
        {
            while (true)
            {
                DateTime now = DateTime.Now;

                double milliSecondsLeft = targetLabelTime.Subtract(now).TotalMilliseconds;
                if (milliSecondsLeft < 0)
                {
                    // Snaps to the exact target and clears the end time, so the next touch takes
                    // the branch that starts a fresh loop.
                    currentLabelAlpha = targetLabelAlpha;
                    targetLabelTime = default(DateTime);
                    ApplyAlpha();
                    return; // Exit the loop.
                }
                else
                {
                    if (milliSecondsLeft < AnimationDuration)
                    {
                        // percent is the share of the fade still remaining: with 150 ms left of
                        // 300, percent is 0.5 and alpha sits halfway between start and target. It
                        // reaches the target as milliSecondsLeft approaches 0.
                        float percent = (float)(milliSecondsLeft / AnimationDuration);
                        currentLabelAlpha = targetLabelAlpha * (1 - percent) + startLabelAlpha * percent;
                        ApplyAlpha();
                    }

                    await Task.Delay(25);
                }
            }
        }

        void ApplyAlpha()
        {
            foreach (var item in items)
            {
                item.TitleAlpha = currentLabelAlpha;
            }
        }
        #endregion

        #region Event handlers

        bool CanSelectProgramItem(ProgramItemViewModel selectedProgram)
        {
            return selectedProgram.CanSelectProgram();
        }

        void SelectProgramItem(ProgramItemViewModel item)
        {
            DoSelect(item);
        }

        void EvalNudgingAction()
        {
            EvalNudging = true;
        }

        #endregion


        #region General methods

        internal void ReflectProgramViewModel()
        {

            // With no program manager or no definitions, the carousel is emptied.
            if (ProgramManager == null || ProgramManager.AvailableProgramDefinitions == null || ProgramManager.AvailableProgramDefinitions.Count == 0)
            {
                Items.Clear();
                return;
            }

            MatchNumberOfItems();
            UpdateItemInformation();
        }

        void MatchNumberOfItems()
        {
            // A disconnected system shows a single item.
            int itemsNeeded = ShowOnlyOneProgram() ? 1 : ProgramManager.AvailableProgramDefinitions.Count;
            IEnumerable<ProgramInformation> available = ProgramManager.AvailableProgramDefinitions.AsEnumerable();

            // Items are topped up to the full definition count before the mix-in filter runs and
            // are trimmed afterwards: six definitions with four surviving MixInMap grow Items to
            // six, then cut them to four.
            while (Items.Count < itemsNeeded)
            {
                var newItem = new ProgramItemViewModel(this, ColorStyles.Dark);
                Items.Add(newItem);
            }

            // Same condition as in ShownDefinitions (more than one shown program and mix-in
            // active), which keeps Items and the shown definitions the same length.
            if (itemsNeeded > 1 && ProgramManager.IsMixIn)
            {
                available = MixInMap(available);
                itemsNeeded = available.Count();
            }

            // Surplus items are removed from the end, so the items kept line up by position with
            // the shown program definitions.
            while (Items.Count > itemsNeeded)
            {
                Items.RemoveAt(Items.Count - 1);
            }
        }

        /// <summary>
        /// Yields the definitions in item order. When only one program is shown it returns the full
        /// list, and UpdateItemInformation stops after filling the single item.
        /// </summary>
        IEnumerable<ProgramInformation> ShownDefinitions()
        {
            IEnumerable<ProgramInformation> available = ProgramManager.AvailableProgramDefinitions.AsEnumerable();
            if (!ShowOnlyOneProgram() && ProgramManager.AvailableProgramDefinitions.Count > 1 && ProgramManager.IsMixIn)
            {
                available = MixInMap(available);
            }
            return available;
        }

        bool ShowOnlyOneProgram()
        {
            if (!ProgramManager.IsHIsConnected)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the program currently active on either side, plus any definition whose favorite
        /// program index, or its own index when it has no favorite, is below the manual program
        /// count.
        /// </summary>
        IEnumerable<ProgramInformation> MixInMap(IEnumerable<ProgramInformation> available)
        {
            return available.Where<ProgramInformation>(e =>
            {
                if (e == ProgramManager.AvailableProgramInformationLeft || e == ProgramManager.AvailableProgramInformationRight)
                {
                    return true;
                }
                if (e.Favorite != null && e.Favorite.ProgramIndex < HearingGlobals.NbOfHearingInstrumentManualPrograms)
                {
                    return true;
                }
                if (e.Favorite == null && e.Index < HearingGlobals.NbOfHearingInstrumentManualPrograms)
                {
                    return true;
                }
                return false;
            });
        }

        void MoveItem(uint environmentID)
        {
            // Unknown environment IDs are ignored.
            var item = Items.FirstOrDefault(x => x.EnvironmentId == environmentID);
            if (item != null)
                item.Moved = true;
        }

        void MoveToSelected()
        {
            var item = Items.FirstOrDefault(x => x.Selected == true);
            if (item != null)
                item.Moved = true;
        }

        void UpdateItemInformation()
        {
            int itemIndex = 0;

            IHearingInstrument hiLeft = HearingSystem.HILeft;
            IHearingInstrument hiRight = HearingSystem.HIRight;

            // An idle instrument is treated as absent, and with both idle the carousel is cleared.
            if (hiLeft.State == HearingInstrumentState.Idle) hiLeft = null;
            if (hiRight.State == HearingInstrumentState.Idle) hiRight = null;

            if (hiRight == null && hiLeft == null)
            {
                Items.Clear();
                return;
            }

            var currentProgramInformationLeft = this.ProgramManager.AvailableProgramInformationLeft;
            var currentProgramInformationRight = this.ProgramManager.AvailableProgramInformationRight;

            foreach (var programInformation in ShownDefinitions())
            {
                // Stops once every item is filled, which happens when ShownDefinitions yields more
                // entries than Items holds.
                if (itemIndex > items.Count - 1)
                    return;

                ProgramItemViewModel item = Items[itemIndex++];

                var programIndex = programInformation.Index;
                if (hiLeft != null) { var ignoreProgramSettings = hiLeft.AllPrograms[programIndex]; }
                if (hiRight != null) { var ignoreProgramSettings = hiRight.AllPrograms[programIndex]; }

                var currentLeft = programInformation == currentProgramInformationLeft;
                var currentRight = programInformation == currentProgramInformationRight;

                // An item counts as selected when either side is on its program.
                item.Selected = currentLeft || currentRight;
                // The side letter appears only when left and right run different programs. When
                // both run this program, or only one side has a current program, the letter is
                // hidden.
                if (currentLeft && currentProgramInformationRight != null && !currentRight)
                {
                    item.SideVisible = true;
                    item.SideLabel = new Gandalf.Classes.StringsIds("ProgramItemTopLeftLetter");
                }
                else if (currentRight && currentProgramInformationLeft != null && !currentLeft)
                {
                    item.SideVisible = true;
                    item.SideLabel = new Gandalf.Classes.StringsIds("ProgramItemTopRightLetter");
                }
                else
                {
                    item.SideVisible = false;
                }


                item.Favorite = programInformation.Favorite;

                item.ReflectBasedOnProgram(programInformation);

                item.ReflectEnabledState();
            }
        }
        #endregion


        #region HIConnectedViewModel overrides and overloads

        /// <summary>
        /// Refreshes item contents without resizing Items, unlike the other overrides.
        /// </summary>
        internal override void DefaultFeatureValuesChanged(IHearingInstrument instrument)
        {
            UpdateItemInformation();
        }

        internal override void BatteryChargingStateChanged(IHearingInstrument instrument)
        {
            // Each override lets the base class react first, then rebuilds both the item count and
            // the item contents.
            base.BatteryChargingStateChanged(instrument);
            ReflectProgramViewModel();
        }

        internal override void ConnectivityChanged(IHearingInstrument hearingInstrument)
        {
            base.ConnectivityChanged(hearingInstrument);
            ReflectProgramViewModel();
        }

        internal override void MixInStateChanged(IHearingInstrument instrument)
        {
            base.MixInStateChanged(instrument);
            ReflectProgramViewModel();
        }

        internal override void ProgramSelectionChanged(object source, EventArgs args)
        {
            base.ProgramSelectionChanged(source, args);
            ReflectProgramViewModel();
        }

        internal override void AvailableProgramCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.AvailableProgramCollectionChanged(sender, e);
            ReflectProgramViewModel();
        }


        #endregion


        #region IPrograItemViewModelOwner methods

        public void DoSelect(ProgramItemViewModel program)
        {
            this.DelayHearingUpdates(() =>
            {
                // The item's position is used as an index into the shown definitions, which
                // relies on items mirroring those definitions in order.
                var index = this.Items.IndexOf(program);
                var programInformation = ShownDefinitions().ElementAt(index);
                this.ProgramManager.TopCollectionViewItemClickCommand.Execute(programInformation);
                // The tracking event names the carousel as the source and reports whether
                // ProgramManager is in favorite mode.
                Tracker.ProgramEvent().ChangedProgram(
                    programInformation.Index,
                    programInformation.EnvironmentId,
                    "Carousel",
                    this.ProgramManager.IsInFavorite,
                    "SmartPhone");
            });
        }

        public void DoMove(ProgramItemViewModel program)
        {
            // Nothing happens unless a MovedChanged command has been assigned and accepts the
            // item.
            if (MovedChanged != null && MovedChanged.CanExecute(program))
            {
                MovedChanged.Execute(program);
            }
        }

        public void WasSelected(ProgramItemViewModel program)
        {
            // Selections are ignored while no instrument is connected or while the instruments are
            // charging.
            if (!HearingSystem.AnyConnectedHearingInstruments() || HearingSystem.IsHIsCharging())
                return;

            if (selectionChanged != null && selectionChanged.CanExecute(program))
            {
                selectionChanged.Execute(program);
            }
        }

        #endregion
    }
}
