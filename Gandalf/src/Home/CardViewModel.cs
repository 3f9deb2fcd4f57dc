/*
 * Keeps the home screen's program card in step with the hearing-instrument program state, as
 * either one center card for a single program or a left and right card pair for a split or mixed
 * setup. A ReflectState call picks the layout from the program manager's flags, resets the
 * CenterCards collection to one or two entries, pushes the program into each card, and then sets
 * the mute or connection status, divider colour, background image and background colour. In
 * single-card mode it also rebuilds the smart adjustment buttons from the program's environment.
 * The unmute commands and smart-button clicks go back to the owning CardsViewModel, which applies
 * mute and adjustment changes to the devices.
 */
namespace Gandalf.Home
{
  using System;
  using System.Collections.ObjectModel;
  using System.Linq;
  using global::Common;
  using global::Common.Extensions;
  using global::Common.Logging;
  using Gandalf.Classes;
  using Gandalf.Home.SmartAdjust;
  using Gandalf.Managers.VolumeManager;
  using Gandalf.Utils;
  using Gandalf.ViewModels.Home.Cards;
  using Model;
  using MvvmCross.Core.ViewModels;
  using MvvmCross.Platform;
  using static SharedThemeManager;

  public class CardViewModel : MvxViewModel
  {
    // CARDS DOCUMENT: CardsViewModel should directly only handle two CardViewModels.
    public ObservableCollection<CenterCardViewModel> CenterCards { get; private set; } = new ObservableCollection<CenterCardViewModel>();

    private Gandalf.Classes.StringsIds centerVolume = new Gandalf.Classes.StringsIds(UITestIDs.VolumeInitial, "0");
    private bool centerVolumeVisible;
    private GNColor backgroundColor;
    private GNColor centerDividerColor;
    private string centerCardBackgroundImage = string.Empty;
    private readonly GNColor DividerColor = GNColor.FromWhiteAlpha(1f, 0.5f);
    private bool smartButtonsVisible = true;
    private bool centerUnmuteButtonVisible;
    private IMvxCommand centerUnmuteAction;
    private IMvxCommand leftUnmuteAction;
    private IMvxCommand rightUnmuteAction;
    private const string DualCardBackgroundImage = "cards_themes_allaround";
    /// <summary>
    /// The brand resource is parsed as an integer and scaled by 1/10000; for example, a value of
    /// 5000 gives an alpha of 0.5.
    /// </summary>
    private readonly float centerCardBackgroundImageAlpha = Convert.ToInt32(Resources.Brand.CardBackgroundImageAlpha) / 10000f;
    private ObservableCollection<SmartButtonViewModel> smartButtons = new ObservableCollection<SmartButtonViewModel>();
    /// <summary>
    /// Receives unmute requests, user-volume notifications and smart-adjustment changes from the
    /// handlers below.
    /// </summary>
    private readonly CardsViewModel owner;
    private readonly IProgramManager ProgramManager;
    /// <summary>
    /// Holds the program last reflected; in dual mode this is the left-side program.
    /// </summary>
    private ProgramInformation information;
    public bool IsDualCard { get; set; }

    public ProgramInformation ProgramInformation => information;

    public int AvailableProgramDefinitionIndex { get; set; }

    internal CardViewModel(CardsViewModel owner)
    {
      this.owner = owner;
      // The program manager is resolved once and queried on every ReflectState call for the
      // current mixin, mute and connection flags.
      ProgramManager = Mvx.GetSingleton<IProgramManager>();

      // CARDS DOCUMENT: CardsViewModel should directly only handle two CardViewModels to keep things simple.
      centerUnmuteAction = new MvxCommand(CenterUnmuteActiveHandler);
      LeftUnmuteAction = new MvxCommand(LeftUnmuteActiveHandler);
      RightUnmuteAction = new MvxCommand(RightUnmuteActiveHandler);

      BackgroundColor = DarkTheme.Brand;
      // Starts with one placeholder card that has blank icons and titles, so LeftCenterCard is
      // valid before the first ReflectState call.
      CenterCards.Add(CreateEmptyCenterCardViewModel());
    }

