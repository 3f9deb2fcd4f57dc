/*
 * Builds the error screen shown in the content frame and binds its image, three labels and footer
 * to the view model. The controls are looked up by id in the inflated layout, added to one binding
 * set, and bound when that set is applied just before the view is returned.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.ViewModels.OpenTok;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.Common;

namespace Gandalf.Droid.Areas.Personal.LiveSupport
{
    /// <summary>
    /// Registers this fragment to be placed in content_frame when hosted for
    /// LiveAssistanceViewModel, with the back-stack flag set to true.
    /// </summary>
    [MvxFragment(typeof(LiveAssistanceViewModel), Resource.Id.content_frame, true)]
    [Register("Gandalf.Droid.Areas.Personal.LiveSupport.GeneralErrorFragment")]
    public class GeneralErrorFragment : BaseSlideInOutFragment<GeneralErrorViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded; the view returned comes from BindingInflate, so
            // controls in this layout can take MvvmCross bindings.
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = this.BindingInflate(Resource.Layout.fragment_general_connection_error, null);

            var image = rootView.FindViewById<ImageView>(Resource.Id.Image);
            var textViewTitle = rootView.FindViewById<Gandalf.Droid.Shared.ViewControls.LabelControl>(Resource.Id.TextViewTitle);
            var textViewBody = rootView.FindViewById<Gandalf.Droid.Shared.ViewControls.LabelControl>(Resource.Id.TextViewBody);
            var textViewBody2 = rootView.FindViewById<Gandalf.Droid.Shared.ViewControls.LabelControl>(Resource.Id.TextViewBody2);
            var bFooterView = rootView.FindViewById<Gandalf.Droid.Shared.ViewControls.FooterControl>(Resource.Id.FooterView);

            var set = this.CreateBindingSet<GeneralErrorFragment, GeneralErrorViewModel>();
            set.Bind(textViewTitle).To(vm => vm.Title);
            set.Bind(textViewBody).To(vm => vm.ErrorGeneralBody);
            set.Bind(textViewBody2).To(vm => vm.ErrorGeneralBody2);
            // The image takes three bindings from vm.Image: its source through the custom
            // "ImageSrc" target using IconName, its test identifier, and its tint through "Tint"
            // using CurrentColor.
            set.Bind(image).For("ImageSrc").To(vm => vm.Image.IconName);
            set.Bind(image).For(v => v.BindTestIdentifier()).To(vm => vm.Image.UITestID);
            set.Bind(image).For("Tint").To(vm => vm.Image.CurrentColor);
			
            set.Bind(bFooterView).To(m => m.FooterViewModel);
            // None of the bindings above take effect until Apply is called, so any new Bind call
            // must come before this line.
            set.Apply();
            var temp = ViewModel.Image;
            return rootView;
        }
    }
}
