/*
 * Builds the screen for the failure case of the AshaGuide flow. It inflates a layout with a
 * header, two paragraphs, two numbered points with details and a button, and paints it with the
 * light theme background. Each control is then looked up by resource id and bound to a property of
 * AshaGuideFailureViewModel through one MvvmCross binding set. The MvxFragment attribute places
 * the fragment in MainViewModel's content_frame and adds it to the back stack.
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
    [Register("gandalf.droid.areas.personal.learning.AshaGuideFailureCaseFragment")]
    public class AshaGuideFailureCaseFragment : BaseSlideInOutFragment<AshaGuideFailureViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call still runs its own setup, but the view it returns is not used; this
            // method returns its own inflated layout instead.
            base.OnCreateView(inflater, container, savedInstanceState);

            // BindingInflate inflates through MvvmCross so the layout's views take part in this
            // fragment's binding context; a null root means no parent layout params are applied
            // while inflating.
            var view = this.BindingInflate(Resource.Layout.view_learning_asha_guide_failure, null);
            view.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            HeaderControl header = view.FindViewById<HeaderControl>(Resource.Id.header);
                        
            LabelControl paragraph = view.FindViewById<LabelControl>(Resource.Id.paragraph);
            LabelControl paragraph2 = view.FindViewById<LabelControl>(Resource.Id.paragraph2);

            LabelControl failurePoint = view.FindViewById<LabelControl>(Resource.Id.failurePoint);
            LabelControl failurePoint2 = view.FindViewById<LabelControl>(Resource.Id.failurePoint2);
            LabelControl failurePoint_detail = view.FindViewById<LabelControl>(Resource.Id.failurePoint_detail);
            LabelControl failurePoint2_detail = view.FindViewById<LabelControl>(Resource.Id.failurePoint2_detail);

            ButtonControl goToBtn = view.FindViewById<ButtonControl>(Resource.Id.gotoBluetoothSetting_btn);

            // The braces below only group the Bind calls; no binding is live until Apply runs.
            var bindingSet = this.CreateBindingSet<AshaGuideFailureCaseFragment, AshaGuideFailureViewModel>();
            {   
                bindingSet.Bind(header).To(vm => vm.HeaderControl);

                bindingSet.Bind(paragraph).To(vm => vm.Paragraph1);
                bindingSet.Bind(paragraph2).To(vm => vm.Paragraph2);

                bindingSet.Bind(failurePoint_detail).To(vm => vm.PointNumber1Detail);
                bindingSet.Bind(failurePoint2_detail).To(vm => vm.PointNumber2Detail);
                bindingSet.Bind(failurePoint).To(vm => vm.Number1);
                bindingSet.Bind(failurePoint2).To(vm => vm.Number2);

                bindingSet.Bind(goToBtn).To(vm => vm.GotoBluetoothSettingsButton);
            }

            // Bindings declared in the set stay inactive until Apply, so this must follow the last
            // Bind call, and a Bind added after it would not take effect.
            bindingSet.Apply();

            return view;
        }
    }
}
