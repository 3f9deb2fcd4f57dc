/*
 * Shows the terms of use as an HTML page and records the user's accept or decline choice,
 * reporting it through OnCompletion as a startup rule result. The constructor creates both
 * commands first, then Init builds the footer and header, decodes the base64 terms body as UTF-8,
 * puts the version text in place of its placeholder, wraps it in a font tag and starts loading the
 * page elements that CreateItems builds from that content. Accept and decline are enabled only
 * when no scrolling is needed or the bottom has been reached. Accepting stores acceptance, while
 * declining stores the refusal and switches the hearing model into demo mode; both then close the
 * page.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.Managers.StartupManager.Rules;
using Gandalf.Managers.TermsManager;
using Model;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.App.Tracking.Gandalf.Events;

namespace Gandalf.ViewModels.Terms
{
	public class TermsViewModel : PageViewModelBase, IRuleCompletion<bool>
	{ 
		/// <summary>
		/// Base64 text of the terms HTML; Init decodes it and puts the version string wherever
		/// placeholder1 occurs.
		/// </summary>
		private readonly string html64 = Resources.StringsLegal.TermsAndConditionsBody;
		private StringsIds htmlContent;

		private readonly string placeholder1 = "[--SWVERSION--]";		

		private readonly IHearingModel _hearingModel;
		private readonly ITracker _tracker;
		private readonly ITermsManager _termsManager;

		public bool ShowFooter { get; set; } = true;

		protected IMvxCommand DeclineStepCommand { get; private set; }

		protected IMvxCommand AcceptStepCommand { get; private set; }
		


		protected override ObservableCollection<PageElementViewModel> Elements => PageElements;

		public TermsViewModel(IHearingModel hearingModel, ITermsManager termsManager, ITracker tracker)
		{
			_hearingModel = hearingModel;
			_tracker = tracker;
			_termsManager = termsManager;

			AskForConsent = true;

			// Both commands are created before Init because CreateFooter hands them to the footer
			// buttons; created later, the buttons would receive null.
			DeclineStepCommand = new MvxCommand(DeclineStep, CanDeclineStep);

			AcceptStepCommand = new MvxCommand(AcceptStep, CanAcceptStep);

			Init();

			// These values make CanAcceptStep and CanDeclineStep both return false at the start,
			// so neither choice is possible until IsScrollAtBottom becomes true.
			IsScrollNecesarry = true;
			IsScrollAtBottom = false;

			Tracker.NavigationEvent().NavigatedTo(ViewType.Terms);
		}

		public event EventHandler<bool> OnCompletion;

		private void Init()
		{
			// The footer is built only while terms are not accepted; CreateHeader also hides it
			// once terms were declined, so a user who declined earlier gets a close button and no
			// footer.
			if (_termsManager.IsTermsAccepted())
			{
				ShowFooter = false;
			}
			else
			{
				Footer = CreateFooter();
			}

			Header = CreateHeader();

			var htmlBytes = Convert.FromBase64String(html64);

			var appInfo = Mvx.GetSingleton<IAppInfo>();
			var fontName = Resources.CommonConfig.FontName;
			// Builds the replacement text: the app version, a comma and a space, then © followed
			// by the year of the UTC build timestamp.
			var swVersion = $"{appInfo.AppVersion}, ©{ BuildInfo.TimeStampUtc.Year}";

			htmlContent = new StringsIds("TermsAndConditionsBody",
				$"<font face={fontName}>{Encoding.UTF8.GetString(htmlBytes, 0, htmlBytes.Length).Replace(placeholder1, swVersion)}</font>");

			// htmlContent has to be assigned before this point, because CreateItems reads it when
			// the page elements are built.
			LoadDataAsync();
		}

		/// <summary>
		/// Stores acceptance with the terms manager before raising OnCompletion with true, so
		/// handlers that query the manager see the new state, then closes the page and tracks the
		/// event.
		/// </summary>
		private void AcceptStep()
		{
			_termsManager.AcceptTerms();

			OnCompletion?.Invoke(this, true);

			Close(this);

			_tracker.TermsAndConditionEvent().EnterFrom("FromOnboarding");
		}

		/// <summary>
		/// True when no scrolling is required or the user has reached the bottom; CanDeclineStep
		/// applies the same rule.
		/// </summary>
		private bool CanAcceptStep()
		{
			return !IsScrollNecesarry || IsScrollAtBottom;
		}

		/// <summary>
		/// Stores the refusal and turns on demo mode before raising OnCompletion with false, then
		/// closes the page and tracks the close.
		/// </summary>
		private void DeclineStep()
		{
			_termsManager.DeclineTerms();
			SetInDemoMode();
			OnCompletion?.Invoke(this, false);

			Close(this);

			_tracker.TermsAndConditionEvent().Close("Reason");
		}

		private bool CanDeclineStep()
		{
			return !IsScrollNecesarry || IsScrollAtBottom;
		}

		private WizardStatusViewModel CreateHeader()
		{
			var header = WizardStatusViewModelFactory.Create(0, "progress_1", true);
			header.ShowView = false;
			header.ColorStyle = ColorStyles.Light;
			// Once any choice exists, the page becomes dismissable through a close button and the
			// footer is hidden.
			if (_termsManager.IsTermsAcceptedOrDeclined())
			{
				header.AddCloseButton(this);
				ShowFooter = false;
			}
			header.Title = new LabelViewModel()
			{
				FontStyle = SharedThemeManager.LightTheme.FontStyles.Title,
				Text = new StringsIds("EntryflowTitleTermsOfUse")
			};
			
			return header;
		}
		/// <summary>
		/// Returns two elements at once, without awaiting: a spacer divider and the HTML element
		/// made from htmlContent, which Init must have set.
		/// </summary>
		protected override Task<PageElementViewModel[]> CreateItems()
		{
			return Task.FromResult(new PageElementViewModel[]
			{
				//This forces some space under the Navigation bar.
				new DividerPageElementViewModel
				{
					Height = 10,
					IndentationLevel = -1,
					BackgroundColor = RosStylingHelper.MessageBackgroundColor
				},
				HtmlMessagePageElementViewModel.CreateDefaultWithText(null, htmlContent)
			});
		}

		private FooterViewModel CreateFooter()
		{
			var footer = FooterViewModelFactory.CreateFooter(ColorStyles.Light);

			footer.AddButton(TermsButtonViewModelFactory.Create(TermsManager.TermsState.Declined, DeclineStepCommand));
			footer.AddButton(TermsButtonViewModelFactory.Create(TermsManager.TermsState.Accepted, AcceptStepCommand));

			return footer;
		}

		/// <summary>
		/// Builds an icon-only close button whose click runs CancelFlow every time, since its
		/// can-execute check returns true.
		/// </summary>
		private ToolbarButtonViewModel CreateCancelButton(Alignment alignment = Alignment.Right)
		{
			var button = new SimplePageButtonCommand(m =>
			{
				CancelFlow();
			}, m => true);

			IconViewModel icon = new IconViewModel()
			{
				IconName = "icon_close_m",
				NormalColor = SharedThemeManager.LightTheme.Element,
			};

			return CreateButton(button, null, icon, ToolbarButtonType.Cancel, alignment, Alignment.Left);
		}

		private ToolbarButtonViewModel CreateButton(PageButtonCommand cmd, LabelViewModel label = null, IconViewModel icon = null, ToolbarButtonType type = ToolbarButtonType.Standard, Alignment alignment = Alignment.Default, Alignment iconAlignment = Alignment.Left)
		{
			// A button needs a label or an icon; with neither, this throws
			// InvalidOperationException.
			if (label == null && icon == null)
			{
				throw new InvalidOperationException("Creating a page button without either a label or an icon is not allowed");
			}

			return new ToolbarButtonViewModel()
			{
				ButtonType = type,
				Click = cmd,
				HorizontalAlignment = alignment,
				Label = label,
				Icon = icon,
				IconHorizontalAlignment = iconAlignment
			};
		}

		private void SetInDemoMode()
		{
			_hearingModel.DemoMode = true;
		}
	}

	public class TermsButtonViewModelFactory
	{
		/// <summary>
		/// Maps Declined to a decline-labeled button with an alert-colored icon and Accepted to an
		/// agree button with a success-colored icon; any other state leaves the result null, skips
		/// the color setup and returns null.
		/// </summary>
		public static ToolbarButtonViewModel Create(TermsManager.TermsState state, IMvxCommand command)
		{
			ToolbarButtonViewModel commandViewModel = null;

			switch (state)
			{
				case TermsManager.TermsState.Declined:
					commandViewModel = ButtonViewModelFactory.CreateToolbarButton("icon_dot_denei_selected_m", new StringsIds("ConsentPopupToolbarItemDecline"), command, ColorStyles.Light, Alignment.Center);
					commandViewModel.Icon.NormalColor = SharedThemeManager.LightTheme.Alert;
					commandViewModel.IconHorizontalAlignment = Alignment.Left;
					break;
				case TermsManager.TermsState.Accepted:
					commandViewModel = ButtonViewModelFactory.CreateToolbarButton("icon_dot_check_selected_s", new StringsIds("ConsentPopupToolbarItemAgree"), command, ColorStyles.Light, Alignment.Center);
					commandViewModel.Icon.NormalColor = SharedThemeManager.LightTheme.Success;
					commandViewModel.IconHorizontalAlignment = Alignment.Left;
					break;
			}
			if (commandViewModel != null)
			{
				// Normal and pressed states share the element color, while the disabled state gets
				// a fixed grey.
				commandViewModel.NormalColor = SharedThemeManager.LightTheme.Element;
				commandViewModel.PressedColor = SharedThemeManager.LightTheme.Element;
				commandViewModel.DisabledColor = GNColor.FromHex("#7b7b7b");
			}
			return commandViewModel;
		}
	}
}
