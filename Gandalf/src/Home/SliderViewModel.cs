/*
 * Holds the bindable state of a single slider: its current and default positions, its enabled and
 * adjustable flags, and the colours for track, gradient end, thumb, highlight, stroke, shadow and
 * disabled state. Each setter raises a property change only when the value differs. The two
 * MvxCommand properties are left for the owner to assign. Owners such as the volume slider pair
 * write these properties to style and position the slider.
 */
using System;
using System.Linq.Expressions;
using Gandalf.ViewModels;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Gandalf.Managers.VolumeManager;
using Gandalf.Utils;

namespace Gandalf.Home
{
  public class SliderViewModel : GNViewModel
  {
    private bool enabled = true, adjustable = true;
    /// <summary>
    /// defaultValue starts at -1 until a caller assigns one.
    /// </summary>
    private float value, defaultValue = -1F;
    private float[] defaultValues;

    private GNColor backgroundColor, backgroundEndColor, thumbColor, highlightedColor, disabledColor,
      strokeColor, shadowColor;

    public float Value
    {
      get { return this.value; }
      set
      {
        // float.Epsilon is the smallest positive float, so almost any different value counts as a
        // change; only differences at or below it are dropped.
        if (Math.Abs(this.value - value) > float.Epsilon)
        {
          this.value = value;
          RaisePropertyChanged("Value");
        }
      }
    }

    /// <summary>
    /// Skips the change check and always raises Value, so bound views read the value again even
    /// when the number is the same.
    /// </summary>
    public void ForceSetValue(float value)
    {
      this.value = value;
      RaisePropertyChanged(() => Value);
    }

    public float DefaultValue
    {
      get { return this.defaultValue; }
      set
      {
        if (Math.Abs(this.defaultValue - value) > float.Epsilon)
        {
          this.defaultValue = value;
          RaisePropertyChanged("DefaultValue");
        }
      }
    }

    public float[] DefaultValues
    {
      get { return this.defaultValues; }
      set
      {
        // This compares references. Assigning a new array with the same contents still notifies,
        // while editing elements of the current array does not.
        if (this.defaultValues != value)
        {
          this.defaultValues = value;
          RaisePropertyChanged("DefaultValues");
        }
      }
    }

    public bool Enabled
    {
      get { return enabled; }
      set
      {
        if (this.enabled != value)
        {
          this.enabled = value;
          RaisePropertyChanged("Enabled");
        }
      }
    }

    public bool Adjustable
    {
      get { return adjustable; }
      set
      {
        if (this.adjustable != value)
        {
          this.adjustable = value;
          RaisePropertyChanged("Adjustable");
        }
      }
    }

    public GNColor ShadowColor
    {
      get { return this.shadowColor; }
      set
      {
        if (this.shadowColor != value)
        {
          this.shadowColor = value;
          RaisePropertyChanged("ShadowColor");
        }
      }
    }

    public GNColor BackgroundColor
    {
      get { return this.backgroundColor; }
      set
      {
        if (this.backgroundColor != value)
        {
          this.backgroundColor = value;
          RaisePropertyChanged("BackgroundColor");
        }
      }
    }

    public GNColor BackgroundEndColor
    {
      // An unset end colour (the default GNColor) falls back to the start colour, giving a flat
      // track instead of a gradient to the default colour.
      get { return this.backgroundEndColor != default(GNColor) ? this.backgroundEndColor : this.backgroundColor; }
      set
      {
        if (this.backgroundEndColor != value)
        {
          this.backgroundEndColor = value;
          RaisePropertyChanged("BackgroundEndColor");
        }
      }
    }

    public GNColor ThumbColor
    {
      get { return this.thumbColor; }
      set
      {
        if (this.thumbColor != value)
        {
          this.thumbColor = value;
          RaisePropertyChanged("ThumbColor");
        }
      }
    }

    public GNColor HighlightedColor
    {
      get { return this.highlightedColor; }
      set
      {
        if (this.highlightedColor != value)
        {
          this.highlightedColor = value;
          RaisePropertyChanged("HighlightedColor");
        }
      }
    }

    public GNColor StrokeColor
    {
      get { return this.strokeColor; }
      set
      {
        if (this.strokeColor != value)
        {
          this.strokeColor = value;
          RaisePropertyChanged("StrokeColor");
        }
      }
    }

    public GNColor DisabledColor
    {
      get { return this.disabledColor; }
      set
      {
        if (this.disabledColor != value)
        {
          this.disabledColor = value;
          RaisePropertyChanged("DisabledColor");
        }
      }
    }

    /// <summary>
    /// These commands take a slider position and stay null until the owner assigns them.
    /// </summary>
    public MvxCommand<float> SlideChanging { get; set; }

    public MvxCommand<float> SlideChanged { get; set; }
  }
}
