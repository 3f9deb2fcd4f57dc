using MvvmCross.Plugins.Messenger;

namespace Gandalf.Cross.Events
{
    /// <summary>
    /// Published after the permission screen has been closed through navigation.
    /// </summary>
    public class AllowNotificationPermissionViewModelDidCloseEvent : MvxMessage
    {
        public AllowNotificationPermissionViewModelDidCloseEvent(object sender) : base(sender)
        {
        }
    }
}
