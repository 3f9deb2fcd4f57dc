/*
 * Adds an amplitude and an icon name to the TSG button, each raising change notification through
 * SetProperty. TSGAmplitudeViewModel copies the selected button's Amplitude into the noise and
 * sets the icon only in on/off mode.
 */
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.FineTuning
{
    public class TSGAmplitudeButtonViewModel : TSGButtonViewModel
    {
        private float amplitude;
        private string amplitudeIconName;
        public float Amplitude
        {
            get { return amplitude; }
            set
            {
                SetProperty(ref amplitude, value);
            }
        }
        public string AmplitudeIconName
        {
            get { return amplitudeIconName; }
            set
            {
                SetProperty(ref amplitudeIconName, value);
            }
        }
    }
}
