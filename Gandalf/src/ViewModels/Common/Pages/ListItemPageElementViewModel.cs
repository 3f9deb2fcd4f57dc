/*
 * Describes a bulleted list row: a bullet label, a message label, a background and the gap between
 * bullet and text, each a notifying property. Every field starts with a styled default.
 * CreateDefaultWithText only swaps in a message label for the given text and restates the default
 * background.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class ListItemPageElementViewModel : PageElementViewModel
    {
        public static ListItemPageElementViewModel CreateDefaultWithText(StringsIds text)
        {
            return new ListItemPageElementViewModel
            {
                Text = ROS.Common.RosStylingHelper.CreateMessageLabel(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageBackgroundColor
            };
        }

        /// <summary>
        /// Each item starts with the default bullet and an empty message label, so neither is null.
        /// </summary>
        private LabelViewModel bullet = ROS.Common.RosStylingHelper.CreateDefaultBullet();
        public LabelViewModel Bullet
        {
            get => this.bullet;
            set => this.SetProperty(ref this.bullet, value, nameof(this.Bullet));
        }

        private LabelViewModel message = ROS.Common.RosStylingHelper.CreateMessageLabel(new StringsIds());
        /// <summary>
        /// The property is named Text while its backing field is message; the notification uses the
        /// property name, which is what bindings listen for.
        /// </summary>
        public LabelViewModel Text
        {
            get => this.message;
            set => this.SetProperty(ref this.message, value, nameof(this.Text));
        }

        /// <summary>
        /// The factory sets this same color, so factory-built and directly constructed items get
        /// the same background.
        /// </summary>
        private GNColor backgroundColor = ROS.Common.RosStylingHelper.MessageBackgroundColor;
        public GNColor BackgroundColor
        {
            get => this.backgroundColor;
            set => this.SetProperty(ref this.backgroundColor, value, nameof(this.BackgroundColor));
        }

        /// <summary>
        /// Default gap of 8 units between bullet and text.
        /// </summary>
        private float textToBulletSpacing = 8;
        public float TextToBulletSpacing
        {
            get => this.textToBulletSpacing;
            set => this.SetProperty(ref this.textToBulletSpacing, value, nameof(this.TextToBulletSpacing));
        }
    }
}
