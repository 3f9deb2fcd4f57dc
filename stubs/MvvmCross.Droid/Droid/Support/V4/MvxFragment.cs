// Stand-in for MvvmCross 5.1 (not served): a support fragment bound to a view model.
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Fragments;

namespace MvvmCross.Droid.Support.V4
{
    /// <summary>
    /// Its binding context inflates with the inflater OnCreateView is given. When created
    /// without a view model it gets one (see MvxFragmentViewModels); saving its state keeps the
    /// view model for the remade fragment. It tells its view model its life: created, appearing
    /// (started), appeared (resumed), disappearing (paused), disappeared (stopped), destroyed.
    /// </summary>
    public abstract class MvxFragment : Android.Support.V4.App.Fragment, IMvxFragmentView, IMvxLayoutInflaterHolder
    {
        protected MvxFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public LayoutInflater LayoutInflater { get; private set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public virtual IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual string UniqueImmutableCacheTag => Tag;

        public virtual void OnViewModelSet()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MvxFragmentViewModels.EnsureViewModel(this, Arguments);
            ViewModel?.ViewCreated();
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel?.ViewDisappearing();
        }

        public override void OnStop()
        {
            base.OnStop();
            ViewModel?.ViewDisappeared();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel?.ViewDestroy();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            LayoutInflater = inflater ?? LayoutInflater.From(Activity);
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            MvxFragmentViewModels.Keep(this);
            base.OnSaveInstanceState(outState);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext.ClearAllBindings();
        }
    }

    public abstract class MvxFragment<TViewModel> : MvxFragment
        where TViewModel : IMvxViewModel
    {
        protected MvxFragment()
        {
        }

        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
