/*
 * Builds the learning screen. It inflates fragment_learning with binding support and paints it
 * with the light theme background. It then binds the header and a list of help groups to a
 * HelpViewModel, so that tapping a row runs the view model's ItemClickedCommand.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.Graphics.Drawables;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Help;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.Learning
{
    /// <summary>
    /// Learning fragment.
    /// </summary>
    [MvxFragment(typeof(ViewModels.MainViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.personal.learning.LearningFragment")]
    public class LearningFragment : BaseSlideInOutFragment<HelpViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // With a null root the layout is not attached to container, and BindingInflate ties
            // the inflated bindings to this fragment's binding context.
            var view = this.BindingInflate(Resource.Layout.fragment_learning, null);
            view.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            var header = view.FindViewById<HeaderControl>(Resource.Id.header_control);
            var devices = view.FindViewById<MvxListView>(Resource.Id.list_view);
            // Replaces the list's default divider with a ListDividerDrawable built from the
            // fragment's context.
            devices.Divider = new ListDividerDrawable(Context);

            var bindingSet = this.CreateBindingSet<LearningFragment, HelpViewModel>();
            bindingSet.Bind(header).To(vm => vm.HeaderControl);
            bindingSet.Bind(devices)
                      .For(v => v.ItemsSource)
                      .To(vm => vm.HelpGroups);

            // MvxListView passes the clicked item as the command parameter, so ItemClickedCommand
            // gets the tapped help group.
            bindingSet.Bind(devices)
                      .For(v => v.ItemClick)
                      .To(vm => vm.ItemClickedCommand);

            bindingSet.Apply();

            // Each item of HelpGroups is shown with the learning_card layout, whose root is a
            // LearningItemView bound to that item.
            devices.ItemTemplateId = Resource.Layout.learning_card;

            return view;
        }
    }
}
