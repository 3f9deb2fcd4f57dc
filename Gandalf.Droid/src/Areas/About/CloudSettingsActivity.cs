/*
 * Builds the cloud settings screen for CloudSettingsViewModel entirely in code: a centered caption
 * above a padded vertical column of rows, each pairing a label with a control or a value.
 * GetFirstContentViewToInject creates every view, keeps it in a field, and adds it to the root
 * container. It then binds the views to view-model properties through one MvvmCross binding set.
 * That set is applied once, just before the root is returned. Only the two numeric inputs are
 * declared two-way. The footer-button hook is overridden so it does nothing here.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Activities;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.More;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace Gandalf.Droid.Areas.About
{
    /// <summary>
    /// The generic argument of NavigationActivity ties this screen to CloudSettingsViewModel, which
    /// is the source for every binding created below.
    /// </summary>
    public class CloudSettingsActivity : NavigationActivity<CloudSettingsViewModel>
    {
        #region Controls

        private LabelControl _captionLabel;

        /// <summary>
        /// Column holding every settings row. Its left and right padding of GetPxValue(20) insets
        /// all rows together, while the caption above stays full width.
        /// </summary>
        private LinearLayout _advancedSettings;

        /// <summary>
        /// Each row is a LinearLayout with its default horizontal orientation, so the label sits on
        /// the left and its control or value sits on the right.
        /// </summary>
        private LinearLayout _nudgingSpeedLine;
        private LabelControl _nudgingSpeedLabel;
        private EditText     _nudgingSpeedInput;

        /// <summary>
        /// The field name is misspelled but used consistently in this file, so renaming it means
        /// changing each use.
        /// </summary>
        private LinearLayout _adlInternvalLine;
        private LabelControl _adlIntervalLabel;
        private EditText     _adlIntervalInput;

        private LinearLayout _removeBadgeLine;
        private LabelControl _removeBadgeLabel;
        /// <summary>
        /// Typed as Switch, but it is assigned a BrandSwitch in GetFirstContentViewToInject.
        /// </summary>
        private Switch       _removeBadgeSwitch;

        /// <summary>
        /// The rows from here down show values only: each value is a LabelControl rather than an
        /// input.
        /// </summary>
        private LinearLayout _debugModeLine;
        private LabelControl _debugModeLabel;
        private LabelControl _debugModeValue;

        private LinearLayout _logToConsoleLine;
        private LabelControl _logToConsoleLabel;
        private LabelControl _logToConsoleValue;

        private LinearLayout _logToFileLine;
        private LabelControl _logToFileLabel;
        private LabelControl _logToFileValue;

        private LinearLayout _logLevelLine;
        private LabelControl _logLevelLabel;
        private LabelControl _logLevelValue;

        private LinearLayout _cloudEnvironmentLine;
        private LabelControl _cloudEnvironmentLabel;
        private LabelControl _cloudEnvironmentValue;

        #endregion
        /// <summary>
        /// Builds the whole view tree and wires its bindings, then returns the root container. All
        /// fields are first assigned here, so nothing may touch them before this runs.
        /// </summary>
        protected override View GetFirstContentViewToInject()
        {
            // Colours the window's decor view as well, so areas the container does not fill still
            // match the light theme.
            Window.DecorView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            var container = new LinearLayout(this)
            {
                Orientation = Orientation.Vertical
            };

            // Used for the caption and the settings column: full width, height wrapping its
            // content, no margins.
            var lineLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

            // A separate params instance with the same size. It gets vertical margins of
            // GetPxValue(10) so only the rows inside the settings column are spaced apart, and the
            // caption and column keep no margins.
            var lineContentLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            lineContentLayoutParams.AppendMargins(0, this.GetPxValue(10), 0, this.GetPxValue(10));

            // Caption
            _captionLabel = new LabelControl(this) { Gravity = GravityFlags.Center };
            _captionLabel.SetBackgroundColor(SharedThemeManager.LightTheme.Background3.ToDroidColor());
            _captionLabel.SetPadding(this.GetPxValue(15), this.GetPxValue(20), this.GetPxValue(15), this.GetPxValue(20));
            container.AddView(_captionLabel, lineLayoutParams);


            // Advanced settings
            _advancedSettings = new LinearLayout(this) { Orientation = Orientation.Vertical };
            _advancedSettings.SetPadding(this.GetPxValue(20), 0, this.GetPxValue(20), 0);
            container.AddView(_advancedSettings, lineLayoutParams);

            // Accelerate line
            _nudgingSpeedLine = new LinearLayout(this);
            _nudgingSpeedLabel = new LabelControl(this);
            // Gravity End plus Bottom keeps the entered number against the trailing edge of the
            // row, next to the label.
            _nudgingSpeedInput = new EditText(this) { InputType = InputTypes.NumberFlagDecimal, Gravity = GravityFlags.End | GravityFlags.Bottom };

            _nudgingSpeedInput.SetTextColor(SharedThemeManager.LightTheme.Brand.ToDroidColor());


            // One params object is shared by the label and control of every row. With wrap-content
            // width and weight 1, the leftover width of a row is split evenly between its two
            // children, and both are centred vertically.
            var twoColLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
            {
                Weight = 1,
                Gravity = GravityFlags.CenterVertical
            };


            _nudgingSpeedLine.AddView(_nudgingSpeedLabel, twoColLayoutParams);
            _nudgingSpeedLine.AddView(_nudgingSpeedInput, twoColLayoutParams);

            _advancedSettings.AddView(_nudgingSpeedLine, lineContentLayoutParams);


            _adlInternvalLine = new LinearLayout(this);
            _adlIntervalLabel = new LabelControl(this);
            _adlIntervalInput = new EditText(this) { InputType = InputTypes.NumberFlagDecimal, Gravity = GravityFlags.End | GravityFlags.Bottom };

            _adlIntervalInput.SetTextColor(SharedThemeManager.LightTheme.Brand.ToDroidColor());

            _adlInternvalLine.AddView(_adlIntervalLabel, twoColLayoutParams);
            _adlInternvalLine.AddView(_adlIntervalInput, twoColLayoutParams);

            _advancedSettings.AddView(_adlInternvalLine, lineContentLayoutParams);

            _removeBadgeLine = new LinearLayout(this);
            _removeBadgeLabel = new LabelControl(this);
            // The branded switch is stored in the Switch-typed field and bound the same way as any
            // switch.
            _removeBadgeSwitch = new BrandSwitch(this);

            _removeBadgeLine.AddView(_removeBadgeLabel, twoColLayoutParams);
            _removeBadgeLine.AddView(_removeBadgeSwitch, twoColLayoutParams);

            _advancedSettings.AddView(_removeBadgeLine, lineContentLayoutParams);

            _debugModeLine = new LinearLayout(this);
            _debugModeLabel = new LabelControl(this);
            _debugModeValue = new LabelControl(this);

            _debugModeLine.AddView(_debugModeLabel, twoColLayoutParams);
            _debugModeLine.AddView(_debugModeValue, twoColLayoutParams);

            _advancedSettings.AddView(_debugModeLine, lineContentLayoutParams);

            _logToConsoleLine = new LinearLayout(this);
            _logToConsoleLabel = new LabelControl(this);
            _logToConsoleValue = new LabelControl(this);

            _logToConsoleLine.AddView(_logToConsoleLabel, twoColLayoutParams);
            _logToConsoleLine.AddView(_logToConsoleValue, twoColLayoutParams);

            _advancedSettings.AddView(_logToConsoleLine, lineContentLayoutParams);

            _logToFileLine = new LinearLayout(this);
            _logToFileLabel = new LabelControl(this);
            _logToFileValue = new LabelControl(this);

            _logToFileLine.AddView(_logToFileLabel, twoColLayoutParams);
            _logToFileLine.AddView(_logToFileValue, twoColLayoutParams);

            _advancedSettings.AddView(_logToFileLine, lineContentLayoutParams);

            _logLevelLine = new LinearLayout(this);
            _logLevelLabel = new LabelControl(this);
            _logLevelValue = new LabelControl(this);

            _logLevelLine.AddView(_logLevelLabel, twoColLayoutParams);
            _logLevelLine.AddView(_logLevelValue, twoColLayoutParams);

            _advancedSettings.AddView(_logLevelLine, lineContentLayoutParams);

            _cloudEnvironmentLine = new LinearLayout(this);
            _cloudEnvironmentLabel = new LabelControl(this);
            _cloudEnvironmentValue = new LabelControl(this);

            _cloudEnvironmentLine.AddView(_cloudEnvironmentLabel, twoColLayoutParams);
            _cloudEnvironmentLine.AddView(_cloudEnvironmentValue, twoColLayoutParams);

            _advancedSettings.AddView(_cloudEnvironmentLine, lineContentLayoutParams);

            new MvxRecyclerAdapter(new MvxAndroidBindingContext(this, this, null));

            // Every binding below is recorded on this set and does nothing until Apply is called.
            var set = this.CreateBindingSet<CloudSettingsActivity, CloudSettingsViewModel>();

            set.Bind(_header).To(vm => vm.Header);
            set.Bind(_captionLabel).To(vm => vm.Caption);

            // The label's DataContext is bound rather than its default target, so the label
            // receives the view-model value AcceleratedLabel as its context.
            set.Bind(_nudgingSpeedLabel).For(mn => mn.DataContext).To(vm => vm.AcceleratedLabel);
            // TwoWay means edits typed into the field are written back to Accelerated, as well as
            // shown when the view model changes.
            set.Bind(_nudgingSpeedInput).To(vm => vm.Accelerated).TwoWay();

            set.Bind(_adlIntervalLabel).For(mn => mn.DataContext).To(vm => vm.ADLSendLabel);
            set.Bind(_adlIntervalInput).To(vm => vm.ADLSendInterval).TwoWay();

            set.Bind(_removeBadgeLabel).For(mn => mn.DataContext).To(vm => vm.ForceRemovingDemoBadgeLabel);
            set.Bind(_removeBadgeSwitch).To(vm => vm.ForceRemovingDemoBadge);

            set.Bind(_footer).To(vm => vm.Footer);

            // Both the label and the input of the ADL row follow CloudEnabled, so the interval can
            // only be edited while that flag is true.
            set.Bind(_adlIntervalLabel).For(p => p.Enabled).To(m => m.CloudEnabled);
            set.Bind(_adlIntervalInput).For(p => p.Enabled).To(m => m.CloudEnabled);
            set.Bind(_debugModeLabel).For(mn => mn.DataContext).To(vm => vm.DebugModeLabel);
            set.Bind(_debugModeValue).To(vm => vm.DebugModeValue);

            // Unlike the rows above, these labels bind their default target directly instead of
            // their DataContext.
            set.Bind(_logToConsoleLabel).To(m => m.LogToConsoleLabel);
            set.Bind(_logToConsoleValue).To(m => m.LogToConsoleValue);

            set.Bind(_logToFileLabel).To(m => m.LogToFileLabel);
            set.Bind(_logToFileValue).To(m => m.LogToFileValue);

            set.Bind(_logLevelLabel).To(m => m.LogLevel);
            set.Bind(_logLevelValue).To(m => m.LogLevelValue);

            set.Bind(_cloudEnvironmentLabel).To(m => m.CloudEnvironmentLabel);
            set.Bind(_cloudEnvironmentValue).To(m => m.CloudEnvironmentValue);

            // Activates all recorded bindings. It must run after every Bind call, because bindings
            // added later would not be applied.
            set.Apply();
            return container;
        }

        /// <summary>
        /// Left empty on purpose, so any footer-button update the base class would make from the
        /// view model does not happen on this screen.
        /// </summary>
        protected override void UpdateFooterButtonsWithViewModel(MvvmCross.Core.ViewModels.IMvxViewModel viewModel)
        {
            return;
        }
    }
}