    /// <summary>
    /// Chooses the layout from program-manager state rather than from pi alone. If the instruments
    /// run two different programs, this uses both sides' programs under mixin, or otherwise the
    /// left or right side's program paired with pi. If only one side is in mixin, both sides'
    /// programs are shown. In all other cases pi goes onto a single card.
    /// </summary>
    public void ReflectState(ProgramInformation pi)
    {
      information = pi;
      // Setup the dual card behavior if mixin with two different programs is applied.
      if (ProgramManager.IsHiInTwoDifferentPrograms())
      {
        // Downside with one program applied is that we can not control with dual mute
        // so we should use only one card for two different programs.
        // Anyway front side is look at the new mixin design proposal.
        if (ProgramManager.IsMixIn)
        {
          SetupDualCard(ProgramManager.AvailableProgramInformationLeft, ProgramManager.AvailableProgramInformationRight);
        }
        else
        {
          SetupDualCardForOneAutoProgram(pi);
        }

        // The two-program case is complete here and must not fall through to the single-card logic
        // below.
        return;
      }

      if (ProgramManager.IsOnlyOneSideInMixIn)
      {
        SetupDualCard(ProgramManager.AvailableProgramInformationLeft, ProgramManager.AvailableProgramInformationRight);
      }
      else
      {
        SetupSingleCard(pi);
      }
    }

    /// <summary>
    /// Picks the layout from the two given programs, under the rule in DoSetupSingleCard.
    /// </summary>
    public void ReflectState(ProgramInformation leftPi, ProgramInformation rightPi)
    {
      if (DoSetupSingleCard(leftPi, rightPi))
      {
        SetupSingleCard(leftPi);
      }
      else
      {
        SetupDualCard(leftPi, rightPi);
      }
    }

    /// <summary>
    /// Returns true when one program is effectively on both sides: the same reference on both
    /// sides, or a left program with no right. For example, leftPi == rightPi gives a single card,
    /// while two distinct objects, or a null left, give a dual card. One-sided mixin always forces
    /// dual cards.
    /// </summary>
    private bool DoSetupSingleCard(ProgramInformation leftPi, ProgramInformation rightPi)
    {
      if (ProgramManager.IsOnlyOneSideInMixIn)
        return false;

      if (leftPi != null && ReferenceEquals(leftPi, rightPi))
        return true;

      if (leftPi != null && rightPi == null)
        return true;

      return false;
    }

    /// <summary>
    /// Resizes SmartButtons to the number of adjustments for the program's environment and refills
    /// every button. Any exception is logged and swallowed, so the buttons can be left partly
    /// updated.
    /// </summary>
    internal void UpdateSmartButtons(ProgramInformation pi)
    {
      if (pi == null)
      {
        return;
      }

      var currentHearingSystem = Mvx.GetSingleton<IHearingModel>().CurrentHearingSystem;
      var smartAdjustmentManager = Mvx.GetSingleton<ISmartAdjustmentManager>();
      try
      {
        // Buttons are shown only for a non-favourite program while no satisfy flow is ongoing on
        // the best-available instrument; otherwise the list is emptied.
        if (pi.Favorite == null && !currentHearingSystem.GetHearingInstrumentWithBestAvailableState().OngoingSatisfy)
        {
          SmartAdjustments adjustments = smartAdjustmentManager.GetAdjustmentFromEnvironment(pi.Index, (int)pi.EnvironmentId);

          // Button view models are reused. For example, with 3 buttons and 5 adjustments, 2 are
          // added; with 5 buttons and 3 adjustments, the first 2 are removed.
          while (SmartButtons.Count < adjustments.Adjustments.Count)
          {
            SmartButtons.Add(new SmartButtonViewModel(this));
          }

          while (SmartButtons.Count > adjustments.Adjustments.Count)
          {
            SmartButtons.RemoveAt(0);
          }

          if (!ProgramManager.IsProgramChangeOngoing)
          {
            // The selection is validated only when pi is the currently selected program and no
            // program change is in progress. A null selection falls back to ProgramIndex.None.
            if ((int)(ProgramManager.GetCurrentSelectedProgramIndex() ?? ProgramIndex.None) == pi.Index)
            {
              adjustments.ValidateSelection(currentHearingSystem, pi.Index);
            }
          }

          int i = 0;
          foreach (var adjustment in adjustments.Adjustments)
          {
            // Each SmartButtons entry matches an adjustment by position, which holds because the
            // loops above made the two counts equal.
            SmartButtonViewModel button = SmartButtons[i++];
            var stringsIds = new StringsIds(adjustment.Key);

            button.AdjustmentOwner = adjustments;
            button.Adjustment = adjustment;
            button.NudgeTag = adjustment.NudgeItem;
            // Spaces become line breaks, so a multi-word label is laid out one word per line.
            button.Title = stringsIds.Text.Replace(" ", "\n");
            // At most the one button whose adjustment is the owner's SelectedDefinition is marked
            // selected.
            button.Selected = adjustments.SelectedDefinition == adjustment;
            button.UITestID = stringsIds.UITestID;
          }
        }
        else
        {
          SmartButtons.Clear();
        }
      }
      catch (NullReferenceException ex)
      {
        logger.Error(ex, "NullReferenceException thrown in CardViewModel");
      }
      catch (Exception ex)
      {
        logger.Error(ex, "Exception thrown in CardViewModel");
      }
    }

