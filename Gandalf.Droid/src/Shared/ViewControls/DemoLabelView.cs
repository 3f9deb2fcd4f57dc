/*
 * A label that draws a rounded rectangle behind its text and takes its text, colour, font style,
 * background colour, corner radius and visibility from a DemoModeViewModel through MvvmCross
 * bindings set up in OnPrepareControl. Every constructor runs Initialize, which installs one
 * shared GradientDrawable as the background. The background colour and corner radius setters then
 * change that drawable in place. IsHidden maps to Gone rather than Invisible, so a hidden label
 * takes no space in layout.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls
{
    public class DemoLabelView : LabelBase<DemoLabelView, DemoModeViewModel>
    {
        private Color _backgroundColor;
        private int _padding;
        private int _cornerRadius;
        private bool _isHidden;
        /// <summary>
        /// One drawable is kept for the life of the view, and the property setters change it in
        /// place instead of replacing Background.
        /// </summary>
        private readonly GradientDrawable RoundRectBackground = new GradientDrawable();


        public DemoLabelView(Context context) : base(context)
        {
            Initialize();
        }

        public DemoLabelView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public DemoLabelView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            RoundRectBackground.SetShape(ShapeType.Rectangle);
            Background = RoundRectBackground;
            SetIncludeFontPadding(false);

            // Padding is built from this one-unit pixel value, so with p = 3 it becomes left 6,
            // top 9, right 9 and bottom 6.
            var p = Context.GetPxValue(1);
            this.SetPadding(p * 2, p * 3, p * 3, p * 2);
        }

        /// <summary>
        /// Handler for a long click. It does nothing unless the current activity is a
        /// GNBaseActivity.
        /// </summary>
        private void ShowTestPages(object sender, LongClickEventArgs e)
        {
            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity as GNBaseActivity;
            if (activity == null)
            {
                return;
            }

            activity.ShowTestPages();
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<DemoLabelView, DemoModeViewModel> set)
        {
            set.Bind(this).For(t => t.Text).To(vm => vm.DemoLabel.Text.Text);
            set.Bind(this).For("TextColor").To(vm => vm.DemoLabel.CurrentColor);
            set.Bind(this).For("FontStyle").To(vm => vm.DemoLabel.FontStyle);

            set.Bind(this).For(t => t.DemoBackgroundColor).To(s => s.BackgroundColor);
            // The view model gives the corner radius in dp, and the converter turns it into whole
            // pixels with this view's Context before it reaches the setter.
            set.Bind(this).For(t => t.CornerRadius).To(s => s.CornerRadius).WithConversion("DpToIntPx", Context);
            set.Bind(this).For(t => t.IsHidden).To(vm => vm.IsHidden);

            // Binding the whole view model to Vm lets its setter react when the view model becomes
            // null.
            set.Bind(this).For(t => t.Vm).To(vm => vm);
        }

        public Color DemoBackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                RoundRectBackground.SetColor(_backgroundColor.ToArgb());
            }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;
                Visibility = _isHidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public int Padding
        {
            get { return _padding; }
            set
            {
                if (_padding == value)
                {
                    return;
                }

                _padding = value;
                // This setter zeroes the top padding and halves the rest, so a value of 10 gives
                // left 5, top 0, right 5 and bottom 5.
                SetPadding(_padding / 2, 0, _padding / 2, _padding / 2);
            }
        }

        public int CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                if (_cornerRadius == value)
                {
                    return;
                }
                _cornerRadius = value;
                // Because of the equality check above, the shared drawable is only changed when
                // the radius actually differs.
                RoundRectBackground.SetCornerRadius(_cornerRadius);
            }
        }

        public DemoModeViewModel Vm
        {
            get
            {
                return null;
            }
            set
            {
                // Only a null view model is acted on, and it detaches ShowTestPages from
                // LongClick.
                if (value == null)
                {
                    LongClick -= ShowTestPages;
                }
            }
        }
    }
}
