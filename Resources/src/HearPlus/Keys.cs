/*
 * Holds the help guides' string keys as constants whose values come from nameof, so each value is
 * exactly the constant's own identifier. Because they are const, code in other assemblies embeds
 * the string at build time and sees a changed value only when it is rebuilt.
 */
namespace Resources.HearPlus
{
    /// <summary>
    /// Names of the Strings entries the help guides show, for StringsIds to look up.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// Each numbered item is its own key, with the digit part of the name; the Tips for iPhone
        /// guidance below repeats the same three-item pattern.
        /// </summary>
        public const string AccessibilityIOS12GuidanceItem1 = nameof(AccessibilityIOS12GuidanceItem1);
        public const string AccessibilityIOS12GuidanceItem2 = nameof(AccessibilityIOS12GuidanceItem2);
        public const string AccessibilityIOS12GuidanceItem3 = nameof(AccessibilityIOS12GuidanceItem3);
        /// <summary>
        /// Renaming a constant renames its key with it, since nameof follows the identifier, so the
        /// value then no longer matches a Strings entry still under the old name.
        /// </summary>
        public const string AccessibilityShortCutBodyText = nameof(AccessibilityShortCutBodyText);
        public const string AccessibilityShortCutTitle = nameof(AccessibilityShortCutTitle);
        public const string DirectStreamingCompatibilityLink = nameof(DirectStreamingCompatibilityLink);
        public const string HelpButtonNextLabel = nameof(HelpButtonNextLabel);
        public const string HelpButtonPreviousLabel = nameof(HelpButtonPreviousLabel);
        public const string MyCyvezoDirectStreamingBluetoothSettings = nameof(MyCyvezoDirectStreamingBluetoothSettings);
        /// <summary>
        /// The first not-supported key has no digit, and the next ones carry 2 and 3.
        /// </summary>
        public const string MyCyvezoDirectStreamingNotSupported = nameof(MyCyvezoDirectStreamingNotSupported);
        public const string MyCyvezoDirectStreamingNotSupported2 = nameof(MyCyvezoDirectStreamingNotSupported2);
        public const string MyCyvezoDirectStreamingNotSupported3 = nameof(MyCyvezoDirectStreamingNotSupported3);
        /// <summary>
        /// The repair keys count from 0, while the success keys below count from 1.
        /// </summary>
        public const string MyCyvezoDirectStreamingRepair0 = nameof(MyCyvezoDirectStreamingRepair0);
        public const string MyCyvezoDirectStreamingRepair1 = nameof(MyCyvezoDirectStreamingRepair1);
        public const string MyCyvezoDirectStreamingRepair2 = nameof(MyCyvezoDirectStreamingRepair2);
        public const string MyCyvezoDirectStreamingSucces1 = nameof(MyCyvezoDirectStreamingSucces1);
        public const string MyCyvezoDirectStreamingSucces2 = nameof(MyCyvezoDirectStreamingSucces2);
        public const string MyCyvezoLearningMenuTitleDirectStreaming = nameof(MyCyvezoLearningMenuTitleDirectStreaming);
        public const string MyCyvezoMenuTitleTipsForIphone = nameof(MyCyvezoMenuTitleTipsForIphone);
        public const string TipsForIphoneBodyText = nameof(TipsForIphoneBodyText);
        public const string TipsForIphoneIOS12GuidanceItem1 = nameof(TipsForIphoneIOS12GuidanceItem1);
        public const string TipsForIphoneIOS12GuidanceItem2 = nameof(TipsForIphoneIOS12GuidanceItem2);
        public const string TipsForIphoneIOS12GuidanceItem3 = nameof(TipsForIphoneIOS12GuidanceItem3);
        public const string TipsForIphoneReadMore = nameof(TipsForIphoneReadMore);
        public const string TipsForIphoneTitle = nameof(TipsForIphoneTitle);
    }
}
