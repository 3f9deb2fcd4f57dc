/*
 * Holds the content of one help page, namely its title, body, image and video string, together
 * with fixed theme colours for its text box and inner view. It serves as an entry of
 * HelpGroupsViewModel's HelpItems. Each setter raises change notification only when the new value
 * differs under !=, so assigning the same value again does not refresh bound views.
 */
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels.Help
{
    public class HelpItemViewModel : MvxViewModel
    {
        public GNColor TextBoxBackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background2;
        public GNColor InnerViewBackgroundColor { get; set; } = SharedThemeManager.LightTheme.ElementDialog;
        /// <summary>
        /// The border colour comes from the dark theme while the two backgrounds come from the
        /// light theme.
        /// </summary>
        public GNColor InnerViewBorderColor { get; set; } = SharedThemeManager.DarkTheme.Divider;
        /// <summary>
        /// These backing fields are public, so writing them directly skips the setters and raises
        /// no PropertyChanged.
        /// </summary>
        public LabelViewModel title;
        public LabelViewModel body;
        public IconViewModel helpImage;
        public string helpVideo;

        public LabelViewModel Title
        {
            get => title;
            set
            {
                if (value != title)
                {
                    title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public LabelViewModel Body
        {
            get => body;
            set
            {
                if (value != body)
                {
                    body = value;
                    RaisePropertyChanged(() => Body);
                }
            }
        }

        public IconViewModel HelpImage
        {
            get => helpImage;
            set
            {
                if (value != helpImage)
                {
                    helpImage = value;
                    RaisePropertyChanged(() => HelpImage);
                }
            }
        }

        public string HelpVideo
        {
            get => helpVideo;
            set
            {
                if (value != helpVideo)
                {
                    helpVideo = value;
                    RaisePropertyChanged(() => HelpVideo);
                }
            }
        }
    }
}
