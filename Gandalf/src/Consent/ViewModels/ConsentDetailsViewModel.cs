/*
 * Builds the single page element of a consent details page. It shows either the consent's main
 * HTML body or, for a chosen item, the bold title and HTML content of one checkbox. If the consent
 * manager has no context yet, the consent is fetched and a new context is stored there before
 * reading from it. A network failure or any other exception replaces the content with one of two
 * error captions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Consent.States;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Model.Consent;
using MvvmCross.Core.ViewModels;
using System.Net;

namespace Gandalf.Consent.ViewModels
{
    public class ConsentDetailsViewModel : BaseConsentViewModel
    {
        int goToItem;

        public ConsentDetailsViewModel() : base()
        {

        }

        protected override async Task<PageElementViewModel[]> CreateItems()
        {
            var elements = new List<PageElementViewModel>();
            // Two HTML line breaks separate the bold checkbox title from its content.
            String space = "<br/><br/>";
            try
            {
                if (_consentManager.ConsentContextInstance == null)
                {
                    ConsentInfo consentInfo = await _consentManager.GetUserConsentAsync();
                    _consentManager.ConsentContextInstance = new States.ConsentContext(consentInfo);
                }

                string htmlString;

                // GoToItem is 1-based for checkboxes: 0 selects the body, and e.g. 2 selects the
                // checkbox at index 1.
                if (GoToItem == 0)
                {
                    htmlString =  _consentManager.ConsentContextInstance.ConsentInfo.BodyHtml;
                }
                else
                {
                    // A GoToItem larger than the checkbox count makes ElementAt throw
                    // ArgumentOutOfRangeException, which the general catch below turns into the
                    // service-down message.
                    htmlString = "<strong>" + _consentManager.ConsentContextInstance.ConsentInfo.Checkboxes.ElementAt(GoToItem - 1).Title + "</strong>" + space + _consentManager.ConsentContextInstance.ConsentInfo.Checkboxes.ElementAt(GoToItem - 1).ContentHtml;
                }

                elements.Add(HtmlMessagePageElementViewModel.CreateDefaultWithText(this, new StringsIds(UITestIDs.FinalHtmlString, htmlString)));
            }
            catch (WebException)
            {
                // Clearing first ensures the error caption is the only element returned.
                elements.Clear();
                elements.Add(MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds(LocalizedStrings_Auto.ConsentOverviewCaptionErrorMsgNoCloud)));
            }
            catch (Exception)
            {
                elements.Clear();
                elements.Add(MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds(LocalizedStrings_Auto.ConsentPopupBodyErrorMsgServiceDown1)));
            }

            return await Task.FromResult(elements.ToArray());
        }

        public override void Init(ConsentPageViewModelInitArguments args)
        {
            base.Init(args);
            Header.AddBackButton(this);
            Footer.ShowView = false;
            // args.Item chooses which content CreateItems shows.
            GoToItem = args.Item;
        }

        protected override void OnInitComplete()
        {
            base.OnInitComplete();
        }

        public int GoToItem
        {
            get => goToItem;
            // SetProperty stores the value and raises change notification only when it differs
            // from the current one.
            set => SetProperty(ref goToItem, value);
        }
    }
}
