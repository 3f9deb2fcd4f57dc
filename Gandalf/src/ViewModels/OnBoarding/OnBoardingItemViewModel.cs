/*
 * Holds the content of one onboarding page: title, body, help image and help video name. It also
 * holds background and border colors taken from the shared light and dark themes. Each property
 * setter raises a change notification only when the new value differs from the current one by !=.
 */
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.OnBoarding
{
    public class OnBoardingItemViewModel : MvxViewModel
    {
		/// <summary>
		/// These backing fields are public, so assigning them directly skips the change
		/// notification that the matching properties raise.
		/// </summary>
		public LabelViewModel title;
		public LabelViewModel body;
		public IconViewModel helpImage;
        public string helpVideo;

        public GNColor TextBoxBackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background2;

		public GNColor InnerViewBackgroundColor { get; set; } = SharedThemeManager.LightTheme.ElementDialog;

		public GNColor InnerViewBorderColor { get; set; } = SharedThemeManager.DarkTheme.Divider;

		/// <summary>
		/// Leaves every content property null. Callers fill them through the notifying setters.
		/// </summary>
		public OnBoardingItemViewModel()
        {
            
        }

        public LabelViewModel Title
        {
            get { return title; }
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
            get { return body; }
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
            get { return helpImage; }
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
            get { return helpVideo; }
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
