/*
 * Describes one dialog button. On top of the base button it holds a corner radius, border color
 * and width, four content insets and a close-button flag. Each setter stores the value and raises
 * a change notification under the property's name, so bound views update. The constructor takes
 * the normal and pressed colors from the light theme's button style. DialogViewModel.Init reads
 * IsCloseButton once and wraps the Click of each flagged button so that pressing it closes the
 * dialog.
 */
using System.Linq;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels
{
    public class DialogButtonViewModel : ButtonViewModel
    {
        /// <summary>
        /// When this is true at dialog Init time, Click is wrapped to close the dialog, run the
        /// original command and then call the finished handler. Setting it after Init has no effect
        /// on a dialog that is already open.
        /// </summary>
        private bool _isCloseButton;
        private float _cornerRadius = 4.0f; // default from mocks
        private GNColor _borderColor = SharedThemeManager.LightTheme.ElementDialog; // Default from mocks
        private float _borderWidth = 0.75f; // Default from mocks
        private float _topInset = 5f; // default from mocks
        private float _bottomInset = 5f; // default from mocks
        private float _leftInset = 15f; // default from mocks
        private float _rightInset = 15f; // default from mocks

        public DialogButtonViewModel()
        {

            // Both colors come from the light theme, whatever other theme is active.
            NormalColor = SharedThemeManager.LightTheme.ButtonStyle.NormalColor;
            PressedColor = SharedThemeManager.LightTheme.ButtonStyle.PressedColor;
        }

        public float CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                _cornerRadius = value;
                // The notification name is a plain string, so it has to be kept in step if the
                // property is renamed.
                RaisePropertyChanged("CornerRadius");
            }
        }

        public float BorderWidth
        {
            get { return _borderWidth; }
            set
            {
                _borderWidth = value;
                RaisePropertyChanged("BorderWidth");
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

        public float TopInset
        {
            get { return _topInset; }
            set
            {
                _topInset = value;
                RaisePropertyChanged("TopInset");
            }
        }

        public float BottomInset
        {
            get { return _bottomInset; }
            set
            {
                _bottomInset = value;
                RaisePropertyChanged("BottomInset");
            }
        }

        public float LeftInset
        {
            get { return _leftInset; }
            set
            {
                _leftInset = value;
                RaisePropertyChanged("LeftInset");
            }
        }

        public float RightInset
        {
            get { return _rightInset; }
            set
            {
                _rightInset = value;
                RaisePropertyChanged("RightInset");
            }
        }
        public bool IsCloseButton
        {
            get { return _isCloseButton; }
            set
            {
                _isCloseButton = value;
                RaisePropertyChanged("IsCloseButton");
            }
        }
    }
}
