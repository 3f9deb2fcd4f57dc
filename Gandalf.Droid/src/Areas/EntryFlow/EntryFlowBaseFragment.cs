/*
 * Shared base for the entry-flow screens: once the base fragment has built the view, it looks up
 * the common controls by resource id into fields, then calls the virtual OnCreate(View) hook,
 * which binds them to shared EntryFlowViewModel properties. Subclasses override the hook, call the
 * base first and add their own bindings on the same fields. ShowAnimation starts or stops the
 * spinner's frame animation whenever it is set.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.EntryFlow
{
    public abstract class EntryFlowBaseFragment<TViewModel> : BaseFragment<TViewModel>
        where TViewModel : EntryFlowViewModel
    {
        protected View view;
        protected bool showAnimation = false;
        private AnimationDrawable spinnerAnimation;
        protected ImageControl spinnerControl;
        protected LinearLayout contentLayout;
        protected AlertLabelControl alertControl;
        protected ImageControl imageControl;
        protected LabelControl titleControl;
        protected LabelControl descriptionControl;
        protected ImageControl bottomImageControl;

        private ButtonControl _showHiRebootVideoButtonControl;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = base.OnCreateView(inflater, container, savedInstanceState);

            spinnerControl = view.FindViewById<ImageControl>(Resource.Id.spinnerImage);

            contentLayout = view.FindViewById<LinearLayout>(Resource.Id.content_layout);
            alertControl = view.FindViewById<AlertLabelControl>(Resource.Id.alertLabel);
            imageControl = view.FindViewById<ImageControl>(Resource.Id.imageView);
            titleControl = view.FindViewById<LabelControl>(Resource.Id.titleLabel);
            descriptionControl = view.FindViewById<LabelControl>(Resource.Id.descriptionLabel);
            bottomImageControl = view.FindViewById<ImageControl>(Resource.Id.alertImageView);
            _showHiRebootVideoButtonControl = view.FindViewById<ButtonControl>(Resource.Id.show_hi_reboot_link);

            // Called only after every field above is assigned, so overrides can bind or change any
            // of them; a control absent from the inflated layout leaves its field null.
            OnCreate(view);

            return view;
        }

        protected virtual void OnCreate(View view)
        {
            // Typed on EntryFlowViewModel so these bindings work for every subclass's view model;
            // contentLayout and titleControl take their background from the same
            // LabelBackgroundColor source.
            var set = this.CreateBindingSet<EntryFlowBaseFragment<TViewModel>, EntryFlowViewModel>();
            set.Bind(contentLayout).For("BackgroundColor").To(vm => vm.LabelBackgroundColor);
            set.Bind(alertControl).To(vm => vm.StatusLabel);
            set.Bind(titleControl).For("BackgroundColor").To(vm => vm.LabelBackgroundColor);
            set.Bind(titleControl).To(vm => vm.TitleLabelModel);
            set.Bind(descriptionControl).To(vm => vm.DescriptionLabelModel);
            set.Bind (_showHiRebootVideoButtonControl).To (vm => vm.RebootButton);
            set.Apply();
        }

        public bool ShowAnimation {
            get { return showAnimation; }
            set { 
                showAnimation = value;
                // The drawable is re-read on every set and must be an AnimationDrawable or the
                // cast throws; setting true twice just calls Start again on the same animation.
                spinnerAnimation = (AnimationDrawable)spinnerControl.Drawable;
                if(showAnimation){
                    spinnerAnimation.Start();
                }else {
                    spinnerAnimation.Stop();
                }
            }   
        }
    }
}
