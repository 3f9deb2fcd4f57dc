/*
 * Legal information screen that shows a one-group menu of manufacturer, terms of use, an optional
 * consent entry and privacy policy, in that order. Whether the consent entry appears depends on
 * cloud availability and on the last consent result stored in user settings. Availability is
 * forced to Hidden when the cloud is disabled and to All in demo mode. InitMenu builds the first
 * menu, and each later rebuild replaces Menu as a whole.
 */
namespace Gandalf.Consent.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Cloud;
    using MvvmCross.Core.ViewModels;
    using CyveZo.App.Tracking;
    using CyveZo.App.Tracking.Gandalf.Extensions;
    using CyveZo.App.Tracking.Gandalf.Events;
    using Gandalf.ViewModels.Common.Factories;
    using Persistence;
    using System.Collections.ObjectModel;
    using Gandalf.Classes;
    using Helpers;
    using Model.Consent;
    using static Model.HearingInstrumentCheckerJSON;
    using Terms;
    using Gandalf.ViewModels.Common;
    using Gandalf.ViewModels.More;

    public class ConsentLegalViewModel : MvxViewModel
    {
        readonly IPersistenceManager _persistenceManager;
        readonly ICloudManager _cloudManager;
        readonly ITracker _tracker;

        MenuViewModel _menu;
        public MenuViewModel Menu  
        {
            get => _menu;
            private set => SetProperty(ref _menu, value);
        }

        public HeaderViewModel Header { get; set; }

        public ConsentLegalViewModel(IPersistenceManager persistenceManager, ICloudManager cloudManager, ITracker tracker)
        {
            _tracker = tracker;
            _persistenceManager = persistenceManager;
            _cloudManager = cloudManager;
            // Availability changes rebuild the menu so the Consent entry appears or disappears;
            // the handler is detached when the view disappears and attached again, with a rebuild,
            // when it appears again.
            _cloudManager.Consent.CloudAvailabilityChanged += CloudAvailabilityChanged;
            Header = HeaderViewModelFactory.CreateHeader(new StringsIds(LocalizedStrings_Auto.LegalinfoHeaderTitle), ColorStyles.Light);
            Header.AddBackButton(this);
            // A navigation event is recorded once for each construction.
            _tracker.NavigationEvent().NavigatedTo(ViewType.LegalInfo);
        }

        /// <summary>
        /// Starts false because the constructor already subscribes; it pairs every subscribe with
        /// an unsubscribe so repeated appear or disappear calls never attach the handler twice.
        /// </summary>
        bool _availabilityDetached;

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            if (!_availabilityDetached)
                return;
            _availabilityDetached = false;
            _cloudManager.Consent.CloudAvailabilityChanged += CloudAvailabilityChanged;
            // A change while the view was away was missed, so the menu is rebuilt.
            UpdateMenu();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            if (_availabilityDetached)
                return;
            _availabilityDetached = true;
            _cloudManager.Consent.CloudAvailabilityChanged -= CloudAvailabilityChanged;
        }

        ~ConsentLegalViewModel()
        {
            // Removing a handler that is not attached has no effect, so this call is fine whether
            // or not the view detached first.
            _cloudManager.Consent.CloudAvailabilityChanged -= CloudAvailabilityChanged;
        }

        void CloudAvailabilityChanged(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the menu has been
            // rebuilt.
            UpdateMenu();
        }

        public async Task InitMenu()
        {
            await UpdateMenu();
        }

        async Task UpdateMenu()
        {
            // Menu is assigned only once the whole new menu is built; SetProperty then notifies
            // the view.
            Menu = await CreateRootMenu();
        }

        async Task<MenuViewModel> CreateRootMenu()
        {
            var items = new ObservableCollection<MenuSimpleItemViewModel>();
            // items is placed in the group first and filled afterwards, so the order of the Add
            // calls below is the display order.
            var result = new MenuViewModel(_tracker)
            {
                Groups = new ObservableCollection<MenuItemGroupViewModel>
                {
                    new MenuItemGroupViewModel
                    {
                        Items = items
                    }
                }
            };

            CloudAvailabilityInfo cloudAvailability;
            // A disabled cloud hides the consent entry even in demo mode; demo mode shows it
            // without asking the cloud manager.
            if (HearingInstrumentCheckerData.CloudDisabled)
                cloudAvailability = CloudAvailabilityInfo.Hidden;
            else if (DemoModeHelper.IsInDemoMode)
                cloudAvailability = CloudAvailabilityInfo.All;
            else
                cloudAvailability = (await global::Common.Singleton.Get<ICloudManager>()).Consent.CloudAvailability;

            items.Add(new MenuItemBadgeViewModel(typeof(ManufacturerViewModel), null)
            {
                Text = new StringsIds(LocalizedStrings_Auto.MoreGeneralLegalSubmenuManufacturerText),
                AccessoryType = MenuItemAccessoryType.NavigationArrow,
            });
            items.Add(new MenuItemBadgeViewModel(typeof(TermsReadViewModel), null)
            {
                Text = new StringsIds(LocalizedStrings_Auto.MoreGeneralLegalSubmenuTermsOfUseText),
                AccessoryType = MenuItemAccessoryType.NavigationArrow,
            });

            // The stored integer is cast directly to ConsentResult, and the check below only
            // compares it with Unknown.
            var consentAccepted = (ConsentResult)_persistenceManager.GetUserSettingAsInt("settings.cloud.latestUserConsent");

            if (cloudAvailability != CloudAvailabilityInfo.Hidden)
            {
                // The entry is left out only when availability is None and the stored result is
                // Unknown; e.g. None with a stored Failed still shows it, as does Unknown
                // availability with an Unknown result.
                if (!(cloudAvailability == CloudAvailabilityInfo.None && consentAccepted == ConsentResult.Unknown))
                {
                    items.Add(new MenuItemBadgeViewModel(typeof(ConsentOverviewViewModel), null)
                    {
                        Text = new StringsIds(LocalizedStrings_Auto.MoreGeneralLegalSubmenuConsentText),
                        AccessoryType = MenuItemAccessoryType.NavigationArrow,
                    });
                }
            }

            // Privacy policy is always the last item.
            items.Add(new MenuItemBadgeViewModel(typeof(PrivacyPolicyViewModel), null)
            {
                Text = new StringsIds(LocalizedStrings_Auto.MoreGeneralLegalSubmenuPrivacyPolicyText),
                AccessoryType = MenuItemAccessoryType.NavigationArrow,
            });
            return result;
        }
    }
}
