/*
 * Lays out three equally wide selectable choices in one row and binds them to a three-choice view
 * model once a DataContext is set. SeverityPickerLayout creates the child views and their spacing
 * in its constructor, then calls the virtual BindView, which decides which view model properties
 * feed the choices. EarSidePickerLayout keeps the same three views and overrides only the binding,
 * mapping the left, both and right choices onto the first, second and third positions.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ROS.RSR;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Areas.Personal.ROS.Layouts
{
    public class EarSidePickerLayout : SeverityPickerLayout
    {
        public EarSidePickerLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Runs from the base constructor through Initialize, before this class's own constructor
        /// body. It touches only the choice views, which the base has already created by then.
        /// </summary>
        protected override void BindView()
        {
            BindingContext = new MvxAndroidBindingContext(Context, Context as IMvxLayoutInflaterHolder);

            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<EarSidePickerLayout, EarSidePickerViewModel>();
                set.Bind(_firstChoice).To(vm => vm.LeftChoice);
                set.Bind(_secondChoice).To(vm => vm.BothChoice);
                set.Bind(_thirdChoice).To(vm => vm.RightChoice);
                set.Apply();
            });
        }
    }

    public class SeverityPickerLayout : BindableLinearLayout
    {
        protected SelectableView _firstChoice;
        protected SelectableView _secondChoice;
        protected SelectableView _thirdChoice;

        int _leftMargin;
        int _elementMargin;
        int _height;

        public SeverityPickerLayout(Context context) : base(context)
        {
            Initialize();
        }

        void Initialize()
        {
            // Converts a 15 dp outer margin, 8 dp spacing and a 64 dp minimum height to device
            // pixels.
            _leftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 15, Context.Resources.DisplayMetrics);
            _elementMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 8, Context.Resources.DisplayMetrics);
            _height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 64, Context.Resources.DisplayMetrics);

            // Fills the parent's width and wraps its content height, but never goes below the 64
            // dp minimum.
            this.AddLinearLayoutParams(-1, -2);
            SetPadding(0, _elementMargin, 0, 0);
            SetMinimumHeight(_height);

            _firstChoice = new SelectableView(Context);
            AddView(_firstChoice);

            _secondChoice = new SelectableView(Context);
            AddView(_secondChoice);

            _thirdChoice = new SelectableView(Context);
            AddView(_thirdChoice);

            // The choices must exist before BindView runs, because the delayed bindings target
            // these fields.
            SetupLayouts();
            BindView();
        }

        void SetupLayouts()
        {
            // Zero width with weight 1 gives each choice a third of the row; the outer choices
            // keep LeftMargin from the edges, and ElementMargin separates neighbours.
            _firstChoice.AddLinearLayoutParams(0, -1, 1).AppendGravity(GravityFlags.CenterVertical).AppendMargins(_leftMargin, 0, _elementMargin, 0);
            _secondChoice.AddLinearLayoutParams(0, -1, 1).AppendGravity(GravityFlags.CenterVertical).AppendMargins(0, 0, _elementMargin, 0);
            _thirdChoice.AddLinearLayoutParams(0, -1, 1).AppendGravity(GravityFlags.CenterVertical).AppendMargins(0, 0, _leftMargin, 0);
        }

        protected virtual void BindView()
        {
            BindingContext = new MvxAndroidBindingContext(Context, Context as IMvxLayoutInflaterHolder);

            // The binding set is built only when a DataContext arrives; each choice view is bound
            // to the matching choice on the view model.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<SeverityPickerLayout, SeverityPickerViewModel>();
                set.Bind(_firstChoice).To(vm => vm.FirstChoice);
                set.Bind(_secondChoice).To(vm => vm.SecondChoice);
                set.Bind(_thirdChoice).To(vm => vm.ThirdChoice);
                set.Apply();
            });
        }
    }
}
