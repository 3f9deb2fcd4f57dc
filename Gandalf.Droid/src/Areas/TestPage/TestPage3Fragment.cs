/*
 * Builds the settings test screen entirely in code and binds every row to TestPage3ViewModel
 * through one shared binding set. OnCreateView makes a scroll view around a vertical list and
 * creates the set. It then calls the Add helpers in order, and each one appends its widget to the
 * list and queues its bindings on the set. Finally it applies the set once. The helpers use _rows
 * and _set, so they can only run after both exist and before Apply. Property and command names are
 * passed through nameof, so renaming a view-model member without updating its use here fails to
 * compile.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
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
        /// <summary>
        /// Filled by the Add helpers and applied once at the end of OnCreateView.
        /// </summary>
        private MvxFluentBindingDescriptionSet<TestPage3Fragment, TestPage3ViewModel> _set;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view the base call returns is not used; the scroll view built below is the
            // fragment's whole view.
            base.OnCreateView(inflater, container, savedInstanceState);
            var scroll = new ScrollView(Context);
            _rows = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            scroll.AddView(_rows);

            _set = this.CreateBindingSet<TestPage3Fragment, TestPage3ViewModel>();
            AddSwitch("Entry flow completed", nameof(TestPage3ViewModel.EntryFlowCompleted), nameof(TestPage3ViewModel.EntryFlowCompletedToggleAllowed), nameof(TestPage3ViewModel.OnEntryFlowCompletedToggleCommand));
            AddSwitch("Terms of use accepted", nameof(TestPage3ViewModel.TermsOfUseAccepted), nameof(TestPage3ViewModel.TermsOfUseAcceptedToggleAllowed), nameof(TestPage3ViewModel.OnTermsOfUseAcceptedToggleCommand));
            AddSwitch("Hide demo label", nameof(TestPage3ViewModel.HideDemoLabel), nameof(TestPage3ViewModel.HideDemoLabelToggleAllowed), nameof(TestPage3ViewModel.OnHideDemoLabelToggleCommand));
            AddSwitch("Finder first time dialog shown", nameof(TestPage3ViewModel.FinderFirstTimeDialogShown), nameof(TestPage3ViewModel.FinderFirstTimeDialogShownToggleAllowed), nameof(TestPage3ViewModel.OnFinderFirstTimeDialogShownToggleCommand));
            AddSwitch("Auto program change dialog shown", nameof(TestPage3ViewModel.AutoProgramChangeDialogShown), nameof(TestPage3ViewModel.AutoProgramChangeDialogShownToggleAllowed), nameof(TestPage3ViewModel.OnAutoProgramChangeDialogShownToggleCommand));
            AddSwitch("Ongoing satisfy", nameof(TestPage3ViewModel.OngoingSatisfy), nameof(TestPage3ViewModel.OngoingSatisfyToggleAllowed), nameof(TestPage3ViewModel.OnOngoingSatisfyToggleCommand));
            AddSwitch("Nudging accelerated mode", nameof(TestPage3ViewModel.NudgingAcceleratedMode), nameof(TestPage3ViewModel.NudgingAcceleratedModeAllowed), nameof(TestPage3ViewModel.OnNudgingAccelaratedModeToggleCommand));
            AddSwitch("Nudging in demo mode", nameof(TestPage3ViewModel.NudgingInDemoMode), nameof(TestPage3ViewModel.NudgingInDemoModeAllowed), nameof(TestPage3ViewModel.OnNudgingInDemoModeToggleCommand));
            AddSwitch("Restart intro screen", nameof(TestPage3ViewModel.RestartIntroScreenMode), nameof(TestPage3ViewModel.RestartIntroScreenModeAllowed), nameof(TestPage3ViewModel.OnRestartIntroScreenForTestToggleCommand));
            AddButton("Launch consent", nameof(TestPage3ViewModel.OnConsentForceLaunchCommand));
            AddButton("Launch entry flow", nameof(TestPage3ViewModel.OnEntryFlowForceLaunchCommand));
            AddText(nameof(TestPage3ViewModel.LeftLastFittedId));
            AddText(nameof(TestPage3ViewModel.RightLastFittedId));
            // Runs after every row has queued its bindings, so all of them are applied together.
            _set.Apply();

            return scroll;
        }

        /// <summary>
        /// title is the visible label; value, allowed and toggle are view-model member names for
        /// the checked state, the enabled state and the command.
        /// </summary>
        private void AddSwitch(string title, string value, string allowed, string toggle)
        {
            var view = new Switch(Context) { Text = title };
            _rows.AddView(view);
            // One way only: the switch shows the view-model value and never writes Checked back;
            // the user's tap reaches the view model through the Click command instead.
            _set.Bind(view).For(v => v.Checked).To(value).OneWay();
            _set.Bind(view).For(v => v.Enabled).To(allowed);
            // The tap runs the toggle command; because Checked is bound from the value, the view
            // model decides the state the switch ends up showing.
            _set.Bind(view).For("Click").To(toggle);
        }

        private void AddButton(string title, string command)
        {
            var view = new Button(Context) { Text = title };
            _rows.AddView(view);
            // The button has no enabled binding, so its command can be tapped whenever the page
            // shows.
            _set.Bind(view).For("Click").To(command);
        }

        private void AddText(string text)
        {
            var view = new TextView(Context);
            _rows.AddView(view);
            // The text view has no label of its own; it shows only the bound value.
            _set.Bind(view).For(v => v.Text).To(text);
        }
    }
}
