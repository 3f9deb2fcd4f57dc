/*
 * Keeps one program-list entry in step with a ProgramInformation. ReflectBasedOnProgram copies the
 * program's name, icon, environment and TSG flag onto the item and its child Name and Icon view
 * models. ReflectEnabledState then works out Enabled from charging boot, connection, mix-in and
 * auto-program state, read from the program and charging managers. Changes to selection, enabling
 * and moving are mirrored onto Name and Icon and reported to an optional owner through WasSelected
 * and DoMove. Without an owner the title shows at full opacity and nothing is reported.
 */
using System;
using MvvmCross.Platform;

using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.Managers.CallManager;
using Gandalf.Nudging;
using Gandalf.ViewModels.Common;
using Gandalf.Favorites;
using Favorite = Gandalf.Favorites.Favorite;


namespace Gandalf.Home.Program
{
  public class ProgramItemViewModel : UISelectorViewModel
  {
    private float titleAlpha;
    private bool fadeLabel;
    private bool sideVisible;
    private bool tsgVisible;
    private StringsIds sideLabel;
    /// <summary>
    /// Optional: it is null when the item is built with the single-argument constructor, and then
    /// no selection or move callbacks are made.
    /// </summary>
    private readonly IProgramItemViewModelOwner owner;

    private readonly IProgramManager ProgramManager;

    private readonly ICallManager CallManager;

    private readonly IChargingManager ChargingManager;

    public IconViewModel Icon { get; set; }

    private LabelViewModel name;
    public LabelViewModel Name
    {
      get { return this.name; }
      set
      {
        this.name = value;
        RaisePropertyChanged(() => Name);
      }
    }

    public ProgramInformation ProgramInformation { get; private set; }

    public uint EnvironmentId { get; private set; }

 
    public Favorite Favorite { get; set; }

    public ProgramItemViewModel(IProgramItemViewModelOwner owner, ColorStyles colorStyle)
    {
      this.owner = owner;

      // Name and Icon are created before anything styles the item, because SetupColors writes to
      // both.
      Initialize();

      ColorStyle = colorStyle;

      // Items with an owner start with a fully transparent title (0); items without one start
      // fully opaque (1).
      TitleAlpha = owner != null ? 0 : 1;

      // The managers are resolved last, so ReflectBasedOnProgram and ReflectEnabledState can only
      // run after construction has finished.
      ProgramManager = Mvx.GetSingleton<IProgramManager>();
      CallManager = Mvx.GetSingleton<ICallManager>();
      ChargingManager = Mvx.GetSingleton<IChargingManager>();
    }

    public ProgramItemViewModel(ColorStyles colorStyle)
      : this(null, colorStyle)
    {

    }
    void Initialize()
    {
      Name = new LabelViewModel();
      Icon = new IconViewModel();
    }

    public override bool Selected
    {
      get { return base.Selected; }
      set
      {
        // Assigning an unchanged value does nothing, so setting true twice does not notify the
        // owner twice; only a change to true reaches WasSelected.
        if (value != base.Selected)
        {
          base.Selected = value;

          Icon.Selected = value;
          Name.Selected = value;
          if (value && owner != null)
            owner.WasSelected(this);
        }
      }
    }
    
    public override bool Enabled
    {
      get { return base.Enabled; }
      set
      {
        if (base.Enabled != value)
        {
          base.Enabled = value;
		  
          Icon.Enabled = base.Enabled;
          Name.Enabled = base.Enabled;

          // Re-enabling an item that is already selected reports it to the owner as selected
          // again; disabling never calls the owner.
          if (value && Selected && owner != null)
            owner.WasSelected(this);
        }
      }
    }

    public override bool Moved
    {
      get { return base.Moved; }
      set
      {
        // There is no change check here: each assignment of true calls DoMove, even when Moved was
        // already true.
        base.Moved = value;
        if (value && owner != null)
          owner.DoMove(this);
      }
    }

    public bool TSGVisible
    {
      get { return this.tsgVisible; }
      set { SetProperty(ref this.tsgVisible, value); }
    }

