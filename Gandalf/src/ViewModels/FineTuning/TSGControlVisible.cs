using System;

namespace Gandalf.ViewModels.FineTuning
{
    /// <summary>
    /// The tinnitus sound generator controls that are shown; combined as flags.
    /// </summary>
    [Flags]
    public enum TSGControlVisible
    {
        None = 0,
        Noise = 1,
        LowFrequence = 2,
        HighFrequence = 4,
        NatucyveZos = 8,
        AmplitudeModulation = 16,
        VolumeControl = 32,
        // The Android views' names for these.
        LowFrequency = LowFrequence,
        HighFrequency = HighFrequence,
        NaturalSounds = NatucyveZos,
        NatucyveZo = NatucyveZos,
        VolumeSliderPair = VolumeControl,
        // The level slider of the natural sounds.
        NaturalSoundLevel = 64
    }
}
