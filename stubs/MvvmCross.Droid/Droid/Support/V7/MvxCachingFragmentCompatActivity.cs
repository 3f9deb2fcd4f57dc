// Stand-in for MvvmCross 5.1 (not served): an app-compat activity that shows view-model fragments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Shared.Fragments;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Droid.Support.V7.AppCompat.EventSource;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    /// <summary>
    /// An app-compat activity bound to its view model; its layout is inflated by its binding
    /// context. The view model hears the view's life: created, appearing (attached to the
    /// window), appeared (the layout's first layout), disappearing and disappeared (detached).
    /// </summary>
    public abstract class MvxFragmentCompatActivity : MvxEventSourceAppCompatActivity, IMvxAndroidView, Android.Views.ViewTreeObserver.IOnGlobalLayoutListener
    {
        private Android.Views.View _layout;

        protected MvxFragmentCompatActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
            this.AddEventListeners();
        }

        protected MvxFragmentCompatActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
            this.AddEventListeners();
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        public void MvxInternalStartActivityForResult(Intent intent, int requestCode)
        {
            StartActivityForResult(intent, requestCode);
        }

        public override void SetContentView(int layoutResID)
        {
            _layout = this.BindingInflate(layoutResID, null);
            _layout.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            SetContentView(_layout);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ViewModel?.ViewCreated();
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            ViewModel?.ViewAppearing();
        }

        public override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }

        public void OnGlobalLayout()
        {
            if (_layout != null)
            {
                _layout.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                _layout = null;
                ViewModel?.ViewAppeared();
            }
        }
    }

    /// <summary>
    /// Shows each fragment request in the attribute's content view, replacing what is there (on
    /// the back stack when the attribute asks), and reports the change. A fragment request in the
    /// intent is shown once the activity is first created. Back pops the back stack first.
    /// </summary>
    public abstract class MvxCachingFragmentCompatActivity : MvxFragmentCompatActivity, IMvxFragmentHost
    {
        /// <summary>
        /// This list is not saved with the activity's state in this stub, so it starts empty when
        /// the activity is remade. MvvmCross's caching activity saves its fragment cache to the
        /// bundle and restores it.
        /// </summary>
        private readonly List<IMvxCachedFragmentInfo> _shown = new List<IMvxCachedFragmentInfo>();

        protected MvxCachingFragmentCompatActivity()
        {
        }

        protected MvxCachingFragmentCompatActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            var text = savedInstanceState == null ? Intent?.GetStringExtra(MvxFragmentsPresenter.ViewModelRequestBundleKey) : null;
            if (text == null)
            {
                return;
            }
            var request = Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(text);
            var fragmentType = Mvx.Resolve<IMvxViewsContainer>().GetViewType(request.ViewModelType);
            var attribute = fragmentType.GetCustomAttributes<MvxFragmentAttribute>(true)
                .FirstOrDefault(a => a.ParentActivityViewModelType.IsInstanceOfType(ViewModel));
            if (attribute != null)
            {
                Show(request, MvxFragmentsPresenter.FragmentArguments(request), fragmentType, attribute);
            }
        }

        public virtual bool Show(MvxViewModelRequest request, Bundle bundle, Type fragmentType, MvxFragmentAttribute fragmentAttribute)
        {
            var tag = GetFragmentTag(request, bundle, fragmentType);
            // This stub makes a new fragment on every call. MvvmCross's caching activity instead
            // reuses the fragment it keeps for that tag.
            var fragment = (Fragment)Activator.CreateInstance(fragmentType);
            fragment.Arguments = bundle;
            var info = new MvxCachedFragmentInfo(tag, fragmentType, request.ViewModelType, fragmentAttribute.FragmentContentId, fragmentAttribute.AddToBackStack)
            {
                CachedFragment = fragment as IMvxFragmentView,
            };
            var transaction = SupportFragmentManager.BeginTransaction();
            OnFragmentChanging(info, transaction);
            transaction.Replace(info.ContentId, fragment, tag);
            if (info.AddToBackStack)
            {
                transaction.AddToBackStack(tag);
            }
            transaction.CommitNow();
            _shown.RemoveAll(i => i.Tag == info.Tag);
            _shown.Add(info);
            OnFragmentChanged(info);
            return true;
        }

        public virtual bool Close(IMvxViewModel viewModel)
        {
            var info = GetCurrentCacheableFragmentsInfo().LastOrDefault(i => i.CachedFragment?.ViewModel == viewModel);
            if (info == null)
            {
                return false;
            }
            CloseFragment(info.Tag, info.ContentId);
            return true;
        }

        /// <summary>
        /// The fragment goes back off the back stack when it is on top of it, else it is removed.
        /// </summary>
        protected virtual void CloseFragment(string tag, int contentId)
        {
            var fragment = SupportFragmentManager.FindFragmentByTag(tag);
            if (fragment == null)
            {
                return;
            }
            if (SupportFragmentManager.BackStackEntryCount > 0 && SupportFragmentManager.Fragments.LastOrDefault() == fragment)
            {
                SupportFragmentManager.PopBackStackImmediate();
            }
            else
            {
                SupportFragmentManager.BeginTransaction().Remove(fragment).CommitNow();
            }
            OnFragmentPopped(GetCurrentCacheableFragmentsInfo());
        }

        public override void OnBackPressed()
        {
            var entries = SupportFragmentManager.BackStackEntryCount;
            base.OnBackPressed();
            if (SupportFragmentManager.BackStackEntryCount < entries)
            {
                OnFragmentPopped(GetCurrentCacheableFragmentsInfo());
            }
        }

        protected virtual string GetFragmentTag(MvxViewModelRequest request, Bundle bundle, Type fragmentType)
        {
            return fragmentType.FullName;
        }

        /// <summary>
        /// The fragments shown and still added, oldest first.
        /// </summary>
        protected IList<IMvxCachedFragmentInfo> GetCurrentCacheableFragmentsInfo()
        {
            var added = SupportFragmentManager.Fragments;
            return _shown.Where(i => added.Contains(i.CachedFragment as Fragment)).ToList();
        }

        public virtual void OnFragmentChanging(IMvxCachedFragmentInfo fragmentInfo, FragmentTransaction transaction)
        {
        }

        public virtual void OnFragmentChanged(IMvxCachedFragmentInfo fragmentInfo)
        {
        }

        public virtual void OnFragmentPopped(IList<IMvxCachedFragmentInfo> currentFragmentsInfo)
        {
        }
    }

    public abstract class MvxCachingFragmentCompatActivity<TViewModel> : MvxCachingFragmentCompatActivity, IMvxAndroidView<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
