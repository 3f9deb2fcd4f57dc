/*
 * Base for MvvmCross fragments that slide in from and out to the bottom of the screen. Once the
 * view exists it is painted with the light theme background. While one of the slide-in animations
 * runs, the view is raised on the Z axis so it draws above its siblings, and it is dropped back to
 * zero when it slides out. The typed subclass only exposes the view model cast to its own type.
 */
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Views.Animations;
using Gandalf.Droid.Extensions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Shared.Presenter;

namespace Gandalf.Droid.Shared.Base
{
    public abstract class BaseSlideInOutFragment : MvxFragment
    {
        protected BaseSlideInOutFragment()
        {
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            view.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
        }

        /// <summary>
        /// The base animation is returned unchanged in every branch, and only the view's Z
        /// translation differs. Either slide-from-bottom resource sets it to 16, slide_to_bottom
        /// sets it to 0, and any other resource id leaves it as it was.
        /// </summary>
        public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
        {
            Animation animation = base.OnCreateAnimation(transit, enter, nextAnim);

            // ---- Open fragment ----
            if (nextAnim == Resource.Animation.slide_from_bottom
                || nextAnim == Resource.Animation.slide_from_bottom_in)
            {
                ViewCompat.SetTranslationZ(View, 16.0f);
                return animation;
            }

            // ---- Close fragment ----
            if (nextAnim == Resource.Animation.slide_to_bottom)
            {
                ViewCompat.SetTranslationZ(View, 0);
                return animation;
            }

            return animation;
        }
    }

    /// <summary>
    /// Typed class that makes it possible to cast base ViewModel to correct type 
    /// </summary>
    /// <typeparam name="TViewModel">any type that is an IMvxViewModel</typeparam>
    public abstract class BaseSlideInOutFragment<TViewModel> : BaseSlideInOutFragment
        where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// Hides the untyped ViewModel. A null view model passes through the cast, but a view model
        /// of another type throws InvalidCastException.
        /// </summary>
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
