/*
 * Drives a pair of device volume sliders with mute toggles. The top slider controls the right
 * instrument, and the bottom slider controls the left instrument when split or both instruments
 * when not. Each handler runs the base handler first, then quits unless HomeViewModel can be
 * resolved, because device writes, card notifications and tracking all go through it. While a
 * slider is dragging, the cards are hidden and a live volume label is sent. On release, the device
 * volume is written, the old and new UI values are tracked, the card model is notified, and the
 * cards are shown again.
 */
namespace Gandalf.Home
{
  using System;
  using global::Common.Logging;
  using Gandalf.Managers.VolumeManager;
  using Gandalf.Utils;
  using Gandalf.ViewModels;
  using MvvmCross.Platform;
  using MvvmCross.Platform.Exceptions;
  using CyveZo.App.Tracking.Gandalf.Extensions;
  using static SharedThemeManager;

  public class DeviceSliderPairViewModel : SliderPairViewModel
  {
    /// <summary>
    /// Together with VolumeSpan, this maps a slider value from 0 to 1 onto a device volume from 1
    /// to 255.
    /// </summary>
    private const int VolumeOffset = 1;
    private const int VolumeSpan = 254;

    private static readonly ILogger logger = LogProvider.LogManager.GetLogger<PersonalViewModel>();

    private HomeViewModel _homeViewModel;

    public DeviceSliderPairViewModel(IVolumeManager volumeManager) : base(volumeManager)
    {
      ApplyStyle(TopSlider);
      ApplyStyle(BottomSlider);
    }

    /// <summary>
    /// Resolves HomeViewModel lazily and caches it. If resolution fails or is not possible, it
    /// returns false and the next call tries again.
    /// </summary>
    private bool IsHomeViewModelAvailable()
    {
      if (_homeViewModel == null)
      {
        try
        {
          if (Mvx.CanResolve<HomeViewModel>())
          {
            _homeViewModel = Mvx.GetSingleton<HomeViewModel>();
            return true;
          }
          else
            return false;
        }
        catch (MvxException mvxe)
        {
          logger.Error("Exception {0}", mvxe.StackTrace);
          return false;
        }
      }
      else
        return true;
    }

    internal override bool IsVolumeSlider => false;

    internal override bool IsTSGSlider => false;

    private void ApplyStyle(MuteSliderViewModel slider)
    {
      slider.MutedIconHidden = false;
      slider.MutedIcon = "icon_mute_outlined_s";
      slider.MutedTint = DarkTheme.Element;
      slider.UnmutedIcon = "icon_mute_filled_s";
      slider.UnmuteTint = DarkTheme.SliderStreamer;
      ApplyStyle(slider.Slider);
    }

    private void ApplyStyle(SliderViewModel slider)
    {
      slider.BackgroundColor = DarkTheme.SliderTrack;
      slider.DisabledColor = DarkTheme.SliderTrack;
      slider.HighlightedColor = DarkTheme.SliderStreamer;
      slider.ThumbColor = DarkTheme.SliderStreamer;
      // New sliders start at the midpoint, and 0.3 is their single default value.
      slider.Value = 0.5f;
      slider.DefaultValues = new float[] { 0.3f };
    }

    internal override void DoTopMuteUnMuteCommand(bool muted)
    {
      // The base handler runs even when HomeViewModel cannot be resolved; only the device write
      // and tracking are skipped.
      base.DoTopMuteUnMuteCommand(muted);

      if (!IsHomeViewModelAvailable())
      {
        return;
      }

      TopSlider.Muted = muted;
      // The top slider always maps to the right instrument.
      SetDeviceMuteRight(muted);

      // Setting one of the sliders to value!=0 disables auto-pause on advanced home
      _homeViewModel.CardModel.VolumeAdjustedByUser();
      Tracker.MuteEvent().VolumeMuted("Right", muted, _homeViewModel.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)_homeViewModel.ProgramManager.GetCurrentSelectedProgramIndex(), _homeViewModel.ProgramManager.IsInFavorite, _homeViewModel.ProgramManager.GetCurrentSelectedProgram().DeviceType.ToString(), "SmartPhone");
    }

