/*
 * Holds the fill color, border color and visibility flag that a bar view binds to, and each one
 * raises a change notification when it changes. The two colors come from the page style of
 * whichever theme the inherited ColorStyle selects.
 */
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Common;
using Resources;

namespace Gandalf.ViewModels.Common
{
    public class BaseBarViewModel : ThemedMvxViewModel
    {
        private GNColor _fillColor;

        public GNColor FillColor
        {
            get { return _fillColor; }
            set
            {
                this.SetProperty(ref _fillColor, value);
            }
        }
        private GNColor _borderColor;

        public  GNColor BorderColor
        {
            get { return  _borderColor; }
            set
            {
                this.SetProperty(ref _borderColor, value);
            }
        }

        private bool _showView = true;
        public bool ShowView
        {
            get { return _showView; }
            set
            {
                this.SetProperty(ref _showView, value);
            }
        }

        /// <summary>
        /// This runs from the base ColorStyle setter only when the style actually changes. It reads
        /// Theme once, so both colors come from the same page style.
        /// </summary>
        internal override void SetupColors()
        {
            Gandalf.Classes.PageStyle pageStyle = Theme.PageStyle;
            FillColor = pageStyle.FillColor;
            BorderColor = pageStyle.BorderColor;
        }


    }
}
