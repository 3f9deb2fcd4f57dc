namespace Gandalf.ROS.RSR
{
    using Classes;
    using ViewModels.Common;
    using ViewModels.Common.Pages;

    /// <summary>
    /// Defines an <see cref="FlowDescriptionViewModel"/>.
    /// </summary>
    [NavigationFlow.NavigationFlow(true)]
    public class FlowDescriptionViewModel : PageElementViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlowDescriptionViewModel"/> class.
        /// </summary>
        public FlowDescriptionViewModel()
            : this(new StringsIds("ROSNewRsrLabelStep1Help"), new StringsIds("ROSNewRsrLabelStep2Help"), new StringsIds("ROSNewRsrLabelStep3Help"))
        {
        }

        /// <summary>
        /// Gets or sets the color of the graphics tint.
        /// </summary>
        /// <value>
        /// The color of the graphics tint.
        /// </value>
        public GNColor GraphicsTintColor { get; set; }
            = SharedThemeManager.LightTheme.Brand;

        /// <summary>
        /// Gets or sets the step 1 icon.
        /// </summary>
        /// <value>
        /// The step 1 icon.
        /// </value>
        public IconViewModel Step1Icon { get; set; }
            = CreateStepIcon("ros_entry_illustration_1_m");

        /// <summary>
        /// Gets or sets the step 2 icon.
        /// </summary>
        /// <value>
        /// The step 2 icon.
        /// </value>
        public IconViewModel Step2Icon { get; set; }
            = CreateStepIcon("ros_entry_illustration_2_m");

        /// <summary>
        /// Gets or sets the step 3 icon.
        /// </summary>
        /// <value>
        /// The step 3 icon.
        /// </value>
        public IconViewModel Step3Icon { get; set; }
            = CreateStepIcon("ros_entry_illustration_4_m");

        /// <summary>
        /// Gets or sets the step 4 icon.
        /// </summary>
        /// <value>
        /// The step 4 icon.
        /// </value>
        public IconViewModel Step4Icon { get; set; }
            = CreateStepIcon("ros_entry_illustration_5_m");

        /// <summary>
        /// Gets or sets the step 5 icon.
        /// </summary>
        /// <value>
        /// The step 5 icon.
        /// </value>
        public IconViewModel Step5Icon { get; set; }
            = CreateStepIcon("ros_entry_illustration_6_m");

        /// <summary>
        /// Gets or sets the background color.
        /// </summary>
        /// <value>
        /// The background color.
        /// </value>
        public GNColor BackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowDescriptionViewModel"/> class.
        /// </summary>
        /// <param name="helpText1">The first help text.</param>
        /// <param name="helpText2">The second help text.</param>
        /// <param name="helpText3">The third help text.</param>
        public FlowDescriptionViewModel(StringsIds helpText1, StringsIds helpText2, StringsIds helpText3)
        {
            this.HelpText1 = CreateHelpText(helpText1);
            this.HelpText2 = CreateHelpText(helpText2);
            this.HelpText3 = CreateHelpText(helpText3);
        }

        /// <summary>
        /// Gets or sets the name of the first help text.
        /// </summary>
        /// <value>
        /// The name of the first help text.
        /// </value>
        public LabelViewModel HelpText1 { get; set; }

        /// <summary>
        /// Gets or sets the name of the second help text.
        /// </summary>
        /// <value>
        /// The name of the second help text.
        /// </value>
        public LabelViewModel HelpText2 { get; set; }

        /// <summary>
        /// Gets or sets the name of the third help text.
        /// </summary>
        /// <value>
        /// The name of the third help text.
        /// </value>
        public LabelViewModel HelpText3 { get; set; }

        /// <summary>
        /// Every help label uses the centered caption style.
        /// </summary>
        private static LabelViewModel CreateHelpText(StringsIds text)
        {
            return new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered,
                Text = text,
            };
        }

        /// <summary>
        /// All step icons use the theme's Element colour, not the GraphicsTintColor property.
        /// </summary>
        private static IconViewModel CreateStepIcon(string imageName)
        {
            return new IconViewModel
            {
                IconName = imageName,
                NormalColor = SharedThemeManager.LightTheme.Element,
            };
        }
    }
}
