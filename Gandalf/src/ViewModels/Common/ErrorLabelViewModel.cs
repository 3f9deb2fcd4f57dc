/*
 * A standalone bindable error message with text, color, visibility and font style. It starts
 * hidden, with a size-12 style in the light theme's brand color.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common
{
    public class ErrorLabelViewModel : MvxViewModel
    {
        private string _errorText;
        private GNColor _errorTextColor;
        private bool _isVisible;
        private FontStyle _fontStyle;

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                RaisePropertyChanged("ErrorText");
            }
        }

        public GNColor ErrorTextColor
        {
            get { return _errorTextColor; }
            // There is no public setter, so the color changes only through FontStyle.
            private set
            {
                _errorTextColor = value;
                RaisePropertyChanged("ErrorTextColor");
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        public FontStyle FontStyle
        {
            get { return _fontStyle; }
            set
            {
                _fontStyle = value;
                // Writes the field rather than the property, so ErrorTextColor follows the style's
                // NormalColor without raising its own notice here.
                _errorTextColor = _fontStyle.NormalColor;
            }
        }

        public ErrorLabelViewModel()
        {
            // Assigning through the property also sets the error color to the brand color.
            FontStyle = new FontStyle
            {
                NormalColor = SharedThemeManager.LightTheme.Brand,
                Size = 12
            };
            IsVisible = false;
        }
    }
}
