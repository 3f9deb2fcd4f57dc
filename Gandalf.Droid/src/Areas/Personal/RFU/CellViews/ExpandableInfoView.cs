/*
 * Shows a centred label with a trailing arrow icon that turns when an ExpandableInfoViewModel
 * expands or collapses. Bindings push the label text, click command, icon name, icon colour and
 * expanded state into the view. Changes to IconName or IconColor rebuild the tinted icon inside a
 * RotateDrawable. Changes to IsExpanded drive an animator that moves that drawable's level between
 * 0 and 10000, which turns the arrow between 0° and 90°.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Utils;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.RFU.CellViews
{
    public class ExpandableInfoView : FrameLayoutBase<ExpandableInfoView, ExpandableInfoViewModel>
    {
        #region Fields

        LabelControl _label;

        GNColor _iconColor;

        string _iconName;

        RotateDrawable _rotateDrawable;
        bool _isExpanded;

        ObjectAnimator _rotateAnimation;

        #endregion

        #region Ctors

        public ExpandableInfoView(Context context) : base(context) => Initialize();

        public ExpandableInfoView(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize();

        public ExpandableInfoView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => Initialize();

        void Initialize()
        {
            SetPadding(0, Context.GetPxValue(6), 0, Context.GetPxValue(6));
            // Children may draw beyond this layout's bounds instead of being clipped.
            SetClipChildren(false);

            _label = this.InitAndAdd<LabelControl>();
            _label.AddFrameLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent).AppendGravity(GravityFlags.Center);

            // This sets the gap between the label text and the arrow icon.
            _label.CompoundDrawablePadding = Context.GetPxValue(10);

            // A RotateDrawable maps its level, from 0 to 10000, onto FromDegrees to ToDegrees
            // around its centre, so level 5000 gives 45°.
            _rotateDrawable = new RotateDrawable()
            {
                FromDegrees = 0f,
                ToDegrees = 90f,
                PivotX = 0.5f,
                PivotY = 0.5f,
            };

            // The animator targets the drawable's "level" property; AnimateArrow replaces the
            // placeholder value 0 with the real end value before each start.
            _rotateAnimation = ObjectAnimator.OfInt(_rotateDrawable, "level", new[]{0});
            _rotateAnimation.SetDuration(200);
            _rotateAnimation.SetInterpolator(new AccelerateDecelerateInterpolator());
        }

        #endregion

        #region Binding

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<ExpandableInfoView, ExpandableInfoViewModel> set)
        {
            set.Bind(_label).To(vm => vm.ToggleItemLabel);
            // A tap anywhere on this view runs the command, not only a tap on the label.
            set.Bind().For("Click").To(vm => vm.ExpandCollapsCommand);
            set.Bind().For(t => t.IconName).To(vm => vm.CurrentIcon.IconName);
            set.Bind().For(t => t.IconColor).To(vm => vm.CurrentIcon.CurrentColor);
            // Setting this through the binding starts AnimateArrow, so a view model that starts
            // out expanded animates the arrow from 0° to 90°.
            set.Bind().For(t => t.IsExpanded).To(vm => vm.IsExpanded);
        }

        void UpdateDrawable()
        {
            // IconName and IconColor are bound separately, so a colour that arrives before any
            // name does nothing here.
            if (IconName == null) { return; }

            var resourceDrawableId = DrawableHelper.GetDrawableId(IconName);
            using (Drawable drawable = ResourcesCompat.GetDrawable(Resources, resourceDrawableId, null))
            {
                // Tint drawable
                TintHelper.TintDrawable(drawable, IconColor.ToDroidColor());

                // Bind to rotate drawable
                _rotateDrawable.Drawable = drawable;

                // Set drawable on label
                _label.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, _rotateDrawable, null);
            }
        }

        #endregion

        #region Properties

        public string IconName
        {
            get => _iconName;
            set => this.SetProperty(ref _iconName, value, _ => UpdateDrawable());
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.SetProperty(ref _isExpanded, value, _ => AnimateArrow());
        }

        public GNColor IconColor
        {
            get => _iconColor;
            // A changed colour or a changed IconName reloads and retints the icon.
            set => this.SetProperty(ref _iconColor, value, _ => UpdateDrawable());
        }

        #endregion

        #region Animation

        /// <summary>
        /// Do the rotation step-up/step-down animations.
        /// </summary>
        void AnimateArrow()
        {
            // Cancel stops any running turn. With only an end value set, the next run starts from
            // the drawable's current level, so a quick reversal turns back from where the arrow
            // is.
            _rotateAnimation.Cancel();

            // A level of 10000 reaches ToDegrees. Expanding animates the level from 0 to 10000 (0°
            // to 90°) over 200 ms.
            int endValue = _isExpanded ? 10000 : 0;
            _rotateAnimation.SetIntValues(endValue);
            _rotateAnimation.Start();
        }

        #endregion
    }
}
