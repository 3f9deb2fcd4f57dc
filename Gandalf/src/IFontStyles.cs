/*
 * Declares the named text styles a theme hands out through IAppTheme.FontStyles, so one
 * implementing object must answer every text role the UI asks for. Every member is a get-only
 * FontStyle property, so an implementation may return a stored instance or build one on each read.
 * The regions and the comment labels above each group only sort the members; the compiler ignores
 * them, and callers reach a style only by its property name.
 */
namespace Gandalf
{
    /// <summary>
    /// Named text styles grouped by where they are used. The group comments name the native view
    /// each group styles.
    /// </summary>
    public interface IFontStyles
    {
        #region Showcase

        /// <summary>
        /// Showcase styles used for general body, caption and header text.
        /// </summary>
        FontStyle Badge { get; }

        /// <summary>
        /// Styles whose names differ only by a suffix such as Centered, Left or Right are separate
        /// members, so an implementation must supply each one even where they end up looking alike.
        /// </summary>
        FontStyle BodyCentered { get; }

        FontStyle BodyLeft { get; }

        FontStyle BodyLeftSpaced { get; }

        FontStyle BodyLeftSpacedItalic { get; }

        FontStyle Button1 { get; }

        FontStyle Button2 { get; }

        FontStyle CaptionCentered { get; }

        FontStyle CaptionHeaderLeft { get; }

        FontStyle CaptionHeaderRight { get; }

        FontStyle CaptionLeft { get; }

        FontStyle HeaderCenter { get; }

        FontStyle BottomMenuActive { get; }

        FontStyle BottomMenuInactive { get; }

        #endregion

        #region Widgets

        /// <summary>
        /// Styles for widgets such as progress indicators, cards, smart buttons and tabs.
        /// </summary>
        FontStyle ProgressSmall { get; }

        /// <summary>
        /// The interface has no methods, so nothing here links an Active style to its Inactive or
        /// Selected counterpart; choosing between them when state changes is left to code outside
        /// this interface.
        /// </summary>
        FontStyle CardTitle1Active { get; }

        FontStyle SmartButtonActiveCenter { get; }

        FontStyle SmartButtonActiveCenterSelected { get; }

        FontStyle SmartButtonInactive { get; }

        FontStyle TabActive { get; }

        FontStyle TabInactive { get; }
        #endregion

        #region Themes Snippets

        // UINavigationBar
        FontStyle Title { get; }

        FontStyle HeaderLeft { get; }

        FontStyle NavigationRight { get; }

        FontStyle CEText { get; }

        // UIToolbar
        FontStyle ToolbarItemActiveLeft { get; }

        /// <summary>
        /// The toolbar group has active and inactive styles for left, center and right, but the
        /// Action variants exist only in the active state; there is no inactive Action member.
        /// </summary>
        FontStyle ToolbarItemInactiveLeft { get; }

        FontStyle ToolbarItemActiveCenter { get; }

        FontStyle ToolbarItemInactiveCenter { get; }

        FontStyle ToolbarItemActiveRight { get; }

        FontStyle ToolbarItemInactiveRight { get; }

        FontStyle ToolbarItemActionActiveLeft { get; }

        FontStyle ToolbarItemActionActiveCenter { get; }

        FontStyle ToolbarItemActionActiveRight { get; }

        // UITableViewHeaderFooter
        FontStyle CardTitle2ActiveLeft { get; }

        FontStyle CardTitle2InactiveLeft { get; }

        FontStyle CardTitle2ActiveCenter { get; }

        FontStyle CardTitle2InactiveCenter { get; }

        // UITableViewCell
        FontStyle IconLabelActive { get; }

        FontStyle IconLabelInactive { get; }

        FontStyle IconLabelDisabled { get; }

        FontStyle CardTitle1EditActive { get; }

        FontStyle NavigationActionRightInactive { get; }

        // UICollectionView
        FontStyle SmartButtonLeft { get; }

        FontStyle SmartButtonRight { get; }

        // CardVolumeCell
        FontStyle CardVolume1Active { get; }

        FontStyle CardTitle3ActiveCenter { get; }

        FontStyle CardTitle3InactiveCenter { get; }

        // CardTitleHeaderRight
        FontStyle BodyRight { get; }

        FontStyle CardTitle4ActiveCenter { get; }

        FontStyle CardTitle4InactiveCenter { get; }

        // Caption Alert Small Footer
        FontStyle CaptionAlertCentered { get; }

        FontStyle CardVolume3Active { get; }

        FontStyle CardVolume2Active { get; }

        // Welcome Tutorial
        FontStyle WelcomeTitle { get; }

        FontStyle WelcomeHeader { get; }

        FontStyle WelcomeBrandSlogan { get; }

        FontStyle WelcomeBrandName { get; }

        FontStyle WelcomeHIQuestion { get; }

        FontStyle WelcomeDemoButton { get; }

        FontStyle LegalDisclaimerSmallBody { get; }

        FontStyle HomeChargingTitle { get; }

        FontStyle HomeChargingDescription { get; }

        // AIAssistant
        FontStyle AIAssistantHeader { get; }

        FontStyle AIAssistantText { get; }

        FontStyle AIAssistantFullText { get; }

        // Entry flow: hearing aids not found
        FontStyle NoHearingAidsFoundTitle { get; }
        /// <summary>
        /// Adding a member anywhere in this interface stops every implementing class from compiling
        /// until it supplies the new property, so a new style has to be added to each theme at the
        /// same time.
        /// </summary>
        FontStyle NoHearingAidsBodyText { get; }
        FontStyle NoHearingAidsLineText { get; }
        FontStyle NoHearingAidsTryAgainButtonText { get; }

        // Notification permission
        FontStyle NudgeNotificationPermissionTitle { get; }
        FontStyle NudgeNotificationPermissionMessage { get; }
        FontStyle NudgeNotificationPermissionToggleText { get; }
        FontStyle NudgeNotificationPermissionSkipText { get; }
        #endregion
    }
}
