/*
 * Page element pairing an icon with a caption. CreateTinted builds the caption from the given
 * string id in the centered caption font and tints the named icon with the light theme's brand
 * color.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class ImageAndTextPageElementViewModel : PageElementViewModel
    {
        public static ImageAndTextPageElementViewModel CreateTinted(StringsIds text, string imageName)
        {
            return new ImageAndTextPageElementViewModel
            {
                Text = new LabelViewModel
                {
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered,
                    Text = text
                },
                Image = new IconViewModel {IconName = imageName, NormalColor = SharedThemeManager.LightTheme.Brand}
            };
        }

        public LabelViewModel Text { get; set; }
        public IconViewModel Image { get; set; }
    }
}
