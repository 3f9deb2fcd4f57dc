/*
 * Maps each chat message to a layout resource id by its Sender, and uses that id unchanged as both
 * the view type and the layout.
 */
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.Droid.Areas.Personal.LiveSupport
{
    public class ChatRecyclerViewTemplateSelector : IMvxTemplateSelector
    {
        public int ItemTemplateId { get; set; }

        public int GetItemViewType(object forItemObject)
        {
            if (forItemObject is ChatMessage chatMessage)
            {
                // "app" picks the fromme layout and "fsw" the fromhcp layout; any other Sender,
                // null included, throws, as does an item that is not a ChatMessage.
                switch (chatMessage.Sender)
                {
                    case "app":
                        return Resource.Layout.item_chat_fromme;
                    case "fsw":
                        return Resource.Layout.item_chat_fromhcp;
                    default:
                        throw new System.ArgumentOutOfRangeException("forItemObject", "Undefined model type!");
                }
            }
            throw new System.ArgumentOutOfRangeException("forItemObject", "Undefined model type!");
        }

        public int GetItemLayoutId(int fromViewType)
        {
            // Identity: view type and layout id are the same number.
            return fromViewType;
        }
    }
}