    private void UpdateSmartButtons(ProgramInformation leftPi, ProgramInformation rightPi)
    {
      // Set the smart button logic here:
      if ((leftPi != null && ReferenceEquals(leftPi, rightPi)) || (leftPi != null && rightPi == null))
      {
        UpdateSmartButtons(leftPi);
      }
    }

    private void SetupSingleCard(ProgramInformation pi)
    {
      information = pi;
      // This must run before CenterCards.FirstOrDefault, because it trims the collection to one
      // card, or adds one if it is empty.
      ResetToSingleCard();
      UpdateSmartButtons(pi);

      var centerCard = CenterCards.FirstOrDefault();
      centerCard.ReflectState(pi);
      // The default colour clears any divider left from dual mode.
      CenterDividerColor = default(GNColor);
      CenterCardBackgroundImage = pi.IconBackground;
      if (ProgramManager.IsHIsConnected)
      {
        // The card shows as muted only when both sides are muted and mixin is off. A disconnected
        // system is shown as disabled, whatever its mute state.
        if (ProgramManager.IsMuted(pi, ProgramSide.Both) && !ProgramManager.IsMixIn)
        {
          Muted();
        }
        else
        {
          Connected();
        }
      }
      else
      {
        Disabled();
      }
      // Runs after the card has reflected the program and status, so it picks up the card's final
      // colour.
      BackgroundColor = LeftCenterCard.BackgroundColor;
    }

    private void ResetToSingleCard()
    {
      // When in dual card mode we should remove the visual extention of the card again.
      // Typical scenario will be that a user not in mixin mode switch away from a two HI program selection.
      if (CenterCards.Count > 1)
      {
        // Only the second card is removed, so the left card keeps its state.
        CenterCards.RemoveAt(1);
      }
      if (CenterCards == null || CenterCards.Count == 0)
      {
        CenterCards.Add(CreateDefaultCenterCardViewModel());
      }

      var leftCard = CenterCards.FirstOrDefault();
      // In single mode the one card's unmute command acts on both instruments.
      leftCard.UnMuteCommand = CenterUnmuteAction;
      leftCard.ProgramSide = ProgramSide.Both;
      IsDualCard = false;
    }

    private void Connected()
    {
      CenterUnmuteButtonVisible = false;
      // The status methods set the center unmute button and forward the same status to every smart
      // button.
      SmartButtons.ForEach(x => x.Connected());
    }

    private void Muted()
    {
      CenterUnmuteButtonVisible = true;
      SmartButtons.ForEach(x => x.Muted());
    }

    private void Disabled()
    {
      CenterUnmuteButtonVisible = false;
      SmartButtons.ForEach(x => x.Disabled());
    }

    /// <summary>
    /// Pairs pi with the other side's program when only one side runs an automatic program. pi goes
    /// to the right card when the left side is the auto side, and to the left card otherwise. If
    /// neither check matches, nothing is changed.
    /// </summary>
    private void SetupDualCardForOneAutoProgram(ProgramInformation pi)
    {
      if (ProgramManager.IsHiLeftOnlyAutoProgram())
      {
        // Records pi's position in the program definitions; IndexOf gives -1 if pi is not in the
        // list.
        AvailableProgramDefinitionIndex = ProgramManager.AvailableProgramDefinitions.IndexOf(pi);
        SetupDualCard(ProgramManager.AvailableProgramInformationLeft, pi);
      }
      else if (ProgramManager.IsHiRightOnlyAutoProgram())
      {
        AvailableProgramDefinitionIndex = ProgramManager.AvailableProgramDefinitions.IndexOf(pi);
        SetupDualCard(pi, ProgramManager.AvailableProgramInformationRight);
      }
    }

