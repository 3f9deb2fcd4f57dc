/*
 * Shows a bordered, multi-line text box whose text, hint, font style and test identifier are bound
 * to a large-text-entry view model. A single GradientDrawable serves as the EditText background,
 * so the border stroke and the fill colour are both applied to it. The length limit, border colour
 * and fill colour are properties of this view and are bound from the view model. Each setter goes
 * through SetProperty with an update method that applies the value to the EditText or the
 * drawable.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class LargeTextEntryView : FrameLayoutBase<LargeTextEntryView, LargeTextEntryPageElementViewModel>
    {
        EditText _textInput;
        int _maxLength;
        GradientDrawable _borderDrawable;
        Color _borderColor;
        Color _textEntryBackgroundColor;

        public LargeTextEntryView(Android.Content.Context context) : base(context)
        {
            var horizontalPadding = Context.GetPxValue(20);
            var verticalPadding = Context.GetPxValue(10);
            this.AddFrameLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            SetPadding(horizontalPadding, verticalPadding, horizontalPadding, verticalPadding);

            // The drawable must exist before Initialize runs, because Initialize installs it as
            // the EditText background.
            _borderDrawable = new GradientDrawable();
            _borderDrawable.SetShape(ShapeType.Rectangle);
            Initialize();
        }

        void Initialize()
        {
            _textInput = this.InitAndAdd<EditText>(ViewGroup.LayoutParams.MatchParent, null);
            _textInput.Background = _borderDrawable;
            // Sets up multi-line text with sentence capitalisation. Turning horizontal scrolling
            // off makes long lines wrap, and the box is capped at 50 lines above its minimum
            // height.
            _textInput.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagMultiLine;
            _textInput.SetHintTextColor(SharedThemeManager.LightTheme.BackgroundDialog2.ToDroidColor());
            _textInput.SetHorizontallyScrolling(false);
            _textInput.VerticalFadingEdgeEnabled = true;
            _textInput.SetMaxLines(50);
            _textInput.AddFrameLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent).AppendGravity(GravityFlags.CenterVertical);
            _textInput.SetMinHeight(Context.GetPxValue(250));

            // Points the private TextView field mCursorDrawableRes at the app's cursor drawable
            // through JNI. If the field lookup or the write throws, the exception is swallowed and
            // the EditText keeps the cursor it already had.
            try
            {
                IntPtr cursorDrawableResProperty = JNIEnv.GetFieldID(JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
                JNIEnv.SetField(_textInput.Handle, cursorDrawableResProperty, Resource.Drawable.cursor_drawable);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<LargeTextEntryView, LargeTextEntryPageElementViewModel> set)
        {
            set.Bind(_textInput).For(et => et.Text).To(vm => vm.TextViewModel.InnerText).TwoWay();
            set.Bind(_textInput).For(v => v.BindTestIdentifier()).To(vm => vm.TextViewModel.Text.UITestID);
            set.Bind(_textInput).For("FontStyle").To(vm => vm.TextViewModel.FontStyle);
            set.Bind(_textInput).For(v => v.Hint).To(vm => vm.TemplateText.Text.Text);

            // Bind() with no target binds this view itself, so these three bindings feed the
            // MaxLength, BorderColor and TextEntryBackgroundColor properties below.
            set.Bind().For(v => v.MaxLength).To(vm => vm.MaxLength);
            set.Bind().For(v => v.BorderColor).To(vm => vm.TintColor);
            set.Bind().For(v => v.TextEntryBackgroundColor).To(vm => vm.TextBackgroundColor);
        }

        void UpdateMaxLength(int newMaxLength)
        {
            // Replaces the whole filter array with one length filter, so any filter set earlier is
            // dropped. A limit of 0 rejects every character typed.
            _textInput.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(newMaxLength) });
        }

        void UpdateBorderColor(Color newBorderColor)
        {
            // The stroke is 1 converted pixel wide and leaves the fill colour set by
            // UpdateBackgroundColor unchanged.
            _borderDrawable.SetStroke(Context.GetPxValue(1), newBorderColor);
        }

        void UpdateBackgroundColor(Color newBackgroundColor)
        {
            _borderDrawable.SetColor((int)newBackgroundColor);
        }

        public int MaxLength
        {
            get => _maxLength;
            set => this.SetProperty(ref _maxLength, value, UpdateMaxLength);
        }

        public Color BorderColor
        {
            get => _borderColor;
            set => this.SetProperty(ref _borderColor, value, UpdateBorderColor);
        }

        public Color TextEntryBackgroundColor
        {
            get => _textEntryBackgroundColor;
            set => this.SetProperty(ref _textEntryBackgroundColor, value, UpdateBackgroundColor);
        }
    }
}
