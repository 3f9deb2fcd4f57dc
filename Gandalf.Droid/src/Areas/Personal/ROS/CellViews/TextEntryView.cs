/*
 * Provides a single-line text input cell whose contents stay in two-way sync with a text-entry
 * view model. The view model also supplies the test id, font style, background color and maximum
 * length. The constructor pads the frame and builds the EditText. The OnPrepareControl override
 * adds the bindings to the base class's binding set. MaxLength is bound to this view's own
 * property, and its setter rewrites the input's filters.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common.Pages;
using CyveZo.App.Tracing;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class TextEntryView
        : FrameLayoutBase<TextEntryView, BaseTextEntryPageElementViewModel>
    {
        EditText _textInput;
        int _maxLength;
        readonly int LeftRightMargin;
        readonly int TopBottomMargin;


        public TextEntryView(Android.Content.Context context)
            : base(context)
        {
            LeftRightMargin = Context.GetPxValue(20);
            TopBottomMargin = Context.GetPxValue(10);
            this.AddFrameLayoutParams(MatchParent, WrapContent);
            this.SetPadding(LeftRightMargin, TopBottomMargin, LeftRightMargin, TopBottomMargin);
            Initialize();
        }

        void Initialize()
        {
            _textInput = this.InitAndAdd<EditText>(MatchParent);
            _textInput.SetSingleLine(true);
            _textInput.AddFrameLayoutParams(MatchParent, WrapContent).AppendGravity(GravityFlags.CenterVertical);
            // Uses reflection to write the private TextView field mCursorDrawableRes, replacing
            // the cursor drawable with the ROS cursor resource. If the field lookup or the write
            // throws, the empty catch keeps the platform default cursor and construction still
            // completes.
            try
            {
                // reset the cursor style
                var cursorField = Android.Runtime.JNIEnv.GetFieldID(Android.Runtime.JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
                Android.Runtime.JNIEnv.SetField(_textInput.Handle, cursorField, Resource.Drawable.gn_ros_input_cursor);
            }
            catch
            {
                // if couldn't set it up couldn't set it up, continue with default cursor
            }
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<TextEntryView, BaseTextEntryPageElementViewModel> set)
        {
            // TwoWay sends typed text back to InnerText and also shows view-model changes in the
            // field.
            set.Bind(_textInput).For(et => et.Text).To(vm => vm.TextViewModel.InnerText).TwoWay();
            set.Bind(_textInput).For(v => v.BindTestIdentifier()).To(vm => vm.TextViewModel.Text.UITestID);
            set.Bind(_textInput).For("FontStyle").To(vm => vm.TextViewModel.FontStyle);
            set.Bind(_textInput).For("BackgroundColor").To(vm => vm.TextBackgroundColor);
            // Binds to the view itself rather than the EditText, so the value passes through the
            // MaxLength setter below.
            set.Bind().For(v => v.MaxLength).To(vm => vm.MaxLength);
        }

        public int MaxLength
        {
            get { return _maxLength; }
            // Passes UpdateMaxLength to SetProperty as the callback that turns the number into an
            // input filter.
            set { this.SetProperty(ref _maxLength, value, UpdateMaxLength); }
        }

        void UpdateMaxLength(int newMaxLength)
        {
            // SetFilters replaces any earlier filters with a single length filter. With a value of
            // 10, typing or pasting stops at 10 characters, and a value of 0 blocks all input.
            _textInput.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(newMaxLength) });
        }
    }
}