    private void SetupDualCard(ProgramInformation leftPi, ProgramInformation rightPi)
    {
      information = leftPi;
      // Must come first, because RightCenterCard below needs a second entry in CenterCards.
      ResetToDualCard();

      LeftCenterCard.ReflectState(leftPi);
      RightCenterCard.ReflectState(rightPi);

      // Smart buttons are not offered in dual mode, so they are hidden and removed.
      SmartButtonsVisible = false;
      SmartButtons.Clear();

      // Each card unmutes only its own side.
      LeftCenterCard.UnMuteCommand = LeftUnmuteAction;
      RightCenterCard.UnMuteCommand = RightUnmuteAction;

      CenterDividerColor = DividerColor;
      BackgroundColor = LeftCenterCard.BackgroundColor;
    }

    private void ResetToDualCard()
    {
      IsDualCard = true;
      CenterCardBackgroundImage = DualCardBackgroundImage;
      // Ensures that exactly two cards exist when it starts from zero or one card, and gives them
      // left and right roles.
      if (CenterCards == null || CenterCards.Count == 0)
      {
        CenterCards.Add(CreateDefaultCenterCardViewModel());
        CenterCards.Add(CreateDefaultCenterCardViewModel());
      }
      else if (CenterCards.Count < 2)
      {
        CenterCards.Add(CreateDefaultCenterCardViewModel());
      }

      LeftCenterCard.ProgramSide = ProgramSide.Left;
      RightCenterCard.ProgramSide = ProgramSide.Right;
    }

    private void SetCenterCardToAutoProgram(CenterCardViewModel cardCenterToUpdate)
    {
      // Uses the first definition that the program manager counts as an auto program; if there is
      // none, the card is left unchanged.
      var autoProgram = ProgramManager.AvailableProgramDefinitions.FirstOrDefault(ProgramManager.IsAutoProgram);
      if (autoProgram == null)
        return;

      cardCenterToUpdate.ReflectState(autoProgram);
    }

    // CARDS DOCUMENT: CardsViewModel should directly only handle two CardViewModels.
    private CenterCardViewModel LeftCenterCard => CenterCards[0];

    /// <summary>
    /// Indexing throws unless a second card exists, so this is valid only after ResetToDualCard.
    /// </summary>
    private CenterCardViewModel RightCenterCard => CenterCards[1];

    public Gandalf.Classes.StringsIds CenterVolume
    {
      get
      {
        return centerVolume;
      }

      // Raises a change only when the value differs under Equals. The other setters here follow
      // the same rule using != comparison.
      set
      {
        if (!value.Equals(centerVolume))
        {
          centerVolume = value;
          RaisePropertyChanged(nameof(CenterVolume));
        }
      }
    }

    public bool CenterVolumeVisible
    {
      get
      {
        return centerVolumeVisible;
      }

      set
      {
        if (centerVolumeVisible != value)
        {
          centerVolumeVisible = value;
          RaisePropertyChanged(nameof(CenterVolumeVisible));
        }
      }
    }

    public float CenterCardBackgroundImageAlpha => centerCardBackgroundImageAlpha;

    public string CenterCardBackgroundImage
    {
      get
      {
        return centerCardBackgroundImage;
      }

      set
      {
        if (centerCardBackgroundImage != value)
        {
          centerCardBackgroundImage = value;
          RaisePropertyChanged(nameof(CenterCardBackgroundImage));
        }
      }
    }

    public GNColor BackgroundColor
    {
      get
      {
        return backgroundColor;
      }

      private set
      {
        // SetProperty raises the change notification only when the colour actually changes.
        SetProperty(ref backgroundColor, value, nameof(BackgroundColor));
      }
    }

    public GNColor CenterDividerColor
    {
      get
      {
        return centerDividerColor;
      }

      set
      {
        if (centerDividerColor != value)
        {
          centerDividerColor = value;
          RaisePropertyChanged(nameof(CenterDividerColor));
        }
      }
    }

    public bool SmartButtonsVisible
    {
      get
      {
        return smartButtonsVisible;
      }

      set
      {
        if (value != smartButtonsVisible)
        {
          smartButtonsVisible = value;
          RaisePropertyChanged(nameof(SmartButtonsVisible));
        }
      }
    }

    public bool CenterUnmuteButtonVisible
    {
      get
      {
        return centerUnmuteButtonVisible;
      }

      set
      {
        if (centerUnmuteButtonVisible != value)
        {
          centerUnmuteButtonVisible = value;
          RaisePropertyChanged(nameof(CenterUnmuteButtonVisible));
        }
      }
    }

