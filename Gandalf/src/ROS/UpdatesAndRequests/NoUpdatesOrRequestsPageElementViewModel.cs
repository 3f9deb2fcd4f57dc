/*
 * Shows the placeholder card for an empty list of updates and requests. It has a header label, a
 * message label and, in one case, a bordered button that navigates to LaunchViewModel. The
 * constructor picks the label texts from NoUpdatesType and areHisConnected. The button's command
 * stores the root view model on RsrFlowManager before it navigates.
 */
using Gandalf.Classes;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using Gandalf.ROS.Common;
using Gandalf.ROS.RSR;

namespace Gandalf.ROS.UpdatesAndRequests
{
	public class NoUpdatesOrRequestsPageElementViewModel : PageElementViewModel
    {
		/// <summary>
		/// The static fonts are read from the light theme when the class is first used, which is
		/// before any instance field initializer below reads them.
		/// </summary>
		private static readonly FontStyle HeaderFont = CreateHeaderFont();
		private static readonly FontStyle MessageFont = CreateMessageFont();
		private static readonly FontStyle ButtonFont = CreateButtonFont();

		private LabelViewModel header = new LabelViewModel
		{
		    FontStyle = HeaderFont,
			Text = new StringsIds(uiTestID: "RemoteOptimizationRFXInstallNewFittingNonAvailableNoPreviousRequests"),
		};

		private LabelViewModel message = new LabelViewModel
		{
			FontStyle = MessageFont,
			Text = new StringsIds(uiTestID: "RemoteOptimizationRFXInstallNewFittingNonAvailableLabelNoPreviousRequests"),
		};
		private ButtonViewModel requestHelpButton;

		public NoUpdatesOrRequestsPageElementViewModel(IMvxViewModel rootViewModel, NoUpdatesType type, bool areHisConnected)
		{
			// RootViewModel must be assigned before CreateRequestHelpButton runs, because that
			// method captures RootViewModel into the button's command when the button is created.
			RootViewModel = rootViewModel;
			switch (type) {
			case NoUpdatesType.NoOpenUpdatesAndRequests:
				// Only NoOpenUpdatesAndRequests with areHisConnected true gets a button; in every
				// other combination RequestHelpButton stays null.
				if (areHisConnected) {
					requestHelpButton = CreateRequestHelpButton();
				}
				break;
			case NoUpdatesType.NoClosedUpdatesAndRequests:
				header.Text = new StringsIds(uiTestID: "RemoteOptimizationRFXNonClosedAvailableNoRequests");
				message.Text = new StringsIds(uiTestID: "RemoteOptimizationRFXNonClosedAvailableLabelNoRequests");
				break;
			}

			// This runs after the switch, so when areHisConnected is false it replaces whichever
			// message text the field initializer or the NoClosedUpdatesAndRequests case set, while
			// the header text is kept.
			if (!areHisConnected) {
                message.Text = new StringsIds();
			}
		}


		public LabelViewModel Header
		{
			get
			{
				return header;
			}
			set
			{
				SetProperty(ref header, value);
			}
		}

		public LabelViewModel Message
		{
			get
			{
				return message;
			}
			set
			{
				SetProperty(ref message, value);
			}
		}

		public ButtonViewModel RequestHelpButton
		{
			get
			{
                return requestHelpButton;
			}
			set
			{
				SetProperty(ref requestHelpButton, value);
			}
		}

		public IMvxViewModel RootViewModel { get; private set; }

		private static FontStyle CreateHeaderFont()
		{
			return SharedThemeManager.LightTheme.FontStyles.HeaderCenter;
		}

		private static FontStyle CreateMessageFont()
		{
			return SharedThemeManager.LightTheme.FontStyles.BodyLeft;
		}

		private static FontStyle CreateButtonFont()
		{
			var font = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter;
			font.Weight = "Bold";
			return font;
		}

		private static IMvxCommand CreateRequestHelpTap(IMvxViewModel root)
		{
			return new MvxCommand(() =>
			{
				// The root is stored in RsrFlowManager before navigation, so it is already set
				// when LaunchViewModel is shown.
				RsrFlowManager.RsrRequestFromEmptyRootViewModel = root;
				NavigationHelper.ShowViewModel<LaunchViewModel>();
			});
		}

		private ButtonViewModel CreateRequestHelpButton()
		{
			var btn = new ButtonViewModel
			{
				Label = new LabelViewModel
				{
					FontStyle = ButtonFont,
					Text = new StringsIds(uiTestID: "RemoteOptimizationRFXInstallNewFittingNonAvailableButtonNoPreviousRequests")
				},
				Click = CreateRequestHelpTap(RootViewModel),
				Enabled = true,
				BorderColor = SharedThemeManager.LightTheme.Divider,
				BorderWidth = 1,
				BorderCornerRadius = 4,
				ShowBorder = true
			};

			return btn;
		}
	}
}
