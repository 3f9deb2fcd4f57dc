/*
 * Fixed English text and store identifiers for the deprecation dialog and notification, in two
 * parallel sets, Select and Pro. Each set holds an Android store id, an iOS store link, a dialog
 * title, body, confirm and dismiss labels, and a notification title. The constants are not
 * localized; callers pick a set and show these strings as they stand.
 */
namespace Gandalf.AppDeprecation.Strings
{
	public static class MyCyvaniaStrings
	{
		#region Deprecation strings

		/// <summary>
		/// The Android value is a package name while the iOS value is a full store URL, so opening
		/// the store needs different handling on each platform.
		/// </summary>
		public const string FenlarioEnhanceSelectDroidStoreId = "com.example.selectapp";
		public const string FenlarioEnhanceSelectIosStoreId = "https://apps.apple.com/us/app/idYOUR_SELECT_APP_STORE_ID";

		public const string FenlarioEnhanceSelectDialogTitle = "New App Available";
		public const string FenlarioEnhanceSelectDialogContent = "Fabrikam is thrilled to join forces with Contoso and announce our new app name: Contoso Select. Starting December 1st, the My Fabrikam app will no longer be available or supported. To continue getting the same great app service and support from Contoso, please download the Contoso Select app before December 1st.";
		/// <summary>
		/// Label for the button that leads to downloading the new app; the cancel label dismisses
		/// for now.
		/// </summary>
		public const string FenlarioEnhanceSelectDialogOk = "Download";
		public const string FenlarioEnhanceSelectDialogCancel = "Not Now";

		/// <summary>
		/// Same wording as the Pro notification title.
		/// </summary>
		public const string FenlarioEnhanceSelectNotificationTitle = "Fabrikam is thrilled to join forces with Contoso and announce our new name: Contoso. Tap to learn more.";

		/// <summary>
		/// Pro set mirrors the Select set field for field.
		/// </summary>
		public const string FenlarioEnhanceProDroidStoreId = "com.example.proapp";
		public const string FenlarioEnhanceProIosStoreId = "https://apps.apple.com/us/app/idYOUR_PRO_APP_STORE_ID";

		public const string FenlarioEnhanceProDialogTitle = "New App Available";
		public const string FenlarioEnhanceProDialogContent = "Fabrikam is thrilled to join forces with Contoso and announce our new app name: Contoso Pro. Starting December 1st, the My Fabrikam app will no longer be available or supported. To continue getting the same great app service and support from Contoso, please download the Contoso Pro app before December 1st.";

		public const string FenlarioEnhanceProNotificationTitle = "Fabrikam is thrilled to join forces with Contoso and announce our new name: Contoso. Tap to learn more.";

		public const string FenlarioEnhanceProDialogOk = "Download";
		public const string FenlarioEnhanceProDialogCancel = "Not Now";

		#endregion
	}
}
