/*
 * Hosts the main screen: a view pager of four fragments, steered by a bottom menu, all bound to
 * child view models of one MainViewModel. Calling base.OnCreate sets the view model, and
 * OnViewModelSet then builds the fragment list that SetupView hands to the pager adapter. When
 * fragments restored by the fragment manager are present, they get their DataContext replaced with
 * the new view models. A tab click flows from BottomMenu into ViewModel.SelectedIndex, and the
 * binding set carries that index back into BottomMenu. Lifecycle callbacks also start or stop a
 * location foreground service depending on demo mode and entry-flow state, attach reconnect
 * listeners only between OnResume and OnPause, and send notification intents to local handling, or
 * to LiveSupportActivity during a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Gandalf.Classes;
using Gandalf.Droid.Areas.Connectivity;
using Gandalf.Droid.Areas.Home;
using Gandalf.Droid.Areas.Main.BottomMenu;
using Gandalf.Droid.Areas.More;
using Gandalf.Droid.Areas.Main;
using Gandalf.Droid.Areas.Personal;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Platform.Location;
using Gandalf.Droid.Platform.Notifications;
using Gandalf.Droid.Platform.PlayService;
using Gandalf.Droid.Shared.Adapters;
using Gandalf.Managers.VoipManager;
using Gandalf.Nudging;
using Gandalf.ViewModels;
using Model;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;
using Persistence;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;

namespace Gandalf.Droid
{
    /// <summary>
    /// Handling orientation, keyboard and screen-size changes itself, and staying in portrait,
    /// keeps the activity from being recreated on rotation; SingleTop sends a relaunch to
    /// OnNewIntent instead of creating a new instance.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : GNBaseActivity<MainViewModel>
    {
        public MainActivity()
        {
            // Created with the activity so that both OnCreate and OnNewIntent can pass intents to
            // the same handler.
            _droidROSNotification = new DroidROSIntentNotification();
        }

        public BottomMenuLayout BottomMenu { get; private set; }

        public int SelectedIndex
        {
            // View displayed is controlled by the BottomMenu
            // MainActivity.SelectedIndex is used to set/retrieve the selected menu item
            get => BottomMenu.SelectedTabIndex;
            // Returning early on an unchanged index means SetSelectedTabIndex runs only when the
            // tab actually changes.
            set
            {
                // bottom menu control affects the visible item, no the other way around
                if (BottomMenu.SelectedTabIndex == value)
                    return;
                BottomMenu.SetSelectedTabIndex(value);
            }
        }

        /// <summary>
        /// Appended to the package name to form the key of the boolean extra that is set when a
        /// call is active.
        /// </summary>
        const string STR_ACTIVE_CALL_KEY = ".active_la_call";

        private MainViewPager _viewPager;
        private List<GNFragmentPagerAdapter.FragmentInfo> _viewpagerFragments;
        private DroidROSIntentNotification _droidROSNotification;
        private IPersistenceManager _persistenceManager;
        protected override ColorStyles ColorStyle => ColorStyles.HomeColors;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.view_main);

            SetupView();

            // The launch intent is handled here; any later intent arrives through OnNewIntent.
            _droidROSNotification.HandleIntent(Intent, this);

            // Registration is queued only when Play Services are available.
            if (PlayServiceHelper.IsPlayServicesAvailable(this, false))
            {
                RegistrationScheduler.EnqueueRegistration(ApplicationContext);
            }

            _persistenceManager = Mvx.GetSingleton<IPersistenceManager>();
            // Entering demo mode stops the location foreground service (true means stop); leaving
            // demo mode starts it again only once the entry flow is completed.
            DemoModeHelper.IsInDemoModeChanged += (sender,args)=> 
            {
                if(DemoModeHelper.IsInDemoMode)
                {
                    ToggleGnForegroundService(true);
                }
                else if(ModelPersistenceSettingsExtension.EntryFlowCompleted(_persistenceManager))
                {
                    ToggleGnForegroundService(false);
                }
            };

            // Raising PairNewHI stops the foreground service through the same stop path.
            ViewModel.More.PairNewHI += StopForegroundService;

            //Handle notification
            HandleNotification();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwarding the result lets Xamarin.Essentials complete its pending permission
            // requests before the base class handles it.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnResume()
        {
            // On each resume outside demo mode with the entry flow completed, the intent is sent
            // without a stop action, which starts or keeps the service.
            if (!DemoModeHelper.IsInDemoMode && ModelPersistenceSettingsExtension.EntryFlowCompleted(_persistenceManager))
            {
                ToggleGnForegroundService(false);
            }

            OverridePendingTransition(Resource.Animation.abc_slide_in_top, Resource.Animation.abc_slide_out_bottom);
            base.OnResume();
            // Listeners are attached here and removed in OnPause, so reconnect UI appears only
            // while the activity is resumed.
            SetupReconnectListeners();
            ShowDialogs();
            SetNudgeMessage();
            // Copies FavoritesAutoUpdate into the auto-activate switch after each link in the
            // chain is checked for null, and only when the two values differ.
            if (ViewModel != null && ViewModel.More != null && ViewModel.More.AutoActivateSwitch != null && ViewModel.More.FavoritesAutoUpdate != ViewModel.More.AutoActivateSwitch.SwitchViewModel.SelectedValue)
                ViewModel.More.AutoActivateSwitch.SwitchViewModel.SelectedValue = ViewModel.More.FavoritesAutoUpdate;
        }

        protected override void OnDestroy()
        {
            // The cached home fragment's view is disposed before the view model it was bound to.
            DeleteCahcedFragment();
            ViewModel?.Dispose();
            base.OnDestroy();
        }

        protected override void OnPause()
        {
            base.OnPause();

            CleanupReconnectListeners();
        }
        
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            // Closes any open dialog once saved state has been restored.
            DialogViewModel.Close();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            _droidROSNotification.HandleIntent(intent, this);
            // Passing the new intent makes HandleNotification use it instead of the activity's
            // original Intent.
            HandleNotification(intent);
        }

        private void HandleNotification(Intent intent = null)
        {
            // During a VoIP call the notification is not handled; LiveSupportActivity is opened
            // with the active-call extra set to true. Otherwise the given intent, or the
            // activity's own when none is given, goes to local notification handling.
            if (!Mvx.GetSingleton<IVoipManager>().IsInCall())
            {
                NotificationFirebaseListenerService.HandleLocalNotifications(intent ?? Intent);
            }
            else
            {
                var activeLaCallIntent = new Intent(this, typeof(LiveSupportActivity));
                activeLaCallIntent.PutExtra(Application.Context.PackageName + STR_ACTIVE_CALL_KEY, true);
                StartActivity(activeLaCallIntent);
            }
        }

        public override void OnBackPressed()
        {
            // Back never finishes the activity. It hides the program overview if shown and pops
            // the back stack only when more than two entries exist; both can happen on the same
            // press.
            if (ViewModel.Home.ProgramOverviewVisible)
            {
                ViewModel.Home.ProgramOverviewVisible = false;
            }

            if (SupportFragmentManager.BackStackEntryCount > 2)
            {
                SupportFragmentManager.PopBackStack();
            }
        }

        public override Bundle GetBundleAnimationOption(MvxViewModelRequest mvxViewModelRequest)
        {
            // Activities opened from here use the same slide animations as OnResume.
            return ActivityOptions.MakeCustomAnimation(this, Resource.Animation.abc_slide_in_top, Resource.Animation.abc_slide_out_bottom).ToBundle();
        }

        private void SetupView()
        {
            //Setup view pager
            _viewPager = FindViewById<MainViewPager>(Resource.Id.viewPager);

            //Setup fragments for view pager
            //ViewModel is set in the fragment by using ContextSet - OnViewModelSet
            _viewPager.Adapter = new GNFragmentPagerAdapter(this, SupportFragmentManager, _viewpagerFragments);

            //Setup Bottom Menu
            BottomMenu = FindViewById<BottomMenuLayout>(Resource.Id.bottommenu);
            // The menu binds to the whole MainViewModel, not to one child model.
            BottomMenu.DataContext = ViewModel;

            // Nudging Celebration Hack
            // Set Nudge message when 'Personal' is clicked
            BottomMenu.PersonalTab.Tag = NudgeItem.PersonalCelebration.ToNudgeItemTag();

            BottomMenu.TabItemClickedEvent += BottomMenuTabItemClickedEvent;
            // A long press on the status tab opens the test pages.
            BottomMenu.SetupShowTestPages(ShowTestPages);

            _viewPager.SetupTabBarListener(BottomMenu);
          
            // Binds the activity's SelectedIndex to the view model's, so a change in the view
            // model selects the matching tab through the property setter.
            var set = this.CreateBindingSet<MainActivity, MainViewModel>();
            set.Bind().For(x => x.SelectedIndex).To(vm => vm.SelectedIndex);
            set.Apply();
        }

        private void SetupReconnectListeners()
        {
            // Left and right models share the same handlers, so a reconnect started on either side
            // shows the same connection fragment.
            ViewModel.ReconnectModel.LeftModel.ReconnectIsInitiated += ShowReconnect;
            ViewModel.ReconnectModel.RightModel.ReconnectIsInitiated += ShowReconnect;
            ViewModel.ReconnectModel.LeftModel.ReconnectHasFinished += HideReconnect;
            ViewModel.ReconnectModel.RightModel.ReconnectHasFinished += HideReconnect;
        }

        private void CleanupReconnectListeners()
        {
            ViewModel.ReconnectModel.LeftModel.ReconnectIsInitiated -= ShowReconnect;
            ViewModel.ReconnectModel.RightModel.ReconnectIsInitiated -= ShowReconnect;
            ViewModel.ReconnectModel.LeftModel.ReconnectHasFinished -= HideReconnect;
            ViewModel.ReconnectModel.RightModel.ReconnectHasFinished -= HideReconnect;
        }

        private void StopForegroundService(object sender, EventArgs e)
        {
            ToggleGnForegroundService(true);
        }

        /// <summary>
        /// Both starting and stopping go through StartForegroundService; a stop is sent as the
        /// RequestServiceStop action on the same intent rather than as a StopService call.
        /// </summary>
        private void ToggleGnForegroundService(bool stopService = false)
        {
            var service = new Intent(Application.Context, Java.Lang.Class.FromType(typeof(DroidLocationForegroundService)));

            if (stopService)
            {
                service.SetAction(DroidLocationForegroundService.RequestServiceStop);
            }

            Application.Context.StartForegroundService(service);
        }
       
        private void ShowReconnect(object sender, EventArgs e)
        {
            ShowConnectionFragment(ViewModel.ReconnectModel);
        }

        private void HideReconnect(object sender, EventArgs e)
        {
            CloseConnectionFragment();
        }

        /// <summary>
        /// Index 0 also refreshes the nudge; indices 0 and 1 get home colors, any other index gray.
        /// Example: tapping index 1 while ViewModel.SelectedIndex is 0 sets it to 1 and calls
        /// Connectivity.OnFocused, while tapping the current tab changes colors only.
        /// </summary>
        private void BottomMenuTabItemClickedEvent(object sender, TabItemClicEventArgs e)
        {
            // Nudging Celebration Hack
            // Set Nudge message when 'Personal' is clicked
            if (e.ItemIndex == 0)
            {
                SetNudgeMessage();
            }

            // this not setting the ViewPager position directly,
            // but instead updates which fragment is visible by the ViewModel
            switch (e.ItemIndex)
            {
                case 0:
                case 1:
                    UpdateUISystemColors(ColorStyles.HomeColors, BottomMenu);
                    break;
                default:
                    UpdateUISystemColors(ColorStyles.GrayColors, BottomMenu);
                    break;
            }
            if (ViewModel.SelectedIndex != e.ItemIndex)
            {
                ViewModel.SelectedIndex = e.ItemIndex;
                if (ViewModel.SelectedIndex == 1)
                    ViewModel.Connectivity.OnFocused();
            }
        }

        /// <summary>
        /// A new Handler attaches to the calling thread's looper, so this has to run on the UI
        /// thread.
        /// </summary>
        private void SetNudgeMessage()
        {
            //Added short delay to get nudge message after Celebration preferences are set.
            new Handler().PostDelayed(() => ViewModel.Home.SetNudgeMessage(), 100);
        }

        /// <summary>
        /// Each entry pairs a fragment type with the child view model it binds to, and its position
        /// in the list is its page in the pager.
        /// </summary>
        private void BuildFragmentsList()
        {
            //Build the list of fragments for the ViewPager
            _viewpagerFragments = new List<GNFragmentPagerAdapter.FragmentInfo>(new[]
                {
                    new GNFragmentPagerAdapter.FragmentInfo("Home fragment", typeof(HomeFragment), ViewModel.Home),
                    new GNFragmentPagerAdapter.FragmentInfo("Connectivity fragment", typeof(ConnectivityFragment),
                        ViewModel.Connectivity),
                    new GNFragmentPagerAdapter.FragmentInfo("Personal fragment", typeof(RootPersonalFragment),
                        ViewModel.Personal),
                    new GNFragmentPagerAdapter.FragmentInfo("More fragment", typeof(RootMoreFragment), ViewModel.More)
                }
            );
        }

        public void UpdateBottomPadding(View view)
        {
            // Adds the menu's measured height to the existing bottom padding; calling it twice
            // adds the height twice, and it adds zero before the menu has been measured.
            view.SetPadding(view.PaddingLeft, view.PaddingTop, view.PaddingRight, view.PaddingBottom + BottomMenu.MeasuredHeight);
        }

        private void ShowDialogs()
        {
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            BuildFragmentsList();

            // Holding more fragments than list entries is taken to mean restored fragments are
            // present; these three are rebound to the new child view models, and
            // ConnectivityFragment is not among them.
            if (ContainsCachedViewPagerFragments())
            {
                UpdateDataContextOnViewPagerFragment(typeof(RootPersonalFragment));
                UpdateDataContextOnViewPagerFragment(typeof(RootMoreFragment));
                UpdateDataContextOnViewPagerFragment(typeof(HomeFragment));
            }
        }

        private void DeleteCahcedFragment()
        {
            // Only the first HomeFragment is affected; a missing list, fragment or view leaves the
            // null-conditional chain with nothing to do.
            SupportFragmentManager.Fragments?.FirstOrDefault(x => x != null && x.GetType() == typeof(HomeFragment))?.View?.Dispose();
        }

        /// <summary>
        /// The comparison is strict: with four list entries, five or more fragments count as
        /// cached.
        /// </summary>
        private bool ContainsCachedViewPagerFragments() => SupportFragmentManager.Fragments != null && SupportFragmentManager.Fragments.Count > _viewpagerFragments.Count;

        private void UpdateDataContextOnViewPagerFragment(Type fragmentType)
        {
            var item = _viewpagerFragments.FirstOrDefault(x => x.FragmentType == fragmentType);
            // If no fragment of that type exists, GetViewPagerFragment returns null and this
            // assignment throws a NullReferenceException.
            GetViewPagerFragment(item.FragmentType).DataContext = item.ViewModel;
        }

        private IMvxView GetViewPagerFragment(Type fragmentType)
        {
            // Matches the exact runtime type, not subclasses, and yields null when the fragment is
            // absent or is not an IMvxView.
            return SupportFragmentManager.Fragments.FirstOrDefault(x => x != null && x.GetType() == fragmentType) as IMvxView;
        }
    }
}
