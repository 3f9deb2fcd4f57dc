namespace Gandalf.ReceiverInEar
{
    using Classes;
    using Model;
    using Persistence;

    /// <summary>
    /// Extension methods for managing the settings for the RIE.
    /// </summary>
    public static class RiePersistenceSettingsExtension
    {
        /// <summary>
        /// Sets if what side the warning dialog has been shown.
        /// </summary>
        /// <param name="persistenceManager"></param>
        /// <param name="side">Which side the warning dialog has been shown.</param>
        /// <param name="didShow">True if the warning dialog has been shown.</param>
        public static void SetDidShowRieErrorDialog(this IPersistenceManager persistenceManager, RieErrorSide side, bool didShow)
        {
            // None is accepted and ignored here, whereas the getters throw for it.
            switch (side)
            {
                case RieErrorSide.None:
                    break;

                case RieErrorSide.Left:
                    persistenceManager.SetUserSetting("settings.rie.didshowrieerrordialogforleftside", didShow);
                    break;

                case RieErrorSide.Right:
                    persistenceManager.SetUserSetting("settings.rie.didshowrieerrordialogforrightside", didShow);
                    break;

                // Both writes the same value to each side separately; no combined key exists.
                case RieErrorSide.Both:
                    SetDidShowRieErrorDialog(persistenceManager, RieErrorSide.Left, didShow);
                    SetDidShowRieErrorDialog(persistenceManager, RieErrorSide.Right, didShow);
                    break;
            }
        }

        /// <summary>
        /// Gets if a warning dialog has been shown.
        /// </summary>
        /// <param name="persistenceManager"></param>
        /// <param name="side">Which side of the hearing instruments the dialog was shown for.</param>
        /// <returns>True if the warning dialog has been shown.</returns>
        public static bool GetDidShowRieErrorDialog(this IPersistenceManager persistenceManager, RieErrorSide side)
        {
            // Both is true only when each side has been shown. None and any other value throw
            // ArgumentOutOfRangeException.
            switch (side)
            {
                case RieErrorSide.Left:
                    return persistenceManager.GetUserSettingAsBool("settings.rie.didshowrieerrordialogforleftside", false);
                case RieErrorSide.Right:
                    return persistenceManager.GetUserSettingAsBool("settings.rie.didshowrieerrordialogforrightside", false);
                case RieErrorSide.Both:
                    // Both is evaluated with &&, so the right side is read only when the left side
                    // is true.
                    return GetDidShowRieErrorDialog(persistenceManager, RieErrorSide.Left) && GetDidShowRieErrorDialog(persistenceManager, RieErrorSide.Right);
                default:
                    // Reached for None, so callers must not query with None.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets for which side the push notification has been sent.
        /// </summary>
        /// <param name="persistenceManager"></param>
        /// <param name="side">The side of the push notification has been sent.</param>
        /// <param name="didSend">True if the push notification has been sent.</param>
        public static void SetDidSendRieErrorPushNotification(this IPersistenceManager persistenceManager, RieErrorSide side, bool didSend)
        {
            // Mirrors SetDidShowRieErrorDialog: None is a no-op, and Both writes each side under
            // its own key.
            switch (side)
            {
                case RieErrorSide.None:
                    break;

                case RieErrorSide.Left:
                    persistenceManager.SetUserSetting("settings.rie.didsendrieerrorpushnotificationforleftside", didSend);
                    break;

                case RieErrorSide.Right:
                    persistenceManager.SetUserSetting("settings.rie.didsendrieerrorpushnotificationforrightside", didSend);
                    break;

                case RieErrorSide.Both:
                    SetDidSendRieErrorPushNotification(persistenceManager, RieErrorSide.Left, didSend);
                    SetDidSendRieErrorPushNotification(persistenceManager, RieErrorSide.Right, didSend);
                    break;
            }
        }

        /// <summary>
        /// Gets for which side a push notification been sent.
        /// </summary>
        /// <param name="persistenceManager"></param>
        /// <param name="side">Which side the push notification was sent for.</param>
        /// <returns>True if the push notification has been sent.</returns>
        public static bool GetDidSendRieErrorPushNotification(this IPersistenceManager persistenceManager, RieErrorSide side)
        {
            switch (side)
            {
                case RieErrorSide.Left:
                    return persistenceManager.GetUserSettingAsBool("settings.rie.didsendrieerrorpushnotificationforleftside", false);
                case RieErrorSide.Right:
                    return persistenceManager.GetUserSettingAsBool("settings.rie.didsendrieerrorpushnotificationforrightside", false);
                case RieErrorSide.Both:
                    // Both requires both sides to have been sent; None throws in the default
                    // branch.
                    return GetDidSendRieErrorPushNotification(persistenceManager, RieErrorSide.Left) && GetDidSendRieErrorPushNotification(persistenceManager, RieErrorSide.Right);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets the RIE data for a hearing instruments side.
        /// </summary>
        /// <param name="persistenceManager"></param>
        /// <param name="side">Side of the RIE data.</param>
        /// <returns>The RIE data.</returns>
        public static string GetLastSentRieStatus(this IPersistenceManager persistenceManager, HearingInstrumentSide side)
        {
            // Every side other than Left, whatever its value, maps to the right-side key.
            if (side == HearingInstrumentSide.Left)
            {
                // Defaults to an empty string when the value was never stored or has been cleared.
                return persistenceManager.GetUserSettingAsString("settings.rie.lastsentriedataleft", string.Empty);
            }
            else
            {
                return persistenceManager.GetUserSettingAsString("settings.rie.lastsentriedataright", string.Empty);
            }
        }

        /// <summary>
        /// Sets the RIE data for a hearing instrument side.
        /// </summary>
        /// <remarks>
        /// Used to be able to compare values and not unnecessarily save the RIE data on the cloud.
        /// Only the last value is saved.
        /// The value must not be stored as byte[].
        /// </remarks>
        /// <param name="persistenceManager"></param>
        /// <param name="side">Which side of the hearing instruments the value is for.</param>
        /// <param name="valueSent">Value to set.</param>
        public static void SetLastSentRieStatus(this IPersistenceManager persistenceManager, HearingInstrumentSide side, string valueSent)
        {
            // Every side other than Left is written to the right-side key. Passing an empty string
            // clears the value.
            if (side == HearingInstrumentSide.Left)
            {
                persistenceManager.SetUserSetting("settings.rie.lastsentriedataleft", valueSent);
            }
            else
            {
                persistenceManager.SetUserSetting("settings.rie.lastsentriedataright", valueSent);
            }
        }
    }
}
