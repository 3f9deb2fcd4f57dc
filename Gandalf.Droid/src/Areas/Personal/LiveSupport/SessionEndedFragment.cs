/*
 * Builds a session-ended screen that slides in and out. OnCreateView inflates the layout with
 * MvvmCross binding, finds an icon, a message label and a footer, and binds them to
 * SessionEndedViewModel. The icon gets its image, test identifier and tint from the view model's
 * Image, and the footer gets its own view model.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.OpenTok;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Platform;

namespace Gandalf.Droid.Areas.Personal.LiveSupport
{
    /// <summary>
    /// The fragment is registered against LiveAssistanceViewModel and placed in the content_frame
    /// container.
    /// </summary>
    [MvxFragment(typeof(LiveAssistanceViewModel), Resource.Id.content_frame, true)]
    [Register("Gandalf.Droid.Areas.Personal.LiveSupport.SessionEndedFragment")]
    public class SessionEndedFragment : BaseSlideInOutFragment<SessionEndedViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view returned by the base call is not used. This method returns the view built
            // by BindingInflate.
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.session_ended_fragment, null);

            ImageView icon = view.FindViewById<ImageView>(Resource.Id.card_image);

            LabelControl label = view.FindViewById<LabelControl>(Resource.Id.message_body);

            FooterControl footer = view.FindViewById<FooterControl>(Resource.Id.footer_control);

            var set = this.CreateBindingSet<SessionEndedFragment, SessionEndedViewModel>();

            // "ImageSrc" and "Tint" are string target names, which are resolved through target
            // bindings registered with MvvmCross.
            set.Bind(icon)
               .For("ImageSrc")
               .To(vm => vm.Image.IconName);

            set.Bind(icon)
               .For(v => v.BindTestIdentifier())
               .To(vm => vm.Image.UITestID);

            // The object cast only changes the expression's static type. The binding path stays
            // Image.CurrentColor.
            set.Bind(icon)
               .For("Tint")
               .To(vm => (object)vm.Image.CurrentColor);

            set.Bind(label)
               .To(vm => vm.Title);

            // The footer control's data source is the nested FooterViewModel, not this fragment's
            // view model.
            set.Bind(footer).To(m => m.FooterViewModel);
            set.Apply();

            return view;
        }
    }
}
