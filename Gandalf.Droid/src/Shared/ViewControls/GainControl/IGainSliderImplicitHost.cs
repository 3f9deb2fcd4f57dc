/*
 * Receives callbacks from a GainSliderControl, passing the host view, when a value change begins,
 * ends, and for each new float value.
 */
using Android.Views;

namespace Gandalf.Droid.Shared.ViewControls.GainControl
{
    public interface IGainSliderImplicitHost
    {
        void SliderValueChangeBegin(View host, GainSliderControl slider);
        void SliderValueChangeEnd(View host, GainSliderControl slider);
        void SliderValueChanged(View host, GainSliderControl slider, float value);
    }
}
