using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using Gandalf.Droid.Extensions;
using MvvmCross.Droid.Shared.Presenter;


namespace Gandalf.Droid.Shared.Base
{
    /// <summary>
    /// Base fragment that inflates ResourceLayoutId with binding and paints it with the theme's
    /// page background colour.
    /// </summary>
    public abstract class BaseFragment : MvxFragment
    {
        /// <summary>
        /// The base layout of each fragment that are used in this app
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected abstract int ResourceLayoutId { get; }

        #region MvxFragment
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Passing a null root means no layout params come from container, and the view is not
            // attached by the inflater.
            var view = this.BindingInflate(ResourceLayoutId, null);
            view.SetBackgroundColor(SharedThemeManager.LightTheme.PageStyle.PageBackgroundColor.ToDroidColor());

            return view;
        }

        #endregion
    }

    /// <summary>
    /// Typed class that makes it possible to cast base ViewModel to correct type 
    /// </summary>
    /// <typeparam name="TViewModel">any type that is an IMvxViewModel</typeparam>
    public abstract class BaseFragment<TViewModel> : BaseFragment
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            // The cast throws InvalidCastException if the base view model is some other non-null
            // type.
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
