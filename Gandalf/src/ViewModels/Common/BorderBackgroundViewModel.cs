/*
 * A bindable pair of fill and border colors for a bordered background. Each setter raises its
 * notice by the literal property name, so renaming a property means changing that string too.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common
{
    public class BorderBackgroundViewModel : MvxViewModel
    {
        private GNColor _fillColor;
        private GNColor _borderColor;

        public GNColor FillColor
        {
            get { return _fillColor; }
            set
            {
                _fillColor = value;
                RaisePropertyChanged("FillColor");
            }
        }

        public GNColor BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                RaisePropertyChanged("BorderColor");
            }
        }
    }
}
