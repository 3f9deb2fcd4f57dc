/*
 * Describes a frame's background as either a plain theme color or a named image, chosen by the
 * color style given at construction, which defaults to Dark. The style starts as Undefined, so
 * assigning ColorStyle in the constructor always triggers SetupColors, and both properties are
 * filled before the object is returned.
 */
using Gandalf.Classes;

using Common;

namespace Gandalf.ViewModels.Common
{
    public class FrameBackground : ThemedMvxViewModel
    {
        private GNColor _backgroundColor;
        private string _backgroundImage;
        public FrameBackground() : this(ColorStyles.Dark)
        {
        }

        public FrameBackground(ColorStyles style)
        {
            ColorStyle = style;
        }

        public GNColor BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                SetProperty(ref _backgroundColor, value);
            }
        }

        public string BackgroundImage
        {
            get { return _backgroundImage; }
            internal set
            {
                SetProperty(ref _backgroundImage, value);
            }
        }

        /// <summary>
        /// Light gives the theme background with an empty image name. Any other style, Dark
        /// included, gives an empty color plus a fixed image resource name.
        /// </summary>
        internal override void SetupColors()
        {
            if (ColorStyle == ColorStyles.Light)
            {
                BackgroundColor = Theme.Background;
                BackgroundImage = "";
            }
            else
            {
                BackgroundColor = GNColor.Empty;
                BackgroundImage = "back_black_iphone6";
            }
        }
    }
}
