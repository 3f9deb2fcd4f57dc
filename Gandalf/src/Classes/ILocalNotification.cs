/*
 * Declares sending and dismissing local notifications, plus a tap event for live-assistance chat
 * messages that callers can also raise on demand.
 */
using System.Collections.Generic;

namespace Gandalf.Classes
{
    public interface ILocalNotification
    {

        void SendLocalNotification(string title, string subtitle, string body, LocalNotificationIdentifier identifier, bool playSound = true, Dictionary<string,string> extras = null, double? delay = null);

        event LocalNotificationTapped OnLiveAssistanceChatMessageLocalNotificationTapped;
        void RaiseLiveAssistanceChatMessageLocalNotificationTappedEvent();
        void DismissAllNotifications();
        void DismissNotifications(params LocalNotificationIdentifier[] identifiers);
    }

    public delegate void LocalNotificationTapped(object source, System.EventArgs e);

    /// <summary>
    /// Each identifier has an explicit int value, and the same identifiers are passed when sending
    /// and when dismissing, so one kind can be dismissed while others stay; Unknown is 0.
    /// </summary>
    public enum LocalNotificationIdentifier : int
    {
        Unknown = 0,
        LiveAssistanceChatMessage = 3080120,
        LiveAssistanceShareVideo = 12011922, // date: 12-01-1922 only keeps for id definition
        ReceiverError = 180905,
        LiveAssistanceMissedCall = 8746372,
    }
}
