/*
 * Applies the LabelViewModel styling helpers to a message element's Message label and returns the
 * element, so page elements chain the same way labels do. Each method assigns the helper's result
 * back to Message; the label helpers return the same instance they receive.
 */
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf
{
    public static class MessagePageElementViewModelExtensions
    {
        public static MessagePageElementViewModel CenterAligned(this MessagePageElementViewModel msg)
        {
            // Message must not be null, because the label helper reads its FontStyle.
            msg.Message = msg.Message.CenterAligned();
            return msg;
        }

        public static MessagePageElementViewModel LeftAligned(this MessagePageElementViewModel msg)
        {
            msg.Message = msg.Message.LeftAligned();
            return msg;
        }

        public static MessagePageElementViewModel RightAligned(this MessagePageElementViewModel msg)
        {
            msg.Message = msg.Message.RightAligned();
            return msg;
        }

        public static MessagePageElementViewModel Bolded(this MessagePageElementViewModel msg)
        {
            msg.Message = msg.Message.Bolded();
            return msg;
        }

        public static MessagePageElementViewModel Weighted(this MessagePageElementViewModel msg, string weight)
        {
            msg.Message = msg.Message.Weighted(weight);
            return msg;
        }

        public static MessagePageElementViewModel Spaced(this MessagePageElementViewModel msg, float space, LineSpaceUnit unit)
        {
            msg.Message = msg.Message.Spaced(space, unit);
            return msg;
        }
    }
}
