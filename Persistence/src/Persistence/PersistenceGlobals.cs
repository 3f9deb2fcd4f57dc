/*
 * Central string keys for stored settings and state flags, grouped into nested classes by area.
 * Callers refer to the constants, but the string value is what identifies an entry. Editing a
 * value therefore makes code read and write a different key.
 */
namespace Persistence
{
    public static class PersistenceGlobals
    {
        public const string Mfi2EnabledDialogShown = "mfi2.enabled.dialog.shown";

        public const string Mfi2Negotiated = "mfi2.negotiated";

        public const string BLEDeviceStorage = "ble.device.storage";

        public const string AdvanceFeatureHasShownPricePointDifferentiation = "state.has.displayed.price.point.differentiation";

        public const string EntryFlowCompleted = "settings.entry.flow.completed";

        public const string FittingId = "settings.fitting.id";

        public const string WhatsNewStatus = "settings.whats.new.status";

        public const string CorrelationId = "app.correlation.id";

        public const string AuracastIntroductory = "auracast.introductory";

        /// <summary>
        /// The nested classes only group the names; each value still carries its own full dotted
        /// prefix.
        /// </summary>
        public static class BaiduToken
        {
            public const string UserId = "settings.baidu.userId";
            public const string ChannelId = "settings.baidu.channelId";
        }

        public static class CloudSettings
        {
            /// <summary>
            /// These test keys use the testSettings prefix, unlike the settings keys beside them.
            /// </summary>
            public const string IsTestRfuAvailableKey = "testSettings.cloud.isRfuAvailable";
            public const string IsTestRosAvailableKey = "testSettings.cloud.isRosAvailable";
            public const string IsAnalyticsAvailableKey = "settings.cloud.isAnalyticsAvaliable";
            public const string LatestUserConsentKey = "settings.cloud.latestUserConsent";
        }

        public static class CountryCode
        {
            public const string User = "settings.countrycode.user";
            public const string Cloud = "settings.countrycode.cloud";
        }
    }
}
