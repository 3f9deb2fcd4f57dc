/*
 * First page of the consent flow. It shows a fixed intro of headers, an image and text blocks, a
 * cancel button in the page and the header, and a footer Start button that is always enabled.
 * Start opens a new consent flow through the state manager and attaches the consent manager's
 * current consent context to it. It then navigates to the declaration page with the new flow id
 * and this page's consent state.
 */
using System.Threading.Tasks;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.Consent.ViewModels {
    [NavigationFlow (true)]
    public class ConsentLaunchViewModel : BaseConsentViewModel {
        /// <summary>
        /// The intro content is static, so Task.FromResult meets the async contract without any
        /// real asynchronous work.
        /// </summary>
        protected override async Task<PageElementViewModel[]> CreateItems () {
            return await Task.FromResult (NewConsentIntro ());
        }

        protected override void OnInitComplete () {
            base.OnInitComplete ();

            Buttons.Add (CreateCancelButton ());
            Header.ButtonList.Add (CreateCancelButton ());

            Footer.AddButton (CreateButton (
                new SimplePageButtonCommand (m => StartConsent (),
                    m => true),
                CreateButtonLabel (new Classes.StringsIds ("ConsentPopupToolbarItemStart"),
                    SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight),
                alignment: Alignment.Center, iconAlignment: Alignment.Left));
        }

        private void StartConsent () {
            var consentFlow = StateDataManager.StartNewConsentFlow (this);
            // The declaration page reads ConsentInfo from this Consent in its own OnInitComplete,
            // so it must be set before navigating.
            consentFlow.Consent = _consentManager.ConsentContextInstance;
            // State is passed along explicitly so the declaration page can choose its renewal or
            // expired title. CreateNextPageArgs would carry only the flow id.
            ShowViewModel<ConsentDeclarationViewModel> (new ConsentPageViewModelInitArguments { FlowId = consentFlow.Id, State = State });
        }

        /// <summary>
        /// Static and rebuilt on every call, so each page instance gets its own element objects.
        /// </summary>
        private static PageElementViewModel[] NewConsentIntro () {
            return new PageElementViewModel[] {
                new DividerPageElementViewModel { Height = 10f, IndentationLevel = -1f, BackgroundColor = RosStylingHelper.MessageTitleBackgroundColor },
                    MessagePageElementViewModel.CreateHeaderWithText (new Classes.StringsIds ("ConsentPopupCaptionHeader1")),
                    MessagePageElementViewModel.CreateHeaderMessageWithText (new Classes.StringsIds ("ConsentPopupCaption")),
                    new DividerPageElementViewModel { Height = 10f, IndentationLevel = -1f, BackgroundColor = RosStylingHelper.MessageBackgroundColor },
                    ImagePageElementViewModel.CreateWithImage ("consent_intro", SharedThemeManager.LightTheme.Element, ViewContentMode.Center),
                    MessagePageElementViewModel.CreateDefaultWithCenteredText (new Classes.StringsIds ("ConsentIntroCaptionHeader2")),
                    MessagePageElementViewModel.CreateDefaultWithText (new Classes.StringsIds ("ConsentIntroCaptionHeader3")),
                    MessagePageElementViewModel.CreateDefaultWithText (new Classes.StringsIds ("ConsentIntroBody3")),

                    new DividerPageElementViewModel { Height = 10f, IndentationLevel = -1f, BackgroundColor = RosStylingHelper.MessageBackgroundColor },
                    MessagePageElementViewModel.CreateDefaultWithText (new Classes.StringsIds ("ConsentIntroCaptionHeader4")),
                    MessagePageElementViewModel.CreateDefaultWithText (new Classes.StringsIds ("ConsentIntroBody4")),
            };
        }
    }
}
