using System;
using System.Linq.Expressions;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Areas.TestPage
{
    /// <summary>
    /// The settings test page, built in code: a switch for each stored flag (checked as the view
    /// model reads it, enabled where toggling is allowed, a tap runs its toggle command), buttons
    /// that force the consent and entry flows, and the instruments' last fitted ids.
    /// </summary>
    [Register("gandalf.droid.areas.testpage.TestPage3Fragment")]
    public class TestPage3Fragment : MvxFragment<TestPage3ViewModel>
    {
        private LinearLayout _rows;
        private MvxFluentBindingDescriptionSet<TestPage3Fragment, TestPage3ViewModel> _set;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var scroll = new ScrollView(Context);
            _rows = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            scroll.AddView(_rows);

            _set = this.CreateBindingSet<TestPage3Fragment, TestPage3ViewModel>();
            AddSwitch("Entry flow completed", vm => vm.EntryFlowCompleted, vm => vm.EntryFlowCompletedToggleAllowed, vm => vm.OnEntryFlowCompletedToggleCommand);
            AddSwitch("Terms of use accepted", vm => vm.TermsOfUseAccepted, vm => vm.TermsOfUseAcceptedToggleAllowed, vm => vm.OnTermsOfUseAcceptedToggleCommand);
            AddSwitch("Hide demo label", vm => vm.HideDemoLabel, vm => vm.HideDemoLabelToggleAllowed, vm => vm.OnHideDemoLabelToggleCommand);
            AddSwitch("Finder first time dialog shown", vm => vm.FinderFirstTimeDialogShown, vm => vm.FinderFirstTimeDialogShownToggleAllowed, vm => vm.OnFinderFirstTimeDialogShownToggleCommand);
            AddSwitch("Auto program change dialog shown", vm => vm.AutoProgramChangeDialogShown, vm => vm.AutoProgramChangeDialogShownToggleAllowed, vm => vm.OnAutoProgramChangeDialogShownToggleCommand);
            AddSwitch("Ongoing satisfy", vm => vm.OngoingSatisfy, vm => vm.OngoingSatisfyToggleAllowed, vm => vm.OnOngoingSatisfyToggleCommand);
            AddSwitch("Nudging accelerated mode", vm => vm.NudgingAcceleratedMode, vm => vm.NudgingAcceleratedModeAllowed, vm => vm.OnNudgingAccelaratedModeToggleCommand);
            AddSwitch("Nudging in demo mode", vm => vm.NudgingInDemoMode, vm => vm.NudgingInDemoModeAllowed, vm => vm.OnNudgingInDemoModeToggleCommand);
            AddSwitch("Restart intro screen", vm => vm.RestartIntroScreenMode, vm => vm.RestartIntroScreenModeAllowed, vm => vm.OnRestartIntroScreenForTestToggleCommand);
            AddButton("Launch consent", vm => vm.OnConsentForceLaunchCommand);
            AddButton("Launch entry flow", vm => vm.OnEntryFlowForceLaunchCommand);
            AddText(vm => vm.LeftLastFittedId);
            AddText(vm => vm.RightLastFittedId);
            _set.Apply();

            return scroll;
        }

        private void AddSwitch(string title, Expression<Func<TestPage3ViewModel, bool>> value, Expression<Func<TestPage3ViewModel, bool>> allowed, Expression<Func<TestPage3ViewModel, MvxCommand>> toggle)
        {
            var view = new Switch(Context) { Text = title };
            _rows.AddView(view);
            _set.Bind(view).For(v => v.Checked).To(value).OneWay();
            _set.Bind(view).For(v => v.Enabled).To(allowed);
            _set.Bind(view).For("Click").To(toggle);
        }

        private void AddButton(string title, Expression<Func<TestPage3ViewModel, MvxCommand>> command)
        {
            var view = new Button(Context) { Text = title };
            _rows.AddView(view);
            _set.Bind(view).For("Click").To(command);
        }

        private void AddText(Expression<Func<TestPage3ViewModel, string>> text)
        {
            var view = new TextView(Context);
            _rows.AddView(view);
            _set.Bind(view).For(v => v.Text).To(text);
        }
    }
}