    public bool SideVisible
    {
      get { return this.sideVisible; }
      set
      {
        if (this.sideVisible != value)
        {
          this.sideVisible = value;
          RaisePropertyChanged("SideVisible");
        }
      }
    }

    public StringsIds SideLabel
    {
      get { return this.sideLabel; }
      set
      {
        // The comparison uses Equals, so assigning an equal StringsIds value raises no
        // notification.
        if (!value.Equals(this.sideLabel))
        {
          this.sideLabel = value;
          RaisePropertyChanged("SideLabel");
        }
      }
    }

    public float TitleAlpha
    {
      get { return this.titleAlpha; }
      set
      {
        if (this.titleAlpha != value)
        {
          this.titleAlpha = value;
          RaisePropertyChanged("TitleAlpha");
        }
      }
    }

    public bool FadeLabel
    {
      get { return this.fadeLabel; }
      set
      {
        if (this.fadeLabel != value)
        {
          this.fadeLabel = value;
          RaisePropertyChanged("FadeLabel");
        }
      }
    }

    public string TSGIcon
    {
      get
      {
        return "prg_tsg_s";
      }
    }


    #region setup
    internal override void SetupColors()
    {
      Name.ColorStyle = ColorStyle;
      Icon.ColorStyle = ColorStyle;

      Name.FontStyle = Theme.FontStyles.IconLabelActive;

      Name.SelectedColor = Theme.BrandAlternate;
      Name.NormalColor = Theme.Element;
      Name.DisabledColor = Theme.ElementDialog;
      Icon.SelectedColor = Theme.BrandAlternate;
      Icon.NormalColor = Theme.Element;
      Icon.DisabledColor = Theme.ElementDialog;
    }

    #endregion

    public void ReflectBasedOnProgram(ProgramInformation pi)
    {
      // The label carries a UI test id together with the display name that the program manager
      // resolves for this program.
      Name.Text = new StringsIds(UITestIDs.ProgramInformationName, ProgramManager.GetProgramInformationName(pi));
      Icon.IconName = pi.Icon;
      // ReflectEnabledState does nothing until this has been stored at least once.
      ProgramInformation = pi;

      EnvironmentId = pi.EnvironmentId;

      TSGVisible = IsTsgIconVisible(pi);
    }

    bool IsTsgIconVisible(ProgramInformation pi)
    {
      // In mix-in mode the TSG icon is hidden whatever the program's own TSG setting is.
      if (ProgramManager.IsMixIn)
        return false;

      return ProgramManager.IsTSGEnabled(pi);
    }

    public void ReflectEnabledState()
    {
      if (ProgramInformation == null)
        return;

      if (IsProgramDisabled())
      {
        Enabled = false;
        return;
      }

      Enabled = true;
    }

    bool IsProgramDisabled()
    {
      // The checks run in this order and the first match disables the item: booting from charging,
      // no HI connection, an unselected streamer program during mix-in, then any non-auto program
      // while in auto-program mode.
      if (ChargingManager.BootFromCharging)
        return true;

      if (!ProgramManager.IsHIsConnected)
        return true; // all programs are disabled when not connected to HI

      if (ProgramManager.IsMixIn && IsUnSelectedStreamer())
        return true;

      // Auto Program only or in normal programs
      if (ProgramManager.IsInAutoProgram && !ProgramManager.IsProgramAutoProgram(ProgramInformation))
        return true; // ..it also applies to non-auto program list
      return false;
    }

    bool IsUnSelectedStreamer()
    {
      return IsStreamerProgram(ProgramInformation) && !ProgramManager.IsProgramInformationSelected(ProgramInformation);
    }

    /// <summary>
    /// Only indices 6, 7 and 8 count as streamer programs. For example, a program with Index 7 is
    /// disabled in mix-in mode unless the manager reports it as selected.
    /// </summary>
    bool IsStreamerProgram(ProgramInformation pi)
    {
      return pi.Index == 6 ||
             pi.Index == 7 ||
             pi.Index == 8;
    }

    /// <summary>
    /// The result is the last value written to Enabled, whether by ReflectEnabledState or by a
    /// direct assignment.
    /// </summary>
    public bool CanSelectProgram()
    {
      return Enabled;
    }
  }

}
