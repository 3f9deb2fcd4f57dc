/*
 * A label that can carry an animated alert and a flag for showing it, and always switches to the
 * centered caption style when its colors are set up.
 */
namespace Gandalf.ViewModels.Common
{
    public class AlertLabelViewModel : LabelViewModel
    {
        private bool _showAlertView = false;
        private AnimatedAlertViewModel animatedAlertViewModel;

        public bool ShowAlertView
        {
            get => _showAlertView;
            set => SetProperty(ref _showAlertView, value);
        }

        public AnimatedAlertViewModel AnimatedAlertViewModel
        {
            get => animatedAlertViewModel;
            set => SetProperty(ref animatedAlertViewModel, value);
        }

        internal override void SetupColors()
        {
            base.SetupColors();
            // If this changes FontStyle, the LabelViewModel setter calls SetupColors again. That
            // second pass assigns the same style, so SetProperty reports no change and the
            // recursion stops.
            FontStyle = Theme.FontStyles.CaptionCentered;
        }
    }
}
