/*
 * Shows a home notification as a rounded dialog with a small triangle arrow centred above it,
 * bound to a HomeNotificationViewModel. Initialize inflates the dialog, hides its close button and
 * sets the button template. It then adds the arrow and gives both the same elevation.
 * OnPrepareControl binds title, message, the single button and the colours. OnMeasure adds the
 * arrow's height to the measured height, and OnLayout moves the dialog below the arrow.
 * DialogBackgroundColor and ButtonViewModel exist as binding targets: their setters do the work
 * and their getters return fixed values.
 */
using System.Collections.ObjectModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.Design.Widget;
using Gandalf.ViewModels.Common;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using Gandalf.Droid.Extensions;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.TalriVia;

namespace Gandalf.Droid.Areas.Home.Notification
{
    public class NotificationView : FrameLayoutBase<NotificationView, HomeNotificationViewModel>
    {
        #region Lifetimes

        private View _dialog;
        private LabelControl _title;
        private LabelControl _message;
        private HorizontalEqualLayout _buttonsContainer;
        private ImageView _topArrow;

        public NotificationView(Context context) : base(context)
        {
            Initialize();
        }

        public NotificationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public NotificationView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Inflated without a parent and then added by hand, so FrameLayout params are set on
            // it explicitly on the next line.
            _dialog = this.BindingInflate(Resource.Layout.home_notification, null);
            AddView(_dialog);
            _dialog.AddFrameLayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

            // These lookups search this view's subtree, so they only find the inflated controls
            // after the AddView above.
            _title = FindViewById<LabelControl>(Resource.Id.homeNotificationTitle);
            _message = FindViewById<LabelControl>(Resource.Id.homeNotificationMessage);
            _buttonsContainer = FindViewById<HorizontalEqualLayout>(Resource.Id.homeNotificationButtarContainer);
            var closeButton = FindViewById<ImageView>(Resource.Id.homeNotificationCloseButton);
            // The close button is hidden in every case; no code here shows it again.
            closeButton.Visibility = ViewStates.Gone;
            // Layout inflated for each button item placed in the container.
            _buttonsContainer.ItemTemplateId = Resource.Layout.home_notification_button;

            _topArrow = this.InitAndAdd<ImageView>();
            // -2 is WrapContent in both directions, so the arrow keeps its drawable's size.
            _topArrow.AddFrameLayoutParams(-2, -2).AppendGravity(GravityFlags.CenterHorizontal);
            _topArrow.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.smallTriangle));

            _dialog.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.roundedBackground);
            // Clips the dialog's content to the outline of its rounded background.
            _dialog.ClipToOutline = true;
            _topArrow.Elevation = _dialog.Elevation = Context.GetPxValue(12);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<NotificationView, HomeNotificationViewModel> set)
        {
            set.Bind(_title).To(vm => vm.TitleLabel);
            set.Bind(_message).To(vm => vm.MessageLabel);
            set.Bind(this).For(v => v.ButtonViewModel).To(vm => vm.ButtonModel);
            set.Bind(this).For(v => v.DialogBackgroundColor).To(vm => (object)vm.BackgroundColor);
            set.Bind(_buttonsContainer).For("BackgroundColor").To(vm => (object)vm.ButtonBackgroundColor);
            // The arrow tint is read once from the current BackgroundColor rather than bound, so
            // it keeps the colour present at preparation.
            _topArrow.SetColorFilter(ViewModel.BackgroundColor.ToDroidColor(), PorterDuff.Mode.SrcAtop);
        }

        #endregion

        #region Layout bindings
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Example: if the base measures 300 px and the arrow is 24 px tall, this view reports
            // 324 px.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            var width = MeasuredWidth;
            var height = MeasuredHeight + _topArrow.MeasuredHeight;
            SetMeasuredDimension(width, height);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            // Continuing the example, the dialog spans from 24 to 324, which is its own 300 px
            // below the arrow.
            _dialog.Layout(0, _topArrow.Bottom, MeasuredWidth, MeasuredHeight);
        }
        #endregion

        #region Properties

        public Color DialogBackgroundColor
        {
            // Tints the rounded drawable and keeps its shape.
            set { _dialog.Background.SetColorFilter(value, PorterDuff.Mode.SrcAtop); }
            get { return Color.Blue; }
        }

        public ButtonViewModel ButtonViewModel
        {
            // Each new value replaces the whole source with a one-item collection, so the
            // container shows one button at most.
            set { _buttonsContainer.ItemsSource = new ObservableCollection<ButtonViewModel> { value }; }
            get { return null; }
        }

        #endregion
    }
}
