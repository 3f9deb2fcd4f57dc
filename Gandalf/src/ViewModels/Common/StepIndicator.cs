/*
 * Holds bindable state for a step indicator: the number of steps, a default step and a selected
 * step, two labels, and the fill and stroke colors. Each property raises a change notification
 * through SetProperty. The class does no checking between values, so SelectedStep and DefaultStep
 * are not kept within Steps.
 */
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common
{

    public class StepIndicator : MvxViewModel
    {
        private int steps; 

        private int defaultStep;

        private int selectedStep;

        private LabelViewModel title;

        private LabelViewModel valueTitle;

        private GNColor strokeColor;

        private GNColor fillColor;

        private bool visible;

        /// <summary>
        /// Both labels and both colors come from the light theme. Visible is left false and the
        /// step numbers stay at 0 until a caller sets them.
        /// </summary>
        public StepIndicator()
        {
            Title = new LabelViewModel
            {
                NormalColor = SharedThemeManager.LightTheme.ElementContrast,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };

            ValueTitle = new LabelViewModel
            {
                NormalColor = SharedThemeManager.LightTheme.ElementContrast,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };

            // The fill uses the theme's element color and the stroke uses its divider color.
            FillColor = SharedThemeManager.LightTheme.Element;
            StrokeColor = SharedThemeManager.LightTheme.Divider;
        }

        public LabelViewModel Title
        {
            get { return title; }
            set
            {
                SetProperty(ref title, value);
            }
        }

        public LabelViewModel ValueTitle
        {
            get { return valueTitle; }
            set
            {
                SetProperty(ref valueTitle, value);
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                SetProperty(ref visible, value);
            }
        }

        public int Steps
        {
            get { return steps; }
            set { 
                SetProperty(ref steps, value);
            }
        }

        public int DefaultStep
        {
            get { return defaultStep; }
            set {
                SetProperty(ref defaultStep, value);
            }
        }

        /// <summary>
        /// The value is stored as given; assigning the current value raises no notification.
        /// </summary>
        public int SelectedStep
        {
            get { return selectedStep; }
            set { 
                SetProperty(ref selectedStep, value);
            }
        }

        public GNColor StrokeColor
        {
            get { return strokeColor; }
            set
            {
                SetProperty(ref strokeColor, value);
            }
        }

        public GNColor FillColor
        {
            get { return fillColor; }
            set { 
                SetProperty(ref fillColor, value);
            }
        }
    }
}
