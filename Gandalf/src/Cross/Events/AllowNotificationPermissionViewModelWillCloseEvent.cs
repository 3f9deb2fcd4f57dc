using MvvmCross.Plugins.Messenger;

namespace Gandalf.Cross.Events
{
    /// <summary>
    /// Published before the permission screen starts closing; the startup rule completes on it.
    /// </summary>
    public class AllowNotificationPermissionViewModelWillCloseEvent : MvxMessage
    {
        public AllowNotificationPermissionViewModelWillCloseEvent(object sender) : base(sender)
        {
        }
    }
}