    /// <summary>
    /// The cast truncates. For example, 0.5 gives 1 + 127 = 128, 0.3 gives 1 + 76.2 = 77, 0 gives 1
    /// and 1 gives 255.
    /// </summary>
    private static byte ConvertFromFloatToVolume(float value)
    {
      return (byte)(VolumeOffset + (value * VolumeSpan));
    }

    internal override void DoTopSliderChanged(float value)
    {
      base.DoTopSliderChanged(value);
      if (!IsHomeViewModelAvailable())
      {
        return;
      }

      // The old value is read before the write, so tracking records the volume from before the
      // change.
      var oldValue = VolumeMapper.FromVolumeToUi(GetDeviceVolumeRight());
      SetDeviceVolumeRight(ConvertFromFloatToVolume(value));

      var newValue = VolumeMapper.FromSliderToUi(value);
      _homeViewModel.CardModel.VolumeChangedByUser(
        new Classes.StringsIds(UITestIDs.VolumeChanged, newValue.ToString()),
        false, true);
      _homeViewModel.CardModel.VolumeAdjustedByUser();

      // Shows the cards again after the drag, since DoTopSliderChanging hid them.
      _homeViewModel.CardsVisible = true;

      Tracker.VolumeEvent().VolumeChanged("Right", oldValue, newValue, _homeViewModel.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)_homeViewModel.ProgramManager.GetCurrentSelectedProgramIndex(), _homeViewModel.ProgramManager.GetCurrentSelectedProgram().DeviceType.ToString(), _homeViewModel.ProgramManager.IsInFavorite, "SmartPhone");
    }

    internal override void DoTopSliderChanging(float value)
    {
      base.DoTopSliderChanging(value);
      if (!IsHomeViewModelAvailable())
      {
        return;
      }

      _homeViewModel.CardModel.VolumeChangingByUser(
        new Classes.StringsIds(UITestIDs.VolumeChanging, VolumeMapper.FromSliderToUi(value).ToString()),
        false, true);
      _homeViewModel.CardsVisible = false;
    }

    internal override void DoBottomMuteUnMuteCommand(bool muted)
    {
      base.DoBottomMuteUnMuteCommand(muted);
      if (!IsHomeViewModelAvailable())
      {
        return;
      }

      BottomSlider.Muted = muted;

      // When the sliders are split, the bottom slider mutes only the left instrument; otherwise it
      // mutes both.
      if (IsSplit)
      {
        SetDeviceMuteLeft(muted);
        Tracker.MuteEvent().VolumeMuted("Left", muted, _homeViewModel.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)_homeViewModel.ProgramManager.GetCurrentSelectedProgramIndex(), _homeViewModel.ProgramManager.IsInFavorite, _homeViewModel.ProgramManager.GetCurrentSelectedProgram().DeviceType.ToString(), "SmartPhone");
      }
      else
      {
        SetDeviceMuteBoth(muted);
        Tracker.MuteEvent().VolumeMuted("Both", muted, _homeViewModel.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)_homeViewModel.ProgramManager.GetCurrentSelectedProgramIndex(), _homeViewModel.ProgramManager.IsInFavorite, _homeViewModel.ProgramManager.GetCurrentSelectedProgram().DeviceType.ToString(), "SmartPhone");
      }

      // Setting one of the sliders to value!=0 disables auto-pause on advanced home
      _homeViewModel.CardModel.VolumeAdjustedByUser();
    }

    internal override void DoBottomSliderChanging(float value)
    {
      base.DoBottomSliderChanging(value);
      if (!IsHomeViewModelAvailable())
      {
        return;
      }

      // The split flag tells the card model whether this live value applies to one side or to
      // both.
      _homeViewModel.CardModel.VolumeChangingByUser(
        new Classes.StringsIds(UITestIDs.VolumeChanging, VolumeMapper.FromSliderToUi(value).ToString()),
        IsSplit,
        false);
      _homeViewModel.CardsVisible = false;
    }

    internal override void DoBottomSliderChanged(float value)
    {
      base.DoBottomSliderChanged(value);
      if (!IsHomeViewModelAvailable())
      {
        return;
      }

      var newValue = VolumeMapper.FromSliderToUi(value);
      if (IsSplit)
      {
        var oldValue = VolumeMapper.FromVolumeToUi(GetDeviceVolumeLeft());
        SetDeviceVolumeLeft((byte)(VolumeOffset + (value * VolumeSpan)));

        Tracker.VolumeEvent().VolumeChanged("Left", oldValue, newValue, _homeViewModel.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)_homeViewModel.ProgramManager.GetCurrentSelectedProgramIndex(), _homeViewModel.ProgramManager.GetCurrentSelectedProgram().DeviceType.ToString(), _homeViewModel.ProgramManager.IsInFavorite, "SmartPhone");
      }
      else
      {
        // When not split, the left instrument's volume stands for the old value of both sides.
        var oldValue = VolumeMapper.FromVolumeToUi(GetDeviceVolumeLeft());
        SetDeviceVolumeBoth((byte)(VolumeOffset + (value * VolumeSpan)));

        Tracker.VolumeEvent().VolumeChanged("Both", oldValue, newValue, _homeViewModel.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)_homeViewModel.ProgramManager.GetCurrentSelectedProgramIndex(), _homeViewModel.ProgramManager.GetCurrentSelectedProgram().DeviceType.ToString(), _homeViewModel.ProgramManager.IsInFavorite, "SmartPhone");
      }

      _homeViewModel.CardModel.VolumeChangedByUser(
        new Classes.StringsIds(UITestIDs.VolumeChanged, newValue.ToString()),
        IsSplit,
        false);
      _homeViewModel.CardModel.VolumeAdjustedByUser();

      _homeViewModel.CardsVisible = true;
    }

    internal override void DoCollapseSplitCommand()
    {
      if (!IsHomeViewModelAvailable())
      {
        return;
      }

      // On collapse, the bottom slider's value is written to both sides and both sliders are
      // unmuted, unless both sliders were already muted. The tracker records the new split state
      // in every case.
      if (!IsSplit)
      {
        if (!TopSlider.Muted || !BottomSlider.Muted)
        {
          SetDeviceVolumeBoth((byte)(VolumeOffset + (BottomSlider.Slider.Value * VolumeSpan)));
          TopSlider.Muted = BottomSlider.Muted = false;
        }

        _homeViewModel.CardModel.VolumeAdjustedByUser();
      }

      Tracker.VolumeEvent().Split(IsSplit, _homeViewModel.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)_homeViewModel.ProgramManager.GetCurrentSelectedProgramIndex(), _homeViewModel.ProgramManager.GetCurrentSelectedProgram().DeviceType.ToString(), _homeViewModel.ProgramManager.IsInFavorite, "SmartPhone");
    }

    internal override void ProgramSelectionChanged(object source, EventArgs args)
    {
      base.ProgramSelectionChanged(source, args);
      RefelectDeviceVisibility();
    }

    internal override void MixInStateChanged(Model.IHearingInstrument instrument)
    {
      base.MixInStateChanged(instrument);
      RefelectDeviceVisibility();

      // After mixin changes, the volumes are realigned through the base class, with the flag set
      // to true.
      AdjustVolumes(true);
    }

    /// <summary>
    /// Copies the hearing system's device visibility into HomeViewModel; it does nothing if
    /// HomeViewModel cannot be resolved.
    /// </summary>
    private void RefelectDeviceVisibility()
    {
      if (!IsHomeViewModelAvailable())
      {
        return;
      }

      _homeViewModel.DeviceVisible = HearingSystem.GetDeviceVisibility(true);
    }
  }
}
