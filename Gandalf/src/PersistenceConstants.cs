/*
 * Central table of the string keys the app stores its values under: onboarding, consent,
 * permissions, nudging, streaming and feature settings. Each key is a const string, so its value
 * is compiled into every caller. Two constants with the same string would address the same stored
 * value, and changing a string leaves data saved under the old one unread. Some nested groups
 * build their keys from a shared Base prefix.
 */
namespace Gandalf
{
	public static class PersistenceConstants
	{
		public const string AppVersion = "settings.appinfo.version";
		public const string IsNotFirstApplicationRun = "splash.is.first.time.application.run";
		public const string HideDemoLabel = "settings.hide.demo.label";
		public const string AutoProgramChange = "settings.auto.program.change";
		public const string AutoProgramChangeDemo = "settings.auto.program.change.demo";
		public const string AutoProgramChangeDialogShown = "settings.auto.program.change.dialog.shown";

		/// <summary>
		/// The consent keys hold a decline count and the last known consent state.
		/// </summary>
		public const string NumberOfConsentDeclines = "settings.consent.numberofdeclines";
		public const string LastKnownConsentState = "settings.consent.lastknownconsentstate";

		/// <summary>
		/// Namespaced like a type path rather than with a settings. prefix; the string itself is
		/// the key.
		/// </summary>
		public const string AppUtcStartTimeKey = "Gandalf.Consent.ConsentRule.AppUtcStartTimeKey";

		public const string CanShowLiveAssistancePermissionDialog = "settings.onboarding.AskPermissionAllowed";
		public const string IsUserPresentedWithNativePermissionDialog = "settings.onboarding.NativePermissionDialogAllowed";

		public const string VOIPPNSHandle = "settings.voip.voippnshandle";

		public const string HasUserEnteredCheckListView = "settings.voip.HasUserEnteredCheckListView";

		/// <summary>
		/// Each RIE flag and each last-sent data value has one key per side, so left and right are
		/// tracked independently.
		/// </summary>
		public const string DidShowRieErrorDialogForLeftSide = "settings.rie.didshowrieerrordialogforleftside";
		public const string DidShowRieErrorDialogForRightSide = "settings.rie.didshowrieerrordialogforrightside";
		public const string DidSendRieErrorPushNotificationForLeftSide = "settings.rie.didsendrieerrorpushnotificationforleftside";
		public const string DidSendRieErrorPushNotificationForRightSide = "settings.rie.didsendrieerrorpushnotificationforrightside";
		public const string LastSentRieDataLeft = "settings.rie.lastsentriedataleft";
		public const string LastSentRieDataRight = "settings.rie.lastsentriedataright";

		public const string NotificationNudgeCount = "settings.notification.nudgeCount";
		public const string DidPromptForPreNotificationPermissionDuringEntryFlow = "settings.notification.didpromptforprenotificationpermissionduringentryflow";

		public const string DidShowLocationPermissionRationale = "settings.location.didshowlocationpermissionrationale";

		public const string DidShowCameraPermissionRationale = "settings.camera.didshowcamerapermissionrationale";

		public const string FinderFirstTimeDialogShown = "settings.finder.first.time.dialog.shown";
		
		/// <summary>
		/// The k-prefixed keys use underscore style and no settings. prefix.
		/// </summary>
		public const string kHapticFeedbackKey = "haptic_feedback_preference";
		
		public const string kCrownAdjustmentKey = "crown_adjustment_preference";

		public const string kSoundEnhancerKey = "sound_enhancer_preference";

		/// <summary>
		/// Nested classes group keys by feature, read as
		/// PersistenceConstants.DirectStreaming.HearingAidsBondedAsAsha and the like.
		/// </summary>
		public static class DirectStreaming
		{
			public const string HiSupportsStreamingLeftKey = "settings.directStreaming.HiSupportsStreamingLeft";
			public const string HiSupportsStreamingRightKey = "settings.directStreaming.HiSupportsStreamingRight";
			public const string MobileDeviceSupportsStreaming = "settings.directStreaming.MobileDeviceSupportsStreaming";
			public const string HearingAidsBondedAsAsha = "settings.directStreaming.HearingAidsBondedAsAsha";
		}

		public static class FitPic
		{
			public const string DidSelectPersonalLearningFitPic = "settings.didtappersonallearningfitpic";
			public const string IsVideoGuideEnabled = "settings.fitpic.isvideoguideenabled";
		}

		public static class LiveAssistance
		{
			public const string TestModeVisible = "testSettings.la.testModeVisible";
			public const string MissedCallTimeStamp = "settings.la.missedCall.timestamp";
		}

		public static class NPS
		{
			/// <summary>
			/// Base is joined at compile time, so ShowCount is "settings.npsscore.ShowCount"; all
			/// three NPS keys share that prefix.
			/// </summary>
			public const string Base = "settings.npsscore.";
			public const string ShowCount = Base + "ShowCount";
			public const string NPSScore = Base + "NPSscore";
			public const string TimeStamp = Base + "timestamp";
		}

		public static class Nudging
		{
			public const string Level = "settings.nudging.level";
			public const string TimeStamp = "settings.nudging.time.stamp";
			public const string Enabled = "settings.nudging.status";
			public const string LevelOnDemoMode = "settings.nudging.status.on.demo.mode";
			public const string AcceleratedMode = "settings.nudging.accelerated.mode";
			public const string RestartIntroScreenMode = "settings.nudging.restart.intro.screens";
			/// <summary>
			/// InDemoMode and LevelOnDemoMode are distinct keys, so the demo state and the
			/// demo-mode level are stored apart.
			/// </summary>
			public const string InDemoMode = "settings.nudging.in.demo.mode";
			public const string LastFittedID = "settings.nudging.last.fitted.id";
			public const string IntroShown = "settings.nudging.intro.shown";
		}

		public static class Onboarding
		{
			public const string ObsoleteOnBoardingShown = "settings.nboarding.shown";
			public const string ObsoleteOnBoardingPromptAllowedKey = "settings.onboarding.isallowed";
			public const string OnBoardingPromptIsAllowedKey = "settings.onboarding.prompt.isallowed";
			public const string OnBoardingPromptShownKey = "settings.oboarding.prompt.shown";
			public const string OnBoardingIsAllowedKey = "settings.oboarding.isallowed";
		}

		public static class Permissions
		{
			/// <summary>
			/// One key each for the when-in-use and always location permissions, recording past
			/// denials separately.
			/// </summary>
			public const string HasDeniedLocationWhenInUsagePermissionInPast = "settings.permissions.hasdeniedlocationwheninusagepermissioninpast";
			public const string HasDeniedLocationAlwaysPermissionInPast = "settings.permissions.hasdeniedlocationalwayspermissioninpast";
		}

		public static class Rules
		{
			public const string Base = "startup.rules.";
			/// <summary>
			/// Resolves to "startup.rules.cooldown".
			/// </summary>
			public const string CoolDownRule = Base + "cooldown";
		}

		public static class StoreRating
		{
			public const string Base = "settings.storerating.";
			/// <summary>
			/// Resolves to "settings.storerating.shown".
			/// </summary>
			public const string Shown = Base + "shown";
		}
	}
}
