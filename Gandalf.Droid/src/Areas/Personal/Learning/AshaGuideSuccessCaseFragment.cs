/*
 * Builds the screen for the success case of the AshaGuide flow: it inflates the success layout,
 * sets the light theme background and binds the header and two paragraphs to
 * AshaGuideSuccessViewModel. It follows the same sequence as the failure-case fragment, but has no
 * numbered points and no button. Its MvxFragment attribute puts it in MainViewModel's
 * content_frame and adds it to the back stack.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Help;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.Learning
{
    [MvxFragment(typeof(MainViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.personal.learning.AshaGuideSuccessCaseFragment")]
    public class AshaGuideSuccessCaseFragment : BaseSlideInOutFragment<AshaGuideSuccessViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.view_learning_asha_guide_success, null);
            view.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            HeaderControl header = view.FindViewById<HeaderControl>(Resource.Id.header);
                        
            LabelControl paragraph = view.FindViewById<LabelControl>(Resource.Id.paragraph);
            LabelControl paragraph2 = view.FindViewById<LabelControl>(Resource.Id.paragraph2);

            // Only the three controls found above are bound; the set takes effect once Apply is
            // called, so Apply must stay after every Bind.
            var bindingSet = this.CreateBindingSet<AshaGuideSuccessCaseFragment, AshaGuideSuccessViewModel>();
            {   
                bindingSet.Bind(header).To(vm => vm.HeaderControl);

                bindingSet.Bind(paragraph).To(vm => vm.Paragraph1);
                bindingSet.Bind(paragraph2).To(vm => vm.Paragraph2);
            }

            bindingSet.Apply();

            return view;
        }
    }
}
