using MvvmCross.Core.ViewModels;

namespace Gandalf.ROS
{
    /// <summary>
    /// Row with an apply action for its parent details view; ApplyCommand and the texts are set by
    /// the caller.
    /// </summary>
    public class ROSDetailsApplyViewModel
    {
        public FontStyle TitleStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveLeft;

        public FontStyle SubTitleStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.BodyLeft;

        public GNColor ButtonBackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background3;

        public FontStyle ButtonTitleStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.Button1;

        public GNColor SeparatorLineColor { get; set; } = SharedThemeManager.LightTheme.Background3;

        public ROSDetailsApplyViewModel(RFTDetailsViewModel parentModel)
        {
            ParentModel = parentModel;
        }

        public RFTDetailsViewModel ParentModel { get; set; }

        public IMvxCommand ApplyCommand { get; set; }

        public string ApplyTitle { get; set; }

        public System.DateTimeOffset ReceivedDate { get; set; }

        public string Title { get; set; }

        public GNColor IconColor { get; set; }

        public string IconName { get; set; }
    }
}
