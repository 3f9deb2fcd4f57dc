/*
 * A page element that shows a caption and a text as two labels with fixed body font styles, left
 * and right, on a background colour.
 */
using Gandalf.Classes;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ROS.Common
{
    public class ReceivedPageElementViewModel : PageElementViewModel
    {
        private static readonly FontStyle CaptionFontStyle =
            SharedThemeManager.LightTheme.FontStyles.BodyLeft;
        private static readonly FontStyle TextFontStyle =
            SharedThemeManager.LightTheme.FontStyles.BodyRight;

        private LabelViewModel _caption;
        private LabelViewModel _text;
        
        private GNColor _backgroundColor;

        /// <summary>
        /// Caption and text may be null and are passed to the labels unchanged.
        /// </summary>
        public ReceivedPageElementViewModel(StringsIds caption = null, StringsIds text = null, GNColor? backgroundColor = null)
        {
            this.Caption = new LabelViewModel {Text = caption, FontStyle = CaptionFontStyle};
            this.Text = new LabelViewModel {Text = text, FontStyle = TextFontStyle};
            // Only a null colour falls back to the ROS message-header colour; any colour given is
            // kept.
            this.BackgroundColor = backgroundColor ?? RosStylingHelper.MessageHeaderBackgroundColor;
        }

        /// <summary>
        /// Each property setter goes through SetProperty, so bound views are told when a label or
        /// the colour is replaced.
        /// </summary>
        public LabelViewModel Caption
        {
            get { return this._caption; }
            set { SetProperty(ref this._caption, value); }
        }

        public LabelViewModel Text
        {
            get { return this._text; }
            set { SetProperty(ref this._text, value); }
        }
        
        public GNColor BackgroundColor
        {
            get { return this._backgroundColor; }
            set { SetProperty(ref this._backgroundColor, value); }
        }
    }
}
