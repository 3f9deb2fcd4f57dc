/*
 * Drives one smart-adjustment button on a card. Its Selected state is kept in step with a shared
 * SmartAdjustments object. Selecting the button writes its Adjustment as the shared
 * SelectedDefinition and increases the nudging use counts. Any property change on that shared
 * object makes the button work out Selected again by comparing SelectedDefinition with its
 * Adjustment. Taps go through OnSelect to the card's SmartButtonClicked, and Connected, Muted and
 * Disabled restyle the button and enable or disable it.
 */
using System;
using System.Linq.Expressions;
using Gandalf.Nudging;
using Gandalf.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Home
{
  public class SmartButtonViewModel : GNViewModel
  {
    int nudgetag;
    string title;
    GNColor titleColor;
    bool selected;
    GNColor selectedColor;
    GNColor highlightedColor;
    GNColor normalColor;
    bool enabled;
    CardViewModel owner;
    private SmartAdjust.SmartAdjustments adjustments;
    /// <summary>
    /// A weak subscription to the adjustments object; it is replaced whenever AdjustmentOwner
    /// changes, so at most one is active.
    /// </summary>
    private MvxNotifyPropertyChangedEventSubscription adjustmentSubscription;
    private NudgingManager NudgingManager;
    
    public MvxCommand OnSelect { get; private set; }

    public SmartAdjust.SmartAdjustments AdjustmentOwner
    {
      get { return this.adjustments; }
      set
      {
        if (value != this.adjustments)
        {
          // The old subscription is disposed first, so an earlier adjustments object can no longer
          // drive this button's Selected.
          if (this.adjustmentSubscription != null)
            this.adjustmentSubscription.Dispose();

          this.adjustments = value;

          if (this.adjustments != null)
            this.adjustmentSubscription = this.adjustments.WeakSubscribe(SelectedChanged);
          else
            this.adjustmentSubscription = null;
        }
      }
    }
    

    public SmartAdjust.SmartAdjustmentDefinition Adjustment { get; set; }

    public int NudgingTag { get; set; }

    public string Title
    {
      get { return title; }
      set
      {
        if (title != value)
        {
          title = value;
          RaisePropertyChanged("Title");
        }
      }
    }

    public int NudgeTag
    {
      get { return this.nudgetag; }
      set
      {
        if (this.nudgetag != value)
        {
          this.nudgetag = value;
          RaisePropertyChanged("NudgeTag");
        }
      }
    }

    public GNColor TitleColor
    {
      get { return titleColor; }
      set
      {
        if (titleColor != value)
        {
          titleColor = value;
          RaisePropertyChanged("TitleColor");
        }
      }
    }
     

    private void SelectedChanged(object sender, EventArgs empty)
    {
      // Any property change on the adjustments object arrives here, not only changes to
      // SelectedDefinition. Selected becomes true only while that definition is this button's
      // Adjustment.
      Selected = this.adjustments.SelectedDefinition == this.Adjustment;
    }

    public bool Selected
    {
      get { return selected; }
      set
      {
        if (selected != value)
        {
          // Without an AdjustmentOwner only the local flag changes and no use counts are recorded.
          if (this.AdjustmentOwner != null)
          {
            // Deselecting clears the owner's SelectedDefinition only if it still points at this
            // button's Adjustment, so a newer selection made by another button is kept.
            if (value)
            {
              AdjustmentOwner.SelectedDefinition = Adjustment;
              if (this.selected != value)
              {
                // Each selection adds one use to this adjustment's own nudge item and one to the
                // shared QuickButtonsAll item.
                NudgingManager.IncrementUseCount((NudgeItem)Adjustment.NudgeItem);
                NudgingManager.IncrementUseCount(NudgeItem.QuickButtonsAll);
              }
            }
            else if (AdjustmentOwner.SelectedDefinition == Adjustment)
              AdjustmentOwner.SelectedDefinition = null;
          }

          this.selected = value;
          RaisePropertyChanged("Selected");
        }
      }
    }

    public GNColor SelectedColor
    {
      get { return selectedColor; }
      set
      {
        if (selectedColor != value)
        {
          selectedColor = value;
          RaisePropertyChanged("SelectedColor");
        }
      }
    }
    public GNColor NormalColor
    {
      get { return normalColor; }
      set
      {
        if (normalColor != value)
        {
          normalColor = value;
          RaisePropertyChanged("NormalColor");
        }
      }
    }
    public GNColor HighlightedColor
    {
      get { return highlightedColor; }
      set
      {
        if (highlightedColor != value)
        {
          highlightedColor = value;
          RaisePropertyChanged("HighlightedColor");
        }
      }
    }

    public bool Enabled
    {
      get { return enabled; }
      set
      {
        if (enabled != value)
        {
          enabled = value;
          RaisePropertyChanged("Enabled");
        }
      }
    }
    internal SmartButtonViewModel(CardViewModel owner)
    {
      this.owner = owner;
      
      OnSelect = new MvxCommand(SelectButton);

      // The field is set directly, so no property change is raised during construction.
      enabled = true;

      NudgingManager = Mvx.GetSingleton<NudgingManager>();
    }

    public void Connected()
    {
      TitleColor = SharedThemeManager.DarkTheme.Background3;
      SelectedColor = SharedThemeManager.DarkTheme.Brand;
      Enabled = true;
    }
    /// <summary>
    /// Muted and Disabled give the same title colour and both disable the button; only Connected
    /// enables it again and sets the selected colour.
    /// </summary>
    public void Muted()
    {
      TitleColor = SharedThemeManager.DarkTheme.Background;
      Enabled = false;
    }
    public void Disabled()
    {
      TitleColor = SharedThemeManager.DarkTheme.Background;
      Enabled = false;
    }
    void SelectButton()
    {
      // Taps are passed to the owning card instead of changing Selected here.
      owner.SmartButtonClicked(this);
    }



  }
}
