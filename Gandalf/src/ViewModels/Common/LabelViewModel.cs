/*
 * A text label whose colors follow its font style. A changed FontStyle reruns SetupColors, which
 * copies the style's selected and text colors into the selector base.
 */
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common
{
    public class LabelViewModel : UISelectorViewModel
    {
        private StringsIds _text;
        private FontStyle _fontStyle;

        public StringsIds Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public string InnerText
        {
            get => _text?.Text;
            // Builds a new StringsIds from the current UITestID and the given string and assigns
            // it through Text. The UITestID is null when there is no text yet.
            set => Text = new StringsIds(_text?.UITestID, value);
        }


        public FontStyle FontStyle
        {
            get => _fontStyle;
            set
            {
                if (SetProperty(ref _fontStyle, value))
                {
                    SetupColors();
                }
            }
        }

        public MvxCommand Click { get; set; }

        internal override void SetupColors()
        {
            SelectedColor = _fontStyle.SelectedColor;
            NormalColor = _fontStyle.TextColor;
        }
    }
}
