/*
 * Consent overview screen: the page holds no elements and instead exposes a Menu that summarises
 * the user's consent, plus a header Edit button that starts the consent flow again. Each rebuild
 * first disables Edit and then picks one case: demo text, a busy row while cloud availability is
 * unknown, an expired or renewal notice, or the declaration row followed by one row per checkbox
 * with a selected or deselected icon. Only that last case re-enables Edit. Fetching the consent
 * also replaces the consent manager's context, which ConsentDetailsViewModel reads when a row
 * opens it. The Edit command, its enable flag and the last fetched consent are static, so they are
 * shared by every instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Consent.States;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.XPlatform.CloudCommonData;
using Cloud;
using Model;
using Model.Consent;
using System.Net;

namespace Gandalf.Consent.ViewModels
{
    public class ConsentOverviewViewModel : BaseConsentViewModel
    {
        /// <summary>
        /// Holds the consent from the latest rebuild of any instance; each checkbox row passes it
        /// as its parameter.
        /// </summary>
        static ConsentInfo _consentInfo;
        /// <summary>
        /// Replaced in every constructor by a command bound to the newest instance's StartConsent.
        /// </summary>
        static SimplePageButtonCommand _editConsentCommandButton = null;

        readonly ICloudManager _cloudManager;
        readonly IBadgeManager _badgeManager;
        readonly ITracker _tracker;

        public static IconViewModel SelectedIcon { get; } = new IconViewModel
        {
            IconName = "icon_dot_check_selected_s",
            NormalColor = SharedThemeManager.LightTheme.Success
        };
        static IconViewModel DeSelectedIcon { get; } = new IconViewModel
        {
            IconName = "icon_dot_denei_selected_m",
            NormalColor = SharedThemeManager.LightTheme.Alert
        };

        MenuViewModel _menu;
        public MenuViewModel Menu
        {
            get => _menu;
            private set => SetProperty(ref _menu, value);
        }

        ToolbarButtonViewModel _editButton;

        public ConsentOverviewViewModel(ICloudManager cloudManager, IBadgeManager badgeManager, ITracker tracker)
        {
            _cloudManager = cloudManager;
            _badgeManager = badgeManager;
            _tracker = tracker;
            // Three sources trigger a full menu rebuild; all are detached when the view disappears
            // and attached again, with a rebuild, when it appears again.
            _cloudManager.Consent.CloudAvailabilityChanged += CloudAvailabilityChanged;
            _badgeManager.TotalChanged += BadgeManagerTotalChanged;
            DemoModeHelper.IsInDemoModeChanged += IsInDemoModeChanged;

            // Can-execute reads the static CanStartConsent, so RaiseCanExecuteChanged has to be
            // called after that flag changes for the button to update.
            _editConsentCommandButton = new SimplePageButtonCommand(m => StartConsent(), m => CanStartConsent);
            Tracker.NavigationEvent().NavigatedTo(ViewType.Legal);
        }

        /// <summary>
        /// Starts false because the constructor subscribes; it guards ViewAppeared and
        /// ViewDisappeared so the three handlers are attached at most once.
        /// </summary>
        bool _eventsDetached;

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (!_eventsDetached)
                return;
            _eventsDetached = false;
            _cloudManager.Consent.CloudAvailabilityChanged += CloudAvailabilityChanged;
            _badgeManager.TotalChanged += BadgeManagerTotalChanged;
            DemoModeHelper.IsInDemoModeChanged += IsInDemoModeChanged;
            // Rebuilds to catch changes missed while detached; the task is not awaited.
            UpdateMenu();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            if (_eventsDetached)
                return;
            _eventsDetached = true;
            _cloudManager.Consent.CloudAvailabilityChanged -= CloudAvailabilityChanged;
            _badgeManager.TotalChanged -= BadgeManagerTotalChanged;
            DemoModeHelper.IsInDemoModeChanged -= IsInDemoModeChanged;
        }

        ~ConsentOverviewViewModel()
        {
            _cloudManager.Consent.CloudAvailabilityChanged -= CloudAvailabilityChanged;
            _badgeManager.TotalChanged -= BadgeManagerTotalChanged;
            DemoModeHelper.IsInDemoModeChanged -= IsInDemoModeChanged;
        }

        /// <summary>
        /// Shared by all instances; cleared at the start of each rebuild and while a consent run is
        /// in progress.
        /// </summary>
        static bool CanStartConsent { get; set; }

        async void StartConsent()
        {
            // Repeated taps during a run return here, because the flag is cleared before the
            // request starts.
            if (!CanStartConsent)
                return;

            try
            {
                IsBusy = true;
                CanStartConsent = false;
                await _consentManager.RequestConsentAsync(Model.Consent.ConsentState.Start, requestInitiatedByUser: true);
                // The menu is rebuilt only after the consent request completes; if the request
                // throws, the rebuild is skipped.
                await UpdateMenu();
            }
            catch (Exception)
            {
                // Exceptions from the request or the rebuild are dropped here; finally still
                // resets the busy state and the flag.
                return;
            }
            finally
            {
                IsBusy = false;
                // The flag is set true after every run, whatever value the rebuild left in it.
                CanStartConsent = true;
            }
        }

        public IconViewModel GetIcon(bool isRequired)
        {
            // true maps to the green check icon, false to the alert-coloured one.
            return isRequired ? SelectedIcon : DeSelectedIcon;
        }

        public async Task InitMenu()
        {
            // Uses Header, so Header must already be set up when InitMenu is called; the first
            // menu is built only after the Edit button is added.
            _editButton = CreateButton(_editConsentCommandButton, CreateButtonLabel(new StringsIds(LocalizedStrings_Auto.ConsentPopupToolbarItemEdit)));
            Header.ButtonList.Add(_editButton);
            Header.AddBackButton(this);
            await UpdateMenu();
        }

        /// <summary>
        /// The overview lists its content in Menu, so the page itself holds no elements.
        /// </summary>
        protected override Task<PageElementViewModel[]> CreateItems() => Task.FromResult(new PageElementViewModel[0]);

        async Task UpdateMenu()
        {
            Menu = await CreateRootMenu();
        }

        void CloudAvailabilityChanged(object sender, EventArgs e)
        {
            // The rebuild is started without awaiting it; when several events arrive close
            // together, each rebuild assigns Menu when it finishes.
            UpdateMenu();
        }

        void BadgeManagerTotalChanged(object sender, EventArgs e)
        {
            UpdateMenu();
        }

        void IsInDemoModeChanged(object sender, EventArgs e)
        {
            UpdateMenu();
        }
        async Task<MenuViewModel> CreateRootMenu()
        {
            // Disabled first, so Edit stays off while loading and in every case that does not end
            // with the checkbox rows.
            CanStartConsent = false;
            var items = new System.Collections.ObjectModel.ObservableCollection<MenuSimpleItemViewModel>();

            var result = new MenuViewModel(_tracker)
            {
                Groups = new System.Collections.ObjectModel.ObservableCollection<MenuItemGroupViewModel>
                {
                    new MenuItemGroupViewModel
                    {
                        // Default group; the expired, renewal and error cases replace it
                        // completely.
                        HeaderText = new StringsIds(LocalizedStrings_Auto.ConsentPopupCaptionHeader1),
                        Items = items
                    }
                }
            };

            try
            {
                // Demo mode is checked before cloud availability, so no consent is fetched in demo
                // mode.
                if (DemoModeHelper.IsInDemoMode)
                {
                    items.Add(new MenuItemViewModel(null, null)
                    {
                        Text = new StringsIds(LocalizedStrings_Auto.ConsentOverviewDemoText),
                    });
                }
                else if ((await global::Common.Singleton.Get<ICloudManager>()).Consent.CloudAvailability == CloudAvailabilityInfo.Unknown)
                {
                    // While availability is Unknown a busy row is shown; a later
                    // CloudAvailabilityChanged event starts the rebuild that fetches the consent.
                    items.Add(new ActivityMenuItemViewModel
                    {
                        IsActive = true,
                        Text = new StringsIds(LocalizedStrings_Auto.MyCyvezoAssistMenuTitleCheckingAvailability),
                    });
                }
                else
                {
                    _consentInfo = await _consentManager.GetUserConsentAsync();
                    // Replacing the manager's context here means ConsentDetailsViewModel reuses
                    // this consent instead of fetching its own.
                    _consentManager.ConsentContextInstance = new States.ConsentContext(_consentInfo);
                    // Expired is checked before a new version; both cases show a single notice
                    // group without checkbox rows and leave Edit disabled.
                    if (_consentInfo.Status == ConsentStatus.Expired)
                    {
                        result.Groups.Clear();
                        result.Groups.Add(new MenuItemGroupViewModel
                        {
                            HeaderText = new StringsIds(LocalizedStrings_Auto.ConsentExpiredRenewalTitleExpired),
                            Items = new ObservableCollection<MenuSimpleItemViewModel>
                            {
                                new MenuItemViewModel(null, null)
                                {
                                    Text = new StringsIds(LocalizedStrings_Auto.ConsentPopupTitleExpiredOrRenewalBody),
                                }
                            }
                        });
                    }
                    else if (_consentInfo.IsNewVersionAvailable)
                    {
                        result.Groups.Clear();
                        result.Groups.Add(new MenuItemGroupViewModel
                        {
                            HeaderText = new StringsIds(LocalizedStrings_Auto.ConsentExpiredRenewalTitleRenewal),
                            Items = new ObservableCollection<MenuSimpleItemViewModel>
                            {
                                new MenuItemViewModel(null, null)
                                {
                                    Text = new StringsIds(LocalizedStrings_Auto.ConsentPopupTitleExpiredOrRenewalBody2),
                                }
                            }
                        });
                    }
                    else
                    {
                        // The declaration row comes first; every row opens ConsentDetailsViewModel
                        // with the consent as its parameter.
                        items.Add(new MenuItemCheckboxViewModel(typeof(ConsentDetailsViewModel), null)
                        {
                            ParameterValues = _consentInfo,
                            Text = new StringsIds(LocalizedStrings_Auto.ConsentOverviewSectionDeclaration),
                        });
                        foreach (var checkbox in _consentManager.ConsentContextInstance.ConsentInfo.Checkboxes)
                        {
                            // When consent was given, required checkboxes always get the selected
                            // icon and optional ones show it only when IsChecked is true; when it
                            // was not given, every checkbox gets the deselected icon.
                            if (_consentManager.ConsentContextInstance.ConsentInfo.IsConsentGiven)
                            {
                                if (checkbox.IsRequired)
                                {
                                    // Each of the three cases uses its own UI test id, with the
                                    // checkbox title as the text.
                                    items.Add(new MenuItemCheckboxViewModel(typeof(ConsentDetailsViewModel), null)
                                    {
                                        ParameterValues = _consentInfo,
                                        Text = new StringsIds(UITestIDs.ConsentRequiredGiven, checkbox.Title),
                                        Icon = _consentManager.ConsentContextInstance.ConsentInfo.IsConsentGiven ? SelectedIcon : DeSelectedIcon,
                                    });
                                }
                                else
                                {
                                    items.Add(new MenuItemCheckboxViewModel(typeof(ConsentDetailsViewModel), null)
                                    {
                                        ParameterValues = _consentInfo,
                                        Text = new StringsIds(UITestIDs.ConsentNotRequiredGiven, checkbox.Title),
                                        Icon = checkbox.IsChecked == true ? SelectedIcon : DeSelectedIcon,
                                    });
                                }
                            }
                            else
                            {
                                items.Add(new MenuItemCheckboxViewModel(typeof(ConsentDetailsViewModel), null)
                                {
                                    ParameterValues = _consentInfo,
                                    Text = new StringsIds(UITestIDs.ConsentNotGiven, checkbox.Title),
                                    Icon = DeSelectedIcon,
                                });
                            }
                        }
                        // Only this branch re-enables Edit.
                        CanStartConsent = true;
                    }
                }
                // Publishes the flag's current value to the Edit button; this call is skipped when
                // an exception is thrown above.
                _editConsentCommandButton.RaiseCanExecuteChanged();
            }
            catch (WebException)
            {
                // WebException is caught before the general handler, so a network failure while
                // fetching shows the no-connection group in place of every other group.
                result.Groups.Clear();
                result.Groups.Add(new MenuItemGroupViewModel
                {
                    HeaderText = new StringsIds(LocalizedStrings_Auto.ConsentPopupBodyErrorMsgNoConnection1),
                    Items = new ObservableCollection<MenuSimpleItemViewModel>
                            {
                                new MenuItemViewModel(null, null)
                                {
                                    Text = new StringsIds(LocalizedStrings_Auto.ConsentOverviewCaptionErrorMsgNoCloud),
                                }
                            }
                });
            }
            catch (Exception)
            {
                // Any other failure replaces all groups with the service-down group instead.
                result.Groups.Clear();
                result.Groups.Add(new MenuItemGroupViewModel
                {
                    HeaderText = new StringsIds(LocalizedStrings_Auto.ConsentPopupErrorTitleServiceDown1),
                    Items = new ObservableCollection<MenuSimpleItemViewModel>
                            {
                                new MenuItemViewModel(null, null)
                                {
                                    Text = new StringsIds(LocalizedStrings_Auto.ConsentPopupBodyErrorMsgServiceDown1),
                                }
                            }
                });
            }
            // Exceptions raised inside the try never reach the caller; a menu is returned in every
            // case.
            return result;
        }
    }
}
