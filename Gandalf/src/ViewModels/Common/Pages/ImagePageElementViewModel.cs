using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class ImagePageElementViewModel : PageElementViewModel
    {
        /// <summary>
        /// With no tint the icon gets GNColor.Empty; the image name also serves as the UI test id.
        /// </summary>
        public static ImagePageElementViewModel CreateWithImage(string imageName, GNColor? tintColor = default,
            ViewContentMode contentMode = ViewContentMode.Center)
        {
            return new ImagePageElementViewModel
            {
                Image = new IconViewModel {IconName = imageName, UITestID = imageName, NormalColor = tintColor ?? GNColor.Empty},
                ContentMode = contentMode
            };
        }

        public IconViewModel Image { get; set; }
        /// <summary>
        /// Center is the default here as well, so directly constructed instances match the factory
        /// default.
        /// </summary>
        public ViewContentMode ContentMode { get; set; } = ViewContentMode.Center;
    }
}
