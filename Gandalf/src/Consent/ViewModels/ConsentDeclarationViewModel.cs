/*
 * Shows the consent declaration: a title picked from the consent state and the consent's HTML
 * body. Cancel buttons go into the page and the header, and the footer gets a Next button that
 * opens the step page for the same flow. Next is enabled only once the user has scrolled to the
 * bottom, when scrolling is needed at all.
 */
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Classes;
using Model.Consent;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using System.Threading.Tasks;

namespace Gandalf.Consent.ViewModels
{
    public class ConsentDeclarationViewModel : BaseConsentViewModel
    {
		private StringsIds declarationHeader;
		private string declarationMessage;

        protected override void OnInitComplete() {
			base.OnInitComplete();

			// Renewal and Expired each get their own title, and any other state falls back to the
			// default title.
			if (State == ConsentState.Renewal) {
				declarationHeader = new Gandalf.Classes.StringsIds("ConsentExpiredRenewalTitleRenewal");
			} else if (State == ConsentState.Expired) {
				declarationHeader = new Gandalf.Classes.StringsIds("ConsentExpiredRenewalTitleExpired");
			} else {
				declarationHeader = new Gandalf.Classes.StringsIds("ConsentDefaultTitle");
			}

			// StateData and its Consent must already be set by Init, because this dereferences
			// both without a null check.
			declarationMessage = StateData.Consent.ConsentInfo.BodyHtml;

			Buttons.Add(CreateCancelButton());
			// CreateCancelButton is called once for each list, so the page and the header hold
			// separate button instances with the same abort-and-cancel action.
			Header.ButtonList.Add(CreateCancelButton());
			Footer.ButtonList.Add(CreateButton(
				    new SimplePageButtonCommand(m => NavigateToConsentStep(), m => CanNavigateToConsentStep(m)),
                    CreateButtonLabel(new Classes.StringsIds("ConsentPopupToolbarItemNext"), SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight),
                    alignment: Alignment.Center, iconAlignment: Alignment.Left));
		}
		
		protected override Task<PageElementViewModel[]> CreateItems() {

            return Task.FromResult(new PageElementViewModel[] {
				new DividerPageElementViewModel { Height = 20f, IndentationLevel = -1f, BackgroundColor = RosStylingHelper.MessageTitleBackgroundColor },
				MessagePageElementViewModel.CreateHeaderWithText(declarationHeader),
				new DividerPageElementViewModel { Height = 10f, IndentationLevel = -1f, BackgroundColor = RosStylingHelper.MessageTitleBackgroundColor },
				new DividerPageElementViewModel { Height = 10f, IndentationLevel = -1f, BackgroundColor = RosStylingHelper.MessageBackgroundColor },
				HtmlMessagePageElementViewModel.CreateDefaultWithText(this, new StringsIds(UITestIDs.DeclarationMessage, declarationMessage)),

			});
		}

		private void NavigateToConsentStep() {
            ShowViewModel<ConsentStepViewModel>(CreateNextPageArgs());
		}

		/// <summary>
		/// Returns false only when scrolling is needed and the view is not at the bottom. For
		/// example, IsScrollNecesarry true with IsScrollAtBottom false disables Next, and
		/// IsScrollNecesarry false enables it whatever the scroll position.
		/// </summary>
		private bool CanNavigateToConsentStep( PageViewModelBase viewmodel) {
			if (IsScrollNecesarry) {
				if (IsScrollAtBottom) {
					return true;
				} else {
					return false;
				}
			}
			return true;
        }
    }
}
