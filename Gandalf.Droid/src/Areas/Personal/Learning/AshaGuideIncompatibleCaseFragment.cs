/*
 * Builds the view for a fragment placed in the main view model's content frame. It inflates a
 * bindable layout, paints its background with the light theme's background colour, and binds a
 * header control, three paragraph labels and a link label to matching properties of
 * AshaGuideIncompatibleViewModel.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.Help;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using Gandalf.Droid.Shared.ViewControls;
using static Android.Views.View;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Areas.Personal.Learning
{
    [MvxFragment(typeof(MainViewModel), Resource.Id.content_frame,true)]
    [Register("gandalf.droid.areas.personal.learning.AshaGuideIncompatibleCaseFragment")]
    public class AshaGuideIncompatibleCaseFragment : BaseSlideInOutFragment<AshaGuideIncompatibleViewModel>
    {        
        public override  View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate attaches the fragment's binding context so the controls can receive
            // view-model values, and the null root leaves the layout unattached to the container
            // here.
            var view = this.BindingInflate(Resource.Layout.fragment_ashaguide_incompatiblecase, null);
            view.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            var headerControl = view.FindViewById<HeaderControl>(Resource.Id.headerControl);
            var paragraph1 = view.FindViewById<LabelControl>(Resource.Id.paragraph1);
            var paragraph2 = view.FindViewById<LabelControl>(Resource.Id.paragraph2);
            var paragraph3 = view.FindViewById<LabelControl>(Resource.Id.paragraph3);
            var linkToSupport = view.FindViewById<LabelControl>(Resource.Id.link);


            // The set only collects bindings, and none is live until Apply runs, so Apply must
            // come after the last Bind and before the view is returned.
            var set = this.CreateBindingSet<AshaGuideIncompatibleCaseFragment, AshaGuideIncompatibleViewModel>();
            set.Bind(headerControl).To(vm => vm.HeaderControl);
            set.Bind(paragraph1).To(vm => vm.Paragraph1);
            set.Bind(paragraph2).To(vm => vm.Paragraph2);
            set.Bind(paragraph3).To(vm => vm.Paragraph3);
            set.Bind(linkToSupport).To(vm => vm.LinkToWeb);
            set.Apply();
            return view;
        }
    }
}
