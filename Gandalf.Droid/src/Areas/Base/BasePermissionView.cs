/*
 * An abstract fragment base for permission pages that are driven by a BasePermissionViewModel.
 * Once the view is created, it looks up the child views and tints the switch track with the
 * theme's brand color. It then hands off to the subclass's InitializeBindings, which can start
 * from GetBaseBindingSet. That set maps each view to a view model property, including the
 * fragment's own Alpha.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using FFImageLoading.Cross;
using Gandalf;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.Extensions;
using Gandalf.ViewModels.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid;
using MvvmCross.Droid.Support.V7.AppCompat;
using System.Linq.Expressions;

namespace Gandalf.Droid.Areas.Base
{
    public abstract class BasePermissionView<T> : BaseFragment<T> where T : BasePermissionViewModel
    {

        protected MvxCachedImageView _image;
        protected TextView _title;
        protected TextView _body;
        protected TextView _toggleText;
        protected Switch _toggle;
        protected TextView _skip;

        private float _alpha;
        /// <summary>
        /// The setter writes straight to the fragment's root View, so it only works once the view
        /// exists. It is driven by the view model's Alpha through the binding in GetBaseBindingSet.
        /// </summary>
        public float Alpha
        {
            get { return _alpha; }
            set
            {
                _alpha = value;
                View.Alpha = _alpha;
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Setup waits until here because the fields are filled from the inflated view that is
            // passed in.
            Initialize(view);
        }

        /// <summary>
        /// The UI must be set up first, because the bindings reference the fields that InitializeUi
        /// assigns; if bindings ran first, they would target null views.
        /// </summary>
        public virtual void Initialize(View view)
        {
            // Initialize the UI
            InitializeUi(view);

            // Initialize the Bindings
            InitializeBindings();
        }

        /// <summary>
        /// Subclasses inflate this layout unless they override it, and InitializeUi expects the ids
        /// image, title, body, toggleText, toggle and skip to be in it.
        /// </summary>
        protected override int ResourceLayoutId => Resource.Layout.pageitemview_notificationpermission;
        public abstract void InitializeBindings();

        public virtual void InitializeUi(View view)
        {
            // Find the views
            _image = view.FindViewById<MvxCachedImageView>(Resource.Id.image);
            _title = view.FindViewById<TextView>(Resource.Id.title);
            _body = view.FindViewById<TextView>(Resource.Id.body);
            _toggleText = view.FindViewById<TextView>(Resource.Id.toggleText);
            _toggle = view.FindViewById<Switch>(Resource.Id.toggle);
            _skip = view.FindViewById<TextView>(Resource.Id.skip);

            // Setup the Toggle Colors based on Theming
            var states = new int[][] {
                new[] {
                    Android.Resource.Attribute.StateEnabled
                },
                new[] {
                    -Android.Resource.Attribute.StateEnabled
                },
                new[] {
                    -Android.Resource.Attribute.StateChecked
                },
                new[] {
                    Android.Resource.Attribute.StateChecked
                }
            };

            // Each of the four state entries gets the same brand color, so the track tint stays
            // the same whether the switch is enabled, disabled, checked or unchecked.
            var colors = new[] {
                (int)SharedThemeManager.Theme.Brand.ToAndroidColor(-1),
                (int)SharedThemeManager.Theme.Brand.ToAndroidColor(-1),
                (int)SharedThemeManager.Theme.Brand.ToAndroidColor(-1),
                (int)SharedThemeManager.Theme.Brand.ToAndroidColor(-1)
            };

            // ColorStateList pairs states[i] with colors[i] and uses the first state set the view
            // matches, so an enabled switch always takes the first entry.
            var colorStates = new Android.Content.Res.ColorStateList(states, colors);
            _toggle.TrackTintList = colorStates;
        }

        /// <summary>
        /// The set is returned without Apply, so the subclass's InitializeBindings can add its own
        /// bindings and then has to apply the set itself.
        /// </summary>
        protected MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<BasePermissionView<T>, T> GetBaseBindingSet()
        {
            var set = this.CreateBindingSet<BasePermissionView<T>, T>();
            set.Bind(_image).For(v => v.ImagePath).To(vm => vm.BackgroundImagePath);
            set.Bind(_title).To(vm => vm.NotificationTitle);
            set.Bind(_body).To(vm => vm.NotificationMessage);
            set.Bind(_toggleText).To(vm => vm.ToggleText);
            set.Bind(_toggle).To(vm => vm.ToggleStatus);
            set.Bind(_skip).To(vm => vm.SkipText);
            // The skip view's visibility and click are bound separately from its text, so the view
            // model can hide it or handle taps through SkipCommand.
            set.Bind(_skip).For(v => v.BindVisible()).To(vm => vm.ShowSkip);
            set.Bind(_skip).For(v => v.BindClick()).To(vm => vm.SkipCommand);
            // Bind() with no view targets the fragment itself, which routes the view model's Alpha
            // into the Alpha property above.
            set.Bind().For(v => v.Alpha).To(vm => vm.Alpha);
            
            return set;
        }
    }
}
