/*
 * Keeps a collection of card view models in step with the program manager's available program
 * definitions and the state of the left and right hearing instruments. Every hearing-system
 * notification handled here ends in ReflectProgramViewModel. So does a call-status change in MixIn
 * mode. That method resizes the card list, refreshes each card from its program, picks the
 * selected card, and sets device-slider and smart-button visibility. Touch and selection commands
 * pass the chosen card's program definition index back to ProgramManager commands. Volume methods
 * show and hide volume overlays on the selected card's center cards, and smart adjustments are
 * applied or undone on both instruments inside DelayHearingUpdates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels;
using Gandalf.Managers.VolumeManager;
using Gandalf.ViewModels.Home.Cards;
using System.Collections.Generic;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Platform;
using Gandalf.Managers.CallManager;
using System.Collections.Specialized;
using System.ComponentModel;
using Gandalf.Home.SmartAdjust;
using Gandalf.Classes;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.Home
{
    public class CardsViewModel : HIConnectedViewModel
    {
        /// <summary>
        /// The collection is cleared in place when there are no programs, but MatchNumberOfCards
        /// swaps it for a new instance through Cards, so views have to follow both
        /// collection-change and property-change notifications.
        /// </summary>
        private ObservableCollection<CardViewModel> cards = new ObservableCollection<CardViewModel>();
        private int selectedIndex;
        private HomeViewModel owner;
        /// <summary>
        /// Read only by CardSelectedInFreeFlow, where it decides between switching the program at
        /// once and only reporting the paged item.
        /// </summary>
        private bool changeImmediately;
        private ICallManager callManager;

        public ObservableCollection<CardViewModel> Cards {
            get {
                return cards;
            }
            set {
                // Notifies only when a different collection instance is assigned; edits inside the
                // same collection do not raise Cards.
                if (cards != value) {
                    cards = value;
                    RaisePropertyChanged(() => Cards);
                }
            }
        }

        public bool ChangeImmediately {
            get {
                return changeImmediately;
            }
            set {
                changeImmediately = value;
            }
        }

        public int SelectedIndex {
            get { return selectedIndex; }
            // The value is not range-checked; the SelectedCard getter is what copes with an index
            // outside the list.
            set
            {
                selectedIndex = value;
                base.RaisePropertyChanged(() => SelectedIndex); 
            }
        }

        public CardViewModel SelectedCard {
            get {
                // Returns the card at the index while it is in range. When it is out of range and
                // there is exactly one card, that card is returned; otherwise the result is null.
                // Example: three cards with index 5 give null, and one card with index 2 gives
                // cards[0].
                if ((cards != null) && (cards.Count > selectedIndex))
                {
                    return cards[selectedIndex];
                } else if (cards.Count == 1)
                {
                    return cards[0];
                }
               
                return null;
            }

            set {
                // Values not in the collection, including null, leave the selection unchanged. A
                // card with a definition index selects the first card sharing that index, which
                // may be an earlier card than the one passed in.
                if (cards.IndexOf(value) >= 0) {
                    if (value.AvailableProgramDefinitionIndex > -1) {
                        SelectedIndex = cards.IndexOf(cards.FirstOrDefault(x => x.AvailableProgramDefinitionIndex == value.AvailableProgramDefinitionIndex));
                        RaisePropertyChanged(() => SelectedCard);  
                    } else {
                        SelectedIndex = cards.IndexOf(value);
                        RaisePropertyChanged(() => SelectedCard);    
                    }
                }
                    
            }
           
        }
        public MvxCommand<CardViewModel> OnTouchStart {
            get;
            private set;
        }

        public MvxCommand<CardViewModel> OnTouchEnd {
            get;
            private set;
        }

        public MvxCommand<CardViewModel> OnCardSelected {
            get;
            private set;
        }

        public MvxCommand<CardViewModel> OnCardSelectedFreeFlow {
            get;
            private set;
        }

        /// <summary>
        /// The owner is stored before ReflectProgramViewModel runs, because
        /// ReflectDeviceSliderState writes to it. The call-manager subscription is weak, so it does
        /// not keep this view model alive.
        /// </summary>
        public CardsViewModel(IVolumeManager volumeManager, HomeViewModel owner) : base(volumeManager)
        {
            this.owner = owner;
            OnTouchStart = new MvxCommand<CardViewModel>(TouchStart);
            OnTouchEnd = new MvxCommand<CardViewModel>(TouchEnd);
            OnCardSelected = new MvxCommand<CardViewModel>(CardSelected);
            OnCardSelectedFreeFlow = new MvxCommand<CardViewModel>(CardSelectedInFreeFlow);

            callManager = Mvx.GetSingleton<ICallManager>();
            callManager.WeakSubscribe(CallStatusListener);
            ReflectProgramViewModel();
        }

        /// <summary>
        /// Dragging only makes sense when there is more than one card to move between.
        /// </summary>
        void TouchStart(CardViewModel card)
        {
            if (cards.Count > 1)
            {
                ProgramManager.StartDraggingCommand.Execute();
            }
        }

        void TouchEnd(CardViewModel card)
        {
            if (cards.Count > 1)
            {
                // If the touched card has become the selected one, nothing is reported. Otherwise
                // the currently selected card's program index is committed as the centered page.
                if (SelectedCard == card) {
                    return;
                }

                ProgramManager.CommonCenterPagedItemChangedCommand.Execute(SelectedCard.AvailableProgramDefinitionIndex);
            }

        }

        /// <summary>
        /// Does nothing with a single card. Otherwise the index is set before the paged-item
        /// command runs, and SelectedCard is raised afterwards so bindings read the new card.
        /// </summary>
        public void CardSelected(CardViewModel card)
        {
            if (cards.Count > 1)
            {
                SelectedIndex = cards.IndexOf(card);
                ProgramManager.CommonCenterPagedItemChangedCommand.Execute(card.AvailableProgramDefinitionIndex);
                RaisePropertyChanged(() => SelectedCard);
            }
        }

        public void CardSelectedInFreeFlow(CardViewModel card)
        {
            if (cards.Count > 1)
            {
                SelectedIndex = cards.IndexOf(card);
                // When changing immediately, the program for the card's definition index is
                // selected through the item-click command, with hearing updates delayed around it.
                // Otherwise only the paged item is reported.
                if (changeImmediately)
                {
                    DelayHearingUpdates(() => {
                        ProgramManager.TopCollectionViewItemClickCommand.Execute(ProgramManager.GetProgramInformationForIndex(card.AvailableProgramDefinitionIndex));
                    });
                } else
                {
                    ProgramManager.CommonCenterPagedItemChangedCommand.Execute(card.AvailableProgramDefinitionIndex); 
                }
                RaisePropertyChanged(() => SelectedCard);
            }
           
        }

        /// <summary>
        /// Called when the user finishes a volume change. It keeps the final value on the selected
        /// card and hides every volume overlay on all cards and their center cards.
        /// </summary>
        internal void VolumeChangedByUser(StringsIds value, bool left, bool right)
        {
            if (SelectedCard != null)
            {
                SelectedCard.CenterVolume = value;
            }
            foreach(CardViewModel model in cards)
            {
                foreach(CenterCardViewModel ccm in model.CenterCards)
                {
                    ccm.CenterVolumeVisible = false;
                    ccm.LeftVolumeLabelVisible = false;
                    ccm.RightVolumeLabelVisible = false;
                }
                model.CenterVolumeVisible = false;
            }
        }
        internal void VolumeChangingByUser(StringsIds value, bool left, bool right)
        {
            // The split view needs the instruments in different programs and at least two center
            // cards on the selected card. Left drives center card 0 and right drives center card
            // 1. If neither flag is set, only the card-level overlay is turned on.
            if (ProgramManager.IsHiInTwoDifferentPrograms() && SelectedCard != null && SelectedCard.CenterCards.Count > 1)
            {
                SelectedCard.CenterVolumeVisible = true;
                SelectedCard.CenterVolume = value;
                if (left)
                {
                    var ccm = SelectedCard.CenterCards[0];
                    ccm.CenterVolume = value;
                    ccm.CenterVolumeVisible = true;
                    ccm.LeftVolumeLabelVisible = false;
                    ccm.RightVolumeLabelVisible = false;
                    SelectedCard.CenterVolumeVisible = true;
                } else if (right)
                {
                    var ccm = SelectedCard.CenterCards[1];
                    ccm.CenterVolume = value;
                    ccm.CenterVolumeVisible = true;
                    ccm.LeftVolumeLabelVisible = false;
                    ccm.RightVolumeLabelVisible = false;
                    SelectedCard.CenterVolumeVisible = true;
                }

            } else if (SelectedCard == null)
            {
                return;
            }else 
            {
                // In the single view, center card 0 must exist. Its side labels follow the left
                // and right flags.
                var ccm = SelectedCard.CenterCards[0];
                ccm.CenterVolume = value;
                ccm.CenterVolumeVisible = true;
                ccm.LeftVolumeLabelVisible = left;
                ccm.RightVolumeLabelVisible = right;
                SelectedCard.CenterVolumeVisible = true;
            }     
        }

        internal override void BatteryChargingStateChanged(Model.IHearingInstrument instrument)
        {
            // The card contents are rebuilt after the base class has handled the notification; the
            // same pattern is used by the other overrides below.
            base.BatteryChargingStateChanged(instrument);
            // Update battery icon
            ReflectProgramViewModel();
        }
        internal override void ConnectivityChanged(Model.IHearingInstrument hearingInstrument)
        {
            base.ConnectivityChanged(hearingInstrument);
            ReflectProgramViewModel();
        }
        internal override void MicrophoneVolumeChanged(Model.IHearingInstrument hearingInstrument)
        {
            base.MicrophoneVolumeChanged(hearingInstrument);
            ReflectProgramViewModel();
        }

        internal override void GainInfoChanged(Model.IHearingInstrument instrument)
        {
            base.GainInfoChanged(instrument);
            ReflectProgramViewModel();
        }

        internal void VolumeAdjustedByUser()
        {
            ReflectProgramViewModel();
        }

        internal void ReflectProgramViewModel()
        {
            // Without a program manager, without program definitions, or with an unpaired system,
            // all cards are removed and nothing else is refreshed.
            if (ProgramManager == null || ProgramManager.AvailableProgramDefinitions == null || ProgramManager.AvailableProgramDefinitions.Count == 0 || HearingSystem.GetHearingSystemConfiguration() == Model.HearingSystemConfiguration.Unpaired)
            {
                cards.Clear();
                return;
            }


            // The card count is matched first, because UpdateCardInformation fills existing cards
            // by position and does not add any.
            MatchNumberOfCards();

            // The setter ignores null, so if no card holds the left or right program, the previous
            // selection stays.
            SelectedCard = UpdateCardInformation();
            ReflectDeviceSliderState();
            // Visibility is decided after every card has been refreshed, and smart buttons are
            // then rebuilt only for the selected card.
            SetIfSmartButtonsAreDisplayed();

            if (SelectedCard != null)
            {
                SelectedCard.UpdateSmartButtons(SelectedCard.ProgramInformation);
            }
        }

        private void ReflectDeviceSliderState()
        {
            owner.DeviceVisible = IProgramExtensions.GetDeviceVisibility(HearingSystem, true);
        }

        bool HiHasDeviceToShow(Model.IHearingInstrument hi) {
            var program = hi.GetSelectedProgram();
            // True only when the instrument's state is known and its selected program has a device
            // type other than NoDevice and reports HasDevice.
            return hi.State != Model.HearingInstrumentState.UnknownState && program.DeviceType != Model.ProgramDeviceType.NoDevice && program.HasDevice;
        }

        private void SetIfSmartButtonsAreDisplayed()
        {
            foreach (CardViewModel cardViewModel in Cards) {
                // Smart buttons show only on non-dual cards that have at least one button; dual
                // cards also have their buttons emptied.
                if (cardViewModel.SmartButtons.Count > 0 && !cardViewModel.IsDualCard) {
                    cardViewModel.SmartButtonsVisible = true;
                } else {
                    cardViewModel.SmartButtonsVisible = false;
                    if (cardViewModel.IsDualCard) {
                        cardViewModel.SmartButtons.Clear();
                    }
                }
            }
        }

        IEnumerable<ProgramInformation> MixInMap(IEnumerable<ProgramInformation> available)
        {
            // Keeps the programs selected on either side, plus programs whose favorite slot, or
            // plain index when there is no favorite, is below 4. Example: a program whose favorite
            // slot is 6 survives only while it is selected on the left or right.
            return available.Where(e => e == ProgramManager.AvailableProgramInformationLeft || e == ProgramManager.AvailableProgramInformationRight ||
                                             (e.Favorite != null && e.Favorite.ProgramIndex < 4 ) || (e.Favorite == null && e.Index < 4 ) );
        }

        private CardViewModel UpdateCardInformation()
        {
            CardViewModel sCard = null;
            if (cards.Count > 0)
            {
                // In one-card mode the first card shows both sides' programs, and no card is
                // returned for selection.
                if (ShowOneCard())
                {
                    Cards.FirstOrDefault().ReflectState(ProgramManager.AvailableProgramInformationLeft, ProgramManager.AvailableProgramInformationRight);
                }
                else
                {
                    int i = 0;
                    var programs = ProgramManager.AvailableProgramDefinitions;
                    IEnumerable<ProgramInformation> pis = programs.AsEnumerable();
                    // The MixIn filter is applied only when there is more than one program, which
                    // matches the condition in MatchNumberOfCards.
                    if (pis.Count() > 1 && ProgramManager.IsMixIn) {
                        pis = MixInMap(pis);
                    }
                    foreach (ProgramInformation pi in
                        pis.Where(x => !ProgramManager.IsAutoProgram(x)))
                    {
                        // Cards are filled in order, and programs left over after the last card
                        // are skipped.
                        if (Cards.Count() != i)
                        {
                            CardViewModel card = cards[i++];
                            // The stored index is the position in the full definitions list, not
                            // in the filtered list. Example: with definitions A, Auto, B, the
                            // cards get 0 and 2.
                            card.AvailableProgramDefinitionIndex = programs.IndexOf(pi);

                            if (pi == ProgramManager.AvailableProgramInformationLeft || pi == ProgramManager.AvailableProgramInformationRight)
                            {
                                // If several cards match the left or right program, the last one
                                // found becomes the selection.
                                sCard = card;
                            }
                                
                            UpdateCardInformation(card, pi);
                        }
                    }
                } 
            }
            return sCard;
        }

        private void UpdateCardInformation(CardViewModel cardToUpdate, ProgramInformation pi)
        {
            cardToUpdate.ReflectState(pi);
        }

        private void MatchNumberOfCards()
        {
             IEnumerable<ProgramInformation> pis = ProgramManager.AvailableProgramDefinitions.AsEnumerable();
            // Starts from all definitions. One-card mode uses 1, and a left/right split between an
            // auto and a normal program uses one fewer.
            int i = pis.Count();
            if (ShowOneCard())
            {
                i = 1;
            }
            else if (ShowMulitpleCardsForOneAutoProgram()) {
                i --;
            }

            // In MixIn mode with more than one card, the count becomes the number of non-auto
            // programs surviving MixInMap.
            if (i > 1 && ProgramManager.IsMixIn) {
                pis = pis = MixInMap(pis);
                i = pis.Count(x => !ProgramManager.IsAutoProgram(x));
            }
          
            if (i != cards.Count)
            {
                // Existing cards are copied across so they keep their identity. New cards are
                // appended and extra ones are trimmed from the end, and the new list is published
                // through Cards.
                ObservableCollection<CardViewModel> updatedList = new ObservableCollection<CardViewModel>();
                foreach (CardViewModel card in cards)
                {
                    updatedList.Add(card);
                }
                while (updatedList.Count < i)
                {
                    updatedList.Add(new CardViewModel(this));
                }
                while (updatedList.Count > i)
                {
                    updatedList.RemoveAt(updatedList.Count-1);
                }
                Cards = updatedList;
            }
        }

        bool ShowOneCard()
        {
            // The checks run in order. Both sides in the same auto program, or disconnected
            // instruments, give one card. MixIn mode gives multiple cards. Different programs that
            // are both auto or both normal give one card.
            if (!ProgramManager.IsHiInTwoDifferentPrograms() && ProgramManager.IsInAutoProgram){
                return true;
            }

            if (!ProgramManager.IsHIsConnected)
            {
                return true;
            }

            if (ProgramManager.IsMixIn)
            {
                return false;  
            }

            if(ProgramManager.IsHiInTwoDifferentPrograms()){
                if(AreBothHisInAutoPrograms() || AreBothHisInNormalPrograms()){
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the two auto flags for equality, so it is true when both sides are auto or both
        /// are normal; the next method returns the same result.
        /// </summary>
        bool AreBothHisInAutoPrograms()
        {  return HearingSystem.HILeft.GetSelectedProgram().IsAutoProgram == HearingSystem.HIRight.GetSelectedProgram().IsAutoProgram; }
        bool AreBothHisInNormalPrograms()
        { return !HearingSystem.HILeft.GetSelectedProgram().IsAutoProgram == !HearingSystem.HIRight.GetSelectedProgram().IsAutoProgram; }

bool ShowMulitpleCardsForOneAutoProgram()
        {
            // True when the sides are in different programs and exactly one of them is an auto
            // program.
            return ProgramManager.IsHiInTwoDifferentPrograms() && !(HearingSystem.HILeft.GetSelectedProgram().IsAutoProgram == HearingSystem.HIRight.GetSelectedProgram().IsAutoProgram);
        }

        internal override void HearingSystemPropertyListener(object sender, System.ComponentModel.PropertyChangedEventArgs pce)
        {
            base.HearingSystemPropertyListener(sender, pce);
            // Only this property name triggers a rebuild; other hearing-system property changes
            // are left to the base class.
            if (pce.PropertyName == "CurrentFeatureValuesChanged")
            {
                ReflectProgramViewModel();
            }
        }

        internal override void ProgramChangedCompleted(Model.IHearingInstrument instrument)
        {
            base.ProgramChangedCompleted(instrument);
            ReflectProgramViewModel();
        }

        /// <summary>
        /// Unlike the other overrides, this one does not call the base implementation before
        /// rebuilding.
        /// </summary>
        internal override void DefaultFeatureValuesChanged(Model.IHearingInstrument instrument)
        {  ReflectProgramViewModel(); }



        internal override void ProgramSelectionChanged(object source, EventArgs args)
        {
            base.ProgramSelectionChanged(source, args);
            ReflectProgramViewModel();
        }

        internal override void AvailableProgramCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.AvailableProgramCollectionChanged(sender, e);
            ReflectProgramViewModel();
        }

        #region Smart Adjust

        internal void ApplyAdjustments(SmartAdjustments smartAdjustments, SmartAdjustmentDefinition adj, bool apply)
        {
            // Both sides' programs are ensured first. The event is then tracked as activated or
            // deactivated, and the adjustment is applied or undone on the left and then the right
            // instrument, all with hearing updates delayed.
            DelayHearingUpdates(() => {
                EnsureLeftProgram();
                EnsureRightProgram();
                if (apply)
                {
                    Tracker.QuickButtonEvent().Selected(adj.EnvironmentId, (int)ProgramManager.GetCurrentSelectedProgramIndex(), adj.Id, "Activated", "SmartPhone");
                    SmartManager.ApplyAdjustmentToInstrument(HearingSystem.HILeft, smartAdjustments, adj);
                    SmartManager.ApplyAdjustmentToInstrument(HearingSystem.HIRight, smartAdjustments, adj);
                } else
                {
                    Tracker.QuickButtonEvent().Selected(adj.EnvironmentId, (int)ProgramManager.GetCurrentSelectedProgramIndex(), adj.Id, "Deactivated", "SmartPhone");
                    SmartManager.ApplyUndoAdjustmentToInstrument(HearingSystem.HILeft, smartAdjustments, adj);
                    SmartManager.ApplyUndoAdjustmentToInstrument(HearingSystem.HIRight, smartAdjustments, adj);
                }
            });
        }
        #endregion
        #region Private Methods

        private void CallStatusListener(object sender, PropertyChangedEventArgs pce)
        {
            // Call status changes rebuild the cards only in MixIn mode; in any other mode they are
            // ignored here.
            if (ProgramManager.IsMixIn)
            {
                ReflectProgramViewModel();
            }
        }
        #endregion
    }
}
