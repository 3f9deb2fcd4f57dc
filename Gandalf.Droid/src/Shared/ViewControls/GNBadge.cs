/*
 * Draws a label centred on a coloured oval. Initialize runs from both constructors: it installs
 * one GradientDrawable as the view's background and adds the label. The bindings then send the
 * view model's text to the label, and its background colour through BadgeColor into that drawable.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.UpdatesAndRequests;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls
{
    /// <summary>
    /// The round badge on tabs and menu rows: its label on an oval in the view model's background
    /// colour. Its owner decides when it shows.
    /// </summary>
    [Register("gandalf/droid/shared/viewcontrols/GNBadge")]
    public class GNBadge : FrameLayoutBase<GNBadge, BadgeViewModel>
    {
        /// <summary>
        /// Kept for the view's whole life, so a new colour repaints this drawable in place rather
        /// than replacing Background.
        /// </summary>
        private readonly GradientDrawable _background = new GradientDrawable();
        private LabelControl _label;

        public GNBadge(Context context) : base(context)
        {
            Initialize();
        }

        public GNBadge(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            _background.SetShape(ShapeType.Oval);
            Background = _background;
            _label = new LabelControl(Context);
            _label.Gravity = GravityFlags.Center;
            // 4 is converted to pixels by GetPxValue and applied on the left and right only,
            // giving the text room at the sides of the oval without adding height.
            var padding = Context.GetPxValue(4);
            _label.SetPadding(padding, 0, padding, 0);
            AddView(_label, new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent, GravityFlags.Center));
        }

        private GNColor _badgeColor;

        public GNColor BadgeColor
        {
            get => _badgeColor;
            set
            {
                _badgeColor = value;
                // The setter both keeps the value for the getter and converts it with
                // ToDroidIntColor into the drawable's fill colour.
                _background.SetColor(value.ToDroidIntColor());
            }
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<GNBadge, BadgeViewModel> set)
        {
            set.Bind(_label).To(vm => vm.Text);
            set.Bind(this).For(v => v.BadgeColor).To(vm => vm.BackgroundColor);
        }
    }
}
