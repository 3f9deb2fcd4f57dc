/*
 * A bottom bar that splits its width into four equal tab slots, with a thin top border and a
 * demo-mode label floating over the top edge above the last slot. Tab clicks and
 * SetSelectedTabIndex both go through ToggleSelected, which marks one tab selected, fixes
 * SelectedTabIndex and recolours the bar and window before TabItemClickedEvent is raised. Badges
 * come from a MainViewModel, which must be the DataContext when the delayed binding runs; from
 * then on, connectivity updates refresh the second tab's badge. The selected index survives state
 * saves inside a Bundle.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Common;
using Common.Extensions;
using Gandalf.Classes;
using Gandalf.Common;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.UpdatesAndRequests;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Attributes;
using MvvmCross.Platform.Core;
using System;
using System.Linq;

namespace Gandalf.Droid.Areas.Main.BottomMenu
{
    [Register("gandalf.droid.areas.main.bottommenu.BottomMenuLayout")]
    public class BottomMenuLayout : ViewGroup, IMvxBindingContextOwner
    {
        /// <summary>
        /// Bind makes connectivityBadgeViewModel the same instance as myBrandBadgeViewModel, so a
        /// change to that object affects both tabs' badges.
        /// </summary>
        private Gandalf.ViewModels.UpdatesAndRequests.BadgeViewModel connectivityBadgeViewModel;
        private Gandalf.ViewModels.UpdatesAndRequests.BadgeViewModel chargingBadgeViewModel;
        private Gandalf.ViewModels.UpdatesAndRequests.BadgeViewModel myBrandBadgeViewModel;
        private View _topBorder;
        private DemoLabelView _demoLabelView;
        private int _topBorderHeight;
        private int _bottomPadding;
        private int _defaultHeight;
        public int SelectedTabIndex { get; private set; }
        private const string SelectedTabViewState = "selected_tab_view_state";
        private const string BaseViewState = "base_view_state";
        /// <summary>
        /// Only null versus non-null matters: null hides the personal tab's badge and any number
        /// shows it. The count itself never reaches the tab, and the getter reads the view model,
        /// not the last value set.
        /// </summary>
        public int? MyBrandNameBadgeCount
        {
            get
            {
                return ViewModel?.MyBrandNameBadge;
            }
            set
            {
                if (!value.HasValue)
                {
                    PersonalTab.UpdateBadge(myBrandBadgeViewModel, false);
                    return;
                }
                PersonalTab.UpdateBadge(myBrandBadgeViewModel, true);
            }
        }
        public event EventHandler<TabItemClicEventArgs> TabItemClickedEvent;

        public BottomMenuLayout(Context context) : base(context)
        {
            Initialize();
        }

        public BottomMenuLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public BottomMenuLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }
    
        /// <summary>
        /// Runs from every constructor. The 1 dip border and 48 dip height are converted to pixels
        /// once here; _defaultHeight is only the starting bar height and OnMeasure may raise it.
        /// </summary>
        private void Initialize()
        {
            _topBorderHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, Context.Resources.DisplayMetrics);
            _defaultHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 48, Context.Resources.DisplayMetrics);
            _bottomPadding = Context.GetPxValue(3);

            HomeTab = this.InitAndAdd<BottomMenuTab>(Resource.Id.homeTab);
            ConnectivityTab = this.InitAndAdd<BottomMenuTab>(Resource.Id.connectivityTab);
            PersonalTab = this.InitAndAdd<BottomMenuTab>(Resource.Id.personalTab);
            MoreTab = this.InitAndAdd<BottomMenuTab>(Resource.Id.moreTab);

            _topBorder = this.InitAndAdd<View>(-1);
            _demoLabelView = this.InitAndAdd<DemoLabelView>(-1);
            // The demo label gets its own view model, separate from the bar's DataContext.
            _demoLabelView.DataContext = new ViewModels.DemoModeViewModel();
            _demoLabelView.SetTestIdentifier("SettingsDemoModeTabIndicator");

            SetupTabs();
        }

        private void SetupTabs()
        {
            // Home starts selected. Home and Connectivity carry the dark colour theme and Personal
            // and More the light one, which ToggleSelected applies to the whole bar when that tab
            // is chosen. TabIndex 0 to 3 matches the slot order in OnLayout.
            HomeTab.SetupTab(Resource.Drawable.ic_home_selected, new StringsIds("TabBarHomeTitle"));
            HomeTab.Click += TabBarItemClick;
            HomeTab.TabIndex = 0;
            HomeTab.ColorTheme = ColorStyles.Dark;
            HomeTab.Selected = true;

            ConnectivityTab.SetupTab(Resource.Drawable.ic_connectivity_selected, new StringsIds("TabBarStatusTitle"));
            ConnectivityTab.TabIndex = 1;
            ConnectivityTab.ColorTheme = ColorStyles.Dark;
            ConnectivityTab.Click += TabBarItemClick;

            PersonalTab.SetupTab(Resource.Drawable.ic_personal_unselected, new StringsIds("TabBarPersonalTitle"));
            PersonalTab.TabIndex = 2;
            PersonalTab.ColorTheme = ColorStyles.Light;
            PersonalTab.Click += TabBarItemClick;

            MoreTab.SetupTab(Resource.Drawable.ic_more_unselected, new StringsIds("TabBarMoreTitle"));
            MoreTab.TabIndex = 3;
            MoreTab.ColorTheme = ColorStyles.Light;
            MoreTab.Click += TabBarItemClick;

            // Colours and index are set to match the preselected Home tab without raising
            // TabItemClickedEvent.
            SetupColors(ColorStyles.Dark);
            SelectedTabIndex = 0;

            Bind();
        }

        private void Bind()
        {
            // The charging badge pairs an icon with the success colour. The other badge shows
            // fixed text on the alert colour and is shared by the personal and connectivity tabs.
            chargingBadgeViewModel = new BadgeViewModel
            {
                Icon = "menu_battery_charge_s",
                BackgroundColor = SharedThemeManager.DarkTheme.Success
            };
            myBrandBadgeViewModel = new BadgeViewModel
            {
                BackgroundColor = SharedThemeManager.DarkTheme.Alert
            };
            myBrandBadgeViewModel.Text = new LabelViewModel
            {
                Text = new StringsIds(UITestIDs.NoticeBottomMenu, "!"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Badge
            };
            connectivityBadgeViewModel = myBrandBadgeViewModel;
            // This direct cast requires the Context to implement IMvxLayoutInflaterHolder; any
            // other context throws InvalidCastException during construction.
            BindingContext = new MvxAndroidBindingContext(Context, (MvvmCross.Binding.Droid.Views.IMvxLayoutInflaterHolder)Context);

            // Deferred until a data context is set. ViewModel casts it to MainViewModel, so any
            // other type throws here. The subscription is undone in Dispose.
            this.DelayBind(() =>
            {
                var set = this.CreateBinding();
                set.For(v => v.MyBrandNameBadgeCount).To<MainViewModel>(vm => vm.MyBrandNameBadge).Apply();
                UpdateBadge();
                ViewModel.Connectivity.ConnectivityUpdated += ConnectivityUpdated;
            });
        }

        private void ConnectivityUpdated(object sender, EventArgs e)
        {
            UpdateBadge();
        }

        /// <summary>
        /// Each tab gets exactly a quarter of the width, and the incoming height spec is not used.
        /// Integer division drops the remainder: a width of 1081 gives tabs of 270, leaving 1 px at
        /// the right that no tab covers.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var width = MeasureSpec.GetSize(widthMeasureSpec);
            var tabWidth = width / 4;
            
            HomeTab.Measure(MeasureSpec.MakeMeasureSpec(tabWidth, MeasureSpecMode.Exactly),
                    MeasureSpec.MakeMeasureSpec(_defaultHeight, MeasureSpecMode.Unspecified));
            ConnectivityTab.Measure(MeasureSpec.MakeMeasureSpec(tabWidth, MeasureSpecMode.Exactly),
                     MeasureSpec.MakeMeasureSpec(_defaultHeight, MeasureSpecMode.Unspecified));
            PersonalTab.Measure(MeasureSpec.MakeMeasureSpec(tabWidth, MeasureSpecMode.Exactly),
                    MeasureSpec.MakeMeasureSpec(_defaultHeight, MeasureSpecMode.Unspecified));
            MoreTab.Measure(MeasureSpec.MakeMeasureSpec(tabWidth, MeasureSpecMode.Exactly),
                    MeasureSpec.MakeMeasureSpec(_defaultHeight, MeasureSpecMode.Unspecified));

            _demoLabelView.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost),
                    MeasureSpec.MakeMeasureSpec(_defaultHeight, MeasureSpecMode.Unspecified));
            
            _topBorder.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(_topBorderHeight, MeasureSpecMode.Exactly));

            // The bar is as tall as the tallest tab plus the bottom padding, but never lower than
            // _defaultHeight. The larger value is stored back, so the height only grows. Example:
            // with a 96 px default, a 100 px tab and 6 px of padding give 106, and the bar stays
            // at least 106 even if the tabs later shrink.
            var tabHeight = new[] { HomeTab.MeasuredHeight, ConnectivityTab.MeasuredHeight, PersonalTab.MeasuredHeight, MoreTab.MeasuredHeight };
            var tabsMaxHeight = tabHeight.Max() + _bottomPadding;
            if (tabsMaxHeight > _defaultHeight)
            {
                _defaultHeight = tabsMaxHeight;
            }
            SetMeasuredDimension(width, _defaultHeight);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Tabs stop short of the bottom padding, leaving a strip that shows only the bar
            // background. The border occupies the same top pixels as the tabs.
            var height = MeasuredHeight - _bottomPadding;

            _topBorder.Layout(0, 0, MeasuredWidth, _topBorder.MeasuredHeight);

            var tabWidth = MeasuredWidth / 4;
            
            HomeTab.Layout(0, 0, tabWidth, height);
            ConnectivityTab.Layout(tabWidth, 0, tabWidth * 2, height);
            PersonalTab.Layout(tabWidth * 2, 0, tabWidth * 3, height);
            MoreTab.Layout(tabWidth * 3, 0, tabWidth * 4, height);

            // The demo label is centred vertically on the bar's top edge, so half of it lies above
            // the bar, and horizontally on the middle of the last slot. Example: width 1080, tab
            // 270 and a 300 wide label give 795 to 1095; with r at 1080, the label is shifted to
            // 780 to 1080.
            var top = -_demoLabelView.MeasuredHeight / 2;
            var bottom = _demoLabelView.MeasuredHeight / 2;

            var center = MeasuredWidth - tabWidth / 2;
            var left = center - _demoLabelView.MeasuredWidth / 2;
            var right = center + _demoLabelView.MeasuredWidth / 2;
            if (right > r)
            {
                left = MeasuredWidth - _demoLabelView.MeasuredWidth;
                right = r;
            }
            _demoLabelView.Layout(left, top, right, bottom);
        }

        /// <summary>
        /// With no subscriber, a click changes nothing, not even the highlight. A click on the tab
        /// already selected is ignored, so the event fires only when the tab changes.
        /// </summary>
        private void TabBarItemClick(object sender, EventArgs e)
        {
            if (TabItemClickedEvent == null)
            {
                return;
            }
            var tab = sender as BottomMenuTab;
            if (SelectedTabIndex == tab.TabIndex)
            {
                return;
            }
            SelectedTabIndex = tab.TabIndex;
            ToggleSelected(sender as BottomMenuTab);
            TabItemClickedEvent?.Raise(sender, new TabItemClicEventArgs
            {
                ItemIndex = SelectedTabIndex
            });
        }

        /// <summary>
        /// Selection compares references, so exactly one tab is selected when tab is one of the
        /// four. SelectedTabIndex is then reset from the slot position, not from tab.TabIndex.
        /// </summary>
        private void ToggleSelected(BottomMenuTab tab)
        {
            HomeTab.Selected = (tab == HomeTab);
            ConnectivityTab.Selected = (tab == ConnectivityTab);
            PersonalTab.Selected = (tab == PersonalTab);
            MoreTab.Selected = (tab == MoreTab);
            if (HomeTab.Selected)
            {
                SelectedTabIndex = 0;
            }
            else if (ConnectivityTab.Selected)
            {
                SelectedTabIndex = 1;
            }
            else if (PersonalTab.Selected)
            {
                SelectedTabIndex = 2;
            }
            else if (MoreTab.Selected)
            {
                SelectedTabIndex = 3;
            }
            SetupColors(tab.ColorTheme);
        }

        /// <summary>
        /// Every tab is coloured with the single style passed in, then the border and bar
        /// background. The window background changes only when the bar sits in a MainActivity: a
        /// plain colour for light, a drawable for dark.
        /// </summary>
        private void SetupColors(ColorStyles colorStyles)
        {
            HomeTab.SetupColors(colorStyles);
            ConnectivityTab.SetupColors(colorStyles);
            PersonalTab.SetupColors(colorStyles);
            MoreTab.SetupColors(colorStyles);

            var theme = SharedThemeManager.GetTheme(colorStyles);
            _topBorder.SetBackgroundColor(theme.Divider.ToDroidColor());
            this.SetBackgroundColor(theme.Background2.ToDroidColor());

            if (!(Context is MainActivity mainActivity))
            {
                return;
            }
            if (colorStyles == ColorStyles.Light)
            {
                mainActivity.Window.DecorView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            }
            else
            {
                mainActivity.Window.DecorView.SetBackgroundResource(Resource.Drawable.bgDarkCircle);
            }
        }

        /// <summary>
        /// Each call adds one more long-click handler; earlier handlers stay attached.
        /// </summary>
        public void SetupShowTestPages(Action showTesPages)
        {
            ConnectivityTab.LongClick += (sender, e) => showTesPages();
        }
        
        /// <summary>
        /// Charging takes priority: while ShowCharging is true, connectivity problems get no badge.
        /// Otherwise the shared alert badge shows only when IsThereSomethingWrong is true.
        /// ViewModel must already be set, which holds for both callers.
        /// </summary>
        private void UpdateBadge()
        {
            if (ConnectivityTab == null)
            {
                return;
            }

            if (ViewModel.Connectivity.ShowCharging)
            {
                ConnectivityTab.UpdateBadge(chargingBadgeViewModel, ViewModel.Connectivity.ShowCharging);
            }
            else
            {
                ConnectivityTab.UpdateBadge(connectivityBadgeViewModel, ViewModel.Connectivity.IsThereSomethingWrong());
            }
        }

        /// <summary>
        /// Unlike a click, this raises TabItemClickedEvent even when the index is already selected.
        /// Values outside 0 to 3 change nothing and raise nothing.
        /// </summary>
        public void SetSelectedTabIndex(int currentTabIndex)
        {
            switch(currentTabIndex)
            {
                case 0:
                    SelectedTabIndex = 0;
                    ToggleSelected(HomeTab);
                    TabItemClickedEvent?.Raise(HomeTab, new TabItemClicEventArgs
                    {
                        ItemIndex = SelectedTabIndex
                    });
                    break;
                case 1:
                    SelectedTabIndex = 1;
                    ToggleSelected(ConnectivityTab);
                    TabItemClickedEvent?.Raise(ConnectivityTab, new TabItemClicEventArgs
                    {
                        ItemIndex = SelectedTabIndex
                    });
                    break;
                case 2:
                    SelectedTabIndex = 2;
                    ToggleSelected(PersonalTab);
                    TabItemClickedEvent?.Raise(PersonalTab, new TabItemClicEventArgs
                    {
                        ItemIndex = SelectedTabIndex
                    }); ;
                    break;
                case 3:
                    SelectedTabIndex = 3;
                    ToggleSelected(MoreTab);
                    TabItemClickedEvent?.Raise(MoreTab, new TabItemClicEventArgs
                    {
                        ItemIndex = SelectedTabIndex
                    });
                    break;
            }
        }

        /// <summary>
        /// The base state is nested in the Bundle under its own key so that OnRestoreInstanceState
        /// can hand it back unwrapped. Android saves a view's state only when the view has an id.
        /// </summary>
        protected override IParcelable OnSaveInstanceState()
        {
            var bundle = new Bundle();
            bundle.PutInt(SelectedTabViewState, SelectedTabIndex);
            var superState = base.OnSaveInstanceState();
            if (superState != null)
            {
                bundle.PutParcelable(BaseViewState, superState);
            }
            return bundle;
        }

        /// <summary>
        /// Restoring goes through SetSelectedTabIndex, so listeners receive TabItemClickedEvent for
        /// the restored tab. A missing key reads as 0, the Home tab.
        /// </summary>
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (state is Bundle savedState)
            {
                var tabIndex = savedState.GetInt(SelectedTabViewState);
                SetSelectedTabIndex(tabIndex);
                state = savedState.GetParcelable(BaseViewState) as IParcelable;
            }
            base.OnRestoreInstanceState(state);
        }

        public BottomMenuTab HomeTab { get; private set; }
        public BottomMenuTab ConnectivityTab { get; private set; }
        public BottomMenuTab PersonalTab { get; private set; }
        public BottomMenuTab MoreTab { get; private set; }

        public IMvxBindingContext BindingContext { get; set; }

        /// <summary>
        /// Bindings are cleared before the connectivity handler added by the delayed binding is
        /// removed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BindingContext.ClearAllBindings();
                if (ViewModel != null && ViewModel.Connectivity != null)
                {
                    ViewModel.Connectivity.ConnectivityUpdated -= ConnectivityUpdated;
                }
            }
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        /// <summary>
        /// A direct cast: a DataContext of any other type throws InvalidCastException.
        /// </summary>
        protected MainViewModel ViewModel
        {
            get { return (MainViewModel)DataContext; }
        }

    }

    /// <summary>
    /// ItemIndex carries the new SelectedTabIndex, 0 to 3 in slot order.
    /// </summary>
    public class TabItemClicEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }
    }
}
