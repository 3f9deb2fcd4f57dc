/*
 * Builds single-label message elements for pages, each factory pairing a label style from the
 * shared styling helper with one of three backgrounds. The message background goes with body,
 * centered, bold and italic text, the title background with titles, and the header background with
 * headers, header messages, captions and cell footers. Message notifies on every assignment,
 * whereas BackgroundColor goes through SetProperty. A directly constructed instance has no label
 * until Message is set.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class MessagePageElementViewModel : PageElementViewModel
    {
        /// <summary>
        /// This and CreateDefaultWithCenteredText build the same element; both remain because
        /// either may be called.
        /// </summary>
        public static MessagePageElementViewModel CreateDefaultCenteredWithText(StringsIds text)
        {
            // Gives the same result as CreateDefaultWithCenteredText; changing one without the
            // other makes the two factories differ.
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateCenteredMessageLabel(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageBackgroundColor
            };
        }

        /// <summary>
        /// Bold comes from the center header label style, yet the element sits on the plain message
        /// background, not the header background.
        /// </summary>
        public static MessagePageElementViewModel CreateDefaultCenteredAndBoldWithText(StringsIds text)
        {
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateCenterHeader(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageBackgroundColor
            };
        }
        /// <summary>
        /// The non-centered counterpart of CreateDefaultCenteredWithText, with the same background.
        /// </summary>
        public static MessagePageElementViewModel CreateDefaultWithText(StringsIds text)
        {
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateMessageLabel(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageBackgroundColor
            };
        }
        /// <summary>
        /// Italic message label on the message background, the same background the plain and
        /// centered factories use.
        /// </summary>
        public static MessagePageElementViewModel CreateItalicsWithText(StringsIds text)
        {
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateItalicsMessageLabel(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageBackgroundColor
            };
        }

        public static MessagePageElementViewModel CreateDefaultWithCenteredText(StringsIds text)
        {
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateCenteredMessageLabel(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageBackgroundColor
            };
        }

        /// <summary>
        /// height is accepted but never used, so the title keeps the label's own sizing.
        /// </summary>
        public static MessagePageElementViewModel CreateTitleWithText(StringsIds text, float? height = null)
        {
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateTitleLabel(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageTitleBackgroundColor
            };
        }

        /// <summary>
        /// Header text is shown in upper case while the UI test id is kept; null text becomes an
        /// empty string instead of throwing.
        /// </summary>
        public static MessagePageElementViewModel CreateHeaderWithText(StringsIds text)
        {
            // Text "Before we begin" is shown as "BEFORE WE BEGIN"; ToUpper without a culture
            // argument uses the current culture, so the result can vary with the device locale.
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateHeaderLabel(new StringsIds(text.UITestID, (text.Text ?? string.Empty).ToUpper())),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageHeaderBackgroundColor
            };
        }

        /// <summary>
        /// Unlike CreateHeaderWithText, the text is neither upper-cased nor given the header label
        /// style; only the header background is shared.
        /// </summary>
        public static MessagePageElementViewModel CreateHeaderMessageWithText(StringsIds text)
        {
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateMessageLabel(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageHeaderBackgroundColor
            };
        }

        /// <summary>
        /// Caption header style on the header background; the text's case is left as given.
        /// </summary>
        public static MessagePageElementViewModel CreateCaptionHeaderWithText(StringsIds text)
        {
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateCaptionHeader(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageHeaderBackgroundColor
            };
        }

        /// <summary>
        /// IndentationLevel -1 sets the footer one level out from the default indent.
        /// </summary>
        public static MessagePageElementViewModel CreateCellFooterMessageWithText(StringsIds text)
        {
            // Tiny footer text on the header background, indented one level out;
            // FooterMessageViewModel builds the same combination as its own type.
            return new MessagePageElementViewModel
            {
                Message = ROS.Common.RosStylingHelper.CreateTinyFooterText(text),
                BackgroundColor = ROS.Common.RosStylingHelper.MessageHeaderBackgroundColor,
                IndentationLevel = -1
            };
        }

        /// <summary>
        /// Starts null; only the factories fill it.
        /// </summary>
        private LabelViewModel message;
        /// <summary>
        /// Raises a notification even when the same label is assigned again, so bindings refresh in
        /// either case.
        /// </summary>
        public LabelViewModel Message
        {
            get => this.message;
            set
            {
                this.message = value;
                this.RaisePropertyChanged(nameof(this.Message));
            }
        }

        private GNColor backgroundColor;
        /// <summary>
        /// Every factory sets this; a directly constructed instance keeps the field's default until
        /// it is assigned.
        /// </summary>
        public GNColor BackgroundColor
        {
            get => this.backgroundColor;
            set => this.SetProperty(ref this.backgroundColor, value, nameof(this.BackgroundColor));
        }
    }
}