    public IMvxCommand CenterUnmuteAction
    {
      get
      {
        return centerUnmuteAction;
      }

      set
      {
        if (centerUnmuteAction != value)
        {
          centerUnmuteAction = value;
          RaisePropertyChanged(nameof(CenterUnmuteAction));
        }
      }
    }

    public IMvxCommand LeftUnmuteAction
    {
      get
      {
        return leftUnmuteAction;
      }

      set
      {
        if (leftUnmuteAction != value)
        {
          leftUnmuteAction = value;
          RaisePropertyChanged(nameof(LeftUnmuteAction));
        }
      }
    }

    public IMvxCommand RightUnmuteAction
    {
      get
      {
        return rightUnmuteAction;
      }

      set
      {
        if (rightUnmuteAction != value)
        {
          rightUnmuteAction = value;
          RaisePropertyChanged(nameof(RightUnmuteAction));
        }
      }
    }

    public ObservableCollection<SmartButtonViewModel> SmartButtons
    {
      get
      {
        return smartButtons;
      }

      set
      {
        if (smartButtons != value)
        {
          smartButtons = value;
          RaisePropertyChanged(() => SmartButtons);
        }
      }
    }

    private CenterCardViewModel CreateDefaultCenterCardViewModel()
    {
      // CARDS DOCUMENT. ViewModels should be created by IoC-Container as default:
      return Mvx.IocConstruct<CenterCardViewModel>();
    }

    /// <summary>
    /// The blank card is the placeholder shown before any program state arrives.
    /// </summary>
    private CenterCardViewModel CreateEmptyCenterCardViewModel()
    {
      var card = CreateDefaultCenterCardViewModel();
      card.Icon = string.Empty;
      card.Title = string.Empty;
      card.BaseIcon = string.Empty;
      card.TsgIcon = string.Empty;
      return card;
    }

    /// <summary>
    ///   This action unmutes both hearing instruments.
    /// </summary>
    internal void CenterUnmuteActiveHandler()
    {
      // In single mode the only card is the left one, so its disabled state governs both
      // instruments.
      if (LeftCenterCard.CardState == CardState.Disabled)
      {
        // don't unmute when hearing instruments are disabled.
        return;
      }

      // Unmute both hearing instruments.
      owner.SetDeviceMuteBoth(false);
      owner.SetMicrophoneMuteBoth(false);

      // Setting one of the sliders to value!=0 disables auto-pause on advanced home
      owner.VolumeAdjustedByUser();
    }

    /// <summary>
    ///   This action unmutes the left hearing instrument.
    /// </summary>
    internal void LeftUnmuteActiveHandler()
    {
      if (LeftCenterCard.CardState == CardState.Disabled)
      {
        // don't unmute when hearing instruments are disabled.
        return;
      }

      // Unmute left hearing instrument.
      owner.SetDeviceMuteLeft(false);
      owner.SetMicrophoneMuteLeft(false);

      // Setting one of the sliders to value!=0 disables auto-pause on advanced home
      owner.VolumeAdjustedByUser();
    }

    /// <summary>
    ///   This action unmutes the right hearing instrument.
    /// </summary>
    internal void RightUnmuteActiveHandler()
    {
      if (RightCenterCard.CardState == CardState.Disabled)
      {
        // don't unmute when hearing instruments are disabled.
        return;
      }

      // Unmute right hearing instrument.
      owner.SetDeviceMuteRight(false);
      owner.SetMicrophoneMuteRight(false);

      // Setting one of the sliders to value!=0 disables auto-pause on advanced home
      owner.VolumeAdjustedByUser();
    }

    /// <summary>
    /// Toggles the clicked button and deselects all the others. For the clicked button, the
    /// expression reads its old Selected value before assigning, so a selected button turns off and
    /// an unselected one turns on. The owner then applies or removes that adjustment using the new
    /// state.
    /// </summary>
    internal void SmartButtonClicked(SmartButtonViewModel button)
    {
      foreach (var smartButtonItem in smartButtons)
      {
        smartButtonItem.Selected = (button == smartButtonItem) && !button.Selected;
      }

      owner.ApplyAdjustments(button.AdjustmentOwner, button.Adjustment, button.Selected);
    }

    private static readonly ILogger logger = LogProvider.LogManager.GetLogger<CardViewModel>();
  }
}
