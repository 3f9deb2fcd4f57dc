/*
 * Shows the consent overview screen by reusing the consent legal layout of a header and menu list,
 * and adds spinner feedback on a header button. OnCreateView binds the header and menu, binds two
 * fragment properties to the view model's ShowSpinnerOnLastButton and IsBusy, and then starts
 * building the menu. The header control is kept in a field so the ShowSpinner setter can reach its
 * buttons whenever IsBusy changes.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Transitions;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.MenuList;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.ViewModels;
using Gandalf.Consent.ViewModels;

namespace Gandalf.Droid.Areas.More.Consent
{
    [MvxFragment(typeof(MainViewModel), Resource.Id.contentFrame, true)]
    [Register("gandalf.droid.areas.more.consent.ConsentOverviewFragment")]
    public class ConsentOverviewFragment : BaseSlideInOutFragment<ConsentOverviewViewModel>
    {
        /// <summary>
        /// Set in OnCreateView before the bindings are applied. The ShowSpinner setter reads its
        /// ButtonViews.
        /// </summary>
        private HeaderControl _header;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.SetTheme(Resource.Style.GandalfTheme);
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.ViewConsentLegal, null);
            var menu = view.FindViewById<MenuListLayout>(Resource.Id.menuList);
            _header = view.FindViewById<HeaderControl>(Resource.Id.header);
            var set = this.CreateBindingSet<ConsentOverviewFragment, ConsentOverviewViewModel>();
            
            set.Bind(_header).To(vm => vm.Header);
            set.Bind(menu).To(vm => vm.Menu);
            
            set.Bind(this).For(ctrl => ctrl.ShowSpinnerOnLastButton)
                                        .To(vm => vm.ShowSpinnerOnLastButton).Apply();
            set.Bind(this).For(ctrl => ctrl.ShowSpinner)
                                        .To(vm => vm.IsBusy).Apply();
            
            set.Apply();
            
            // Init is called after the bindings, so the menu it builds lands in a list that is
            // already bound. Because Init is async void, OnCreateView returns before the menu is
            // ready.
            Init();
            return view;
        }

        private async void Init()
        {
            // If no view model is attached yet, nothing is built here.
            if (ViewModel != null)
            {
                await ViewModel.InitMenu();
            }
        }

        /// <summary>
        /// Filled by its binding. It only decides whether ShowSpinner looks for a header button.
        /// </summary>
        public bool ShowSpinnerOnLastButton { get; set; }

        public bool ShowSpinner
        {
            // The getter always returns false, so this property acts only as a target that
            // receives IsBusy.
            get

            {
                return false;
            }
            set
            {
                // Changes to IsBusy are ignored while no view model is attached.
                if (ViewModel != null)
                {
                    ButtonControl view = null;
                    // A right-aligned header button is looked up only while
                    // ShowSpinnerOnLastButton is false. When the flag is true, or no such button
                    // exists, view stays null and the setter returns without touching any spinner.
                    if (!ShowSpinnerOnLastButton)
                    {
                        view = _header.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.Right);
                    }
                    if (view == null)
                    {
                        return;
                    }
                    // IsBusy true shows the spinner on that button, and false hides it again.
                    if (value)
                    {
                        view.ShowSpinner(0);
                    }
                    else 
                    {
                        view.HideSpinner(); 
                    }
                }
            }
        }
    }
}
