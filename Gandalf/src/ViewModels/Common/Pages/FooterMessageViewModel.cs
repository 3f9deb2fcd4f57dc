/*
 * Supplies a footer element whose label and background come from the shared styling helper. The
 * factory is the usual way to build one: a directly constructed instance has a null Message and an
 * unset BackgroundColor.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class FooterMessageViewModel : PageElementViewModel
    {
        /// <summary>
        /// Same styling as the cell footer message, including IndentationLevel -1.
        /// </summary>
        public static FooterMessageViewModel CreateFooterMessageWithText(StringsIds text)
        {
            return new FooterMessageViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateTinyFooterText(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageHeaderBackgroundColor,
                IndentationLevel = -1
            };
        }

        private LabelViewModel message;
        public LabelViewModel Message
        {
            get => this.message;
            set
            {
                this.message = value;
                this.RaisePropertyChanged(nameof(this.Message));
            }
        }

        /// <summary>
        /// Not notified, so a change made after binding does not reach the view.
        /// </summary>
        public GNColor BackgroundColor { get; set; }
    }
}
