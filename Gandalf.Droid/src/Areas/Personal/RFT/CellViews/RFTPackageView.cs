/*
 * Renders one update-or-request card as a relative layout whose child views are bound to an
 * UpdateAndRequestPageElementViewModel, with a delete button placed at the card's left edge. The
 * bound CardDeleteState property drives the delete area. Setting it shows or hides the delete
 * button, divider and hider views, and in Drag or Expanded it also requests a layout. OnMeasure
 * then resizes the white hider over the delete label (Drag) or widens the measured width by that
 * label's width (Expanded). The border stroke and corner radius come from the view model inside
 * the delayed binding, so the card has no visible border until a view model is attached.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.Transitions;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.UpdatesAndRequests;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.WeakSubscription;
using Common;
using System;
using static Android.Content.Res.ColorStateList;
using static Android.Views.View.MeasureSpec;
using static Android.Views.ViewGroup;
using static Android.Widget.RelativeLayout;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

namespace Gandalf.Droid.Areas.Personal.RFT.CellViews
{
    public class RFTPackageView : GNRelativeLayout<UpdateAndRequestPageElementViewModel>
	{
		ImageControl Icon;
		LabelControl Title;
		LabelControl StatusText;
		LabelControl TimeStamp;
		DialogButtonControl Button;
		GradientDrawable RoundBorderDrawable;
		ButtonControl _deleteButton;
		/// <summary>
		/// White cover view, right-aligned with the delete button. In Drag it is as wide as the
		/// delete label so it hides the label, and in Expanded its width is 0 so the label shows.
		/// </summary>
		View _hideDeletButton;
		View _deleteDivider;

		/// <summary>
		/// Both margins hold the same value, 10 converted by GetPxValue, so changing it moves the
		/// icon, title, status, time stamp and button padding together.
		/// </summary>
		int _leftRightMargin;
		int _topBottomMargin;

		/// <summary>
		/// Last state set through CardDeleteState. OnMeasure reads it to choose the Drag or
		/// Expanded pass, and Normal leaves the base measurement as it is.
		/// </summary>
		UpdateAndRequestCardDeleteState _cardDeleteState;

		public RFTPackageView(Context context) : base(context)
		{
			Initialize();
		}

		void Initialize()
		{
			// -1 is MatchParent and -2 is WrapContent, so the card fills its parent's width and
			// wraps its height. SetupLayouts uses the same pair for every child.
			this.AddRelativeLayoutParams(-1, -2);
			_deleteButton = this.InitAndAdd<ButtonControl>(Resource.Id.deleteButton);
			_hideDeletButton = this.InitAndAdd<View>(Resource.Id.delete_Hider);
			_deleteDivider = this.InitAndAdd<View>(Resource.Id.divider);
			_deleteDivider.SetBackgroundColor(SharedThemeManager.DarkTheme.Background.ToDroidColor());
			_hideDeletButton.SetBackgroundColor(Color.White);

			Icon = this.InitAndAdd<ImageControl>(Resource.Id.icon);
			Title = this.InitAndAdd<LabelControl>(Resource.Id.title);
			StatusText = this.InitAndAdd<LabelControl>(Resource.Id.statusText);
			TimeStamp = this.InitAndAdd<LabelControl>(Resource.Id.timeStamp);
			Button = this.InitAndAdd<DialogButtonControl>(Resource.Id.button);

			_leftRightMargin = Context.GetPxValue(10);
			_topBottomMargin = _leftRightMargin;

			Icon.SetPadding(0, _topBottomMargin, 0, 0);
			Title.SetPadding(_leftRightMargin, _topBottomMargin, 0, 0);
			StatusText.SetPadding(_leftRightMargin, 0, 0, 0);
			// The time stamp gets its own bottom padding of 12 converted units instead of the
			// shared margin, giving the last text row its gap above the card's bottom edge.
			TimeStamp.SetPadding(_leftRightMargin, 0, 0, Context.GetPxValue(12));
			Button.SetPadding(0, 0, _topBottomMargin, _topBottomMargin);

			RoundBorderDrawable = new GradientDrawable();

			RoundBorderDrawable.SetShape(ShapeType.Rectangle);
			// The gradient drawable is the background, and clipping to its outline plus clipping
			// children keeps every child inside the card's shape once SetupBindings gives it a
			// corner radius.
			Background = RoundBorderDrawable;
			ClipToOutline = true;
			SetClipChildren(true);
			// Layout rules refer to sibling ids, so they can only be set after all children above
			// have been created.
			SetupLayouts();
			SetupBindings();
		}
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
			// The normal pass runs first so MeasuredWidth and MeasuredHeight hold the card's size
			// before a Drag or Expanded helper adjusts the hider and measures again.
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            if (_cardDeleteState == UpdateAndRequestCardDeleteState.Drag)
            {
				ReflectShrinkLayout(widthMeasureSpec, heightMeasureSpec);
                
			}
			else if (_cardDeleteState == UpdateAndRequestCardDeleteState.Expanded)
            {
				ReflectExpandedLayout(widthMeasureSpec, heightMeasureSpec);
			}
        }

        private void ReflectShrinkLayout(int widthMeasureSpec, int heightMeasureSpec)
        {
			// Animates the size and position changes that the measure below causes.
			TransitionManager.BeginDelayedTransition(this);
			var hideDeletButtonLayoutParams = _hideDeletButton.LayoutParameters;
			hideDeletButtonLayoutParams.Width = _deleteButton.Label.MeasuredWidth;
			// Falls back to 1 when no view model is bound. For example, a 200 px card with a 2 px
			// border gives a 196 px hider, keeping it inside the top and bottom stroke.
			var borderWidth = ViewModel != null ? Context.GetPxValue(ViewModel.BorderWidth) : Context.GetPxValue(1);
			hideDeletButtonLayoutParams.Height = MeasuredHeight - borderWidth * 2;
			_hideDeletButton.LayoutParameters = hideDeletButtonLayoutParams;
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}
        private void ReflectExpandedLayout(int widthMeasureSpec, int heightMeasureSpec)
        {
			TransitionManager.BeginDelayedTransition(this);
			// Widens the card by the delete label's width while keeping the incoming spec mode.
			// For example, a 1000 px card with a 240 px label is remeasured at 1240 px.
			int widht = MakeMeasureSpec(MeasuredWidth + _deleteButton.Label.MeasuredWidth,
				 GetMode(widthMeasureSpec));
			var hideDeletButtonLayoutParams = _hideDeletButton.LayoutParameters;
			// Width 0 uncovers the delete label.
			hideDeletButtonLayoutParams.Width = 0;
			_hideDeletButton.LayoutParameters = hideDeletButtonLayoutParams;
			base.OnMeasure(widht, heightMeasureSpec);
		}

        void SetupLayouts()
		{
			// The delete button spans from the title's top to the action button's bottom. The
			// hider is right-aligned with it, and the 1-unit divider starts at the hider's left
			// edge, so text placed RightOf the divider shifts as the hider width changes.
			_deleteButton.AddRelativeLayoutParams(-2, -2)
			.AppendRule(LayoutRules.CenterVertical)
			.AppendRule(LayoutRules.AlignTop, Title.Id)
			.AppendRule(LayoutRules.AlignBottom, Button.Id);

			_hideDeletButton.AddRelativeLayoutParams(-1, -2)
			.AppendRule(LayoutRules.CenterVertical)
			.AppendRule(LayoutRules.AlignRight, _deleteButton.Id);

			_deleteDivider.AddRelativeLayoutParams(Context.GetPxValue(1), -2)
				.AppendRule(LayoutRules.AlignLeft, _hideDeletButton.Id)
				.AppendRule(LayoutRules.AlignTop, _deleteButton.Id)
				.AppendRule(LayoutRules.AlignBottom, _deleteButton.Id);

			Title.AddRelativeLayoutParams(-1, -2)
				 .AppendRule(LayoutRules.LeftOf, Icon.Id)
				 .AppendRule(LayoutRules.RightOf, _deleteDivider.Id);

			StatusText.AddRelativeLayoutParams(-1, -2)
				 .AppendRule(LayoutRules.Below, Title.Id)
				 .AppendRule(LayoutRules.LeftOf, Icon.Id)
				 .AppendRule(LayoutRules.RightOf, _deleteDivider.Id);

			TimeStamp.AddRelativeLayoutParams(-2, -2)
				 .AppendRule(LayoutRules.Below, StatusText.Id)
				 .AppendRule(LayoutRules.RightOf, _deleteDivider.Id);

			// The icon sits at the parent's end, and its left and right edges are tied to the
			// action button, so it takes the button's width.
			Icon.AddRelativeLayoutParams(-2, -2)
				 .AppendRule(LayoutRules.AlignParentEnd)
				 .AppendRule(LayoutRules.AlignLeft, Button.Id)
				 .AppendRule(LayoutRules.AlignRight, Button.Id);

			Button.AddRelativeLayoutParams(-2, -2)
				 .AppendRule(LayoutRules.AlignParentEnd)
				 .AppendRule(LayoutRules.AlignBottom, TimeStamp.Id);
		}

		void SetupBindings()
		{
			// The block runs once a binding context is available, which is why ViewModel is read
			// directly inside it.
			this.DelayBind(() =>
			{
				var set = this.CreateBindingSet<RFTPackageView, UpdateAndRequestPageElementViewModel>();
				set.Bind(Icon)
				   .To(vm => vm.Icon);
				set.Bind(Title)
				   .To(vm => vm.Title);
				set.Bind(StatusText)
				   .To(vm => vm.StatusText);
				set.Bind(TimeStamp)
				   .To(vm => vm.TimestampText);
				set.Bind(Button)
				   .To(vm => vm.Action);
				set.Bind(_deleteButton)
				   .To(vm => vm.DeleteButton);

				// An empty Bind targets this view itself, so every change to the view model's
				// CardDeleteState runs the setter and UpdateDeletButtonState.
				set.Bind()
				   .For(v => v.CardDeleteState)
				   .To(vm => vm.CardDeleteState);

				// Stroke and radius are read once here, so later changes to BorderWidth,
				// ActiveBorderColor or CornerRadius are not applied to the drawable.
				RoundBorderDrawable.SetStroke(ContextExtensions.GetPxValue(Context, ViewModel.BorderWidth), ViewModel.ActiveBorderColor.ToDroidColor());
				RoundBorderDrawable.SetCornerRadius(ContextExtensions.GetPxValue(Context, ViewModel.CornerRadius));
				set.Apply();

				Title.SetSingleLine(true);
				Title.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
				StatusText.SetSingleLine(true);
				StatusText.Ellipsize = Android.Text.TextUtils.TruncateAt.End;

				// Doubles the icon's right padding. For example, a right padding of 8 gives 16 on
				// both sides of the icon and 32 to the right of the label.
				var pading = _deleteButton.Icon.PaddingRight * 2;
				_deleteButton.Icon.SetPadding(pading, _deleteButton.Icon.PaddingTop, pading, _deleteButton.Icon.PaddingBottom);
				_deleteButton.Label.SetPadding(0, _deleteButton.Label.PaddingTop, pading * 2, _deleteButton.Label.PaddingBottom);
			});
		}



		/// <summary>
		/// Normal uses Gone, so the three delete views take no layout space. Drag and Expanded show
		/// them and request a layout so OnMeasure runs with the new state, and any other value
		/// leaves visibility unchanged.
		/// </summary>
		void UpdateDeletButtonState(UpdateAndRequestCardDeleteState newCardDeleteState)
        {		
			if (newCardDeleteState == UpdateAndRequestCardDeleteState.Normal)
            {
				_deleteButton.Visibility = Android.Views.ViewStates.Gone;
				_deleteDivider.Visibility = Android.Views.ViewStates.Gone;
				_hideDeletButton.Visibility = Android.Views.ViewStates.Gone;
			}
			else if (newCardDeleteState == UpdateAndRequestCardDeleteState.Drag)
            {
				_deleteButton.Visibility = Android.Views.ViewStates.Visible;
				_deleteDivider.Visibility = Android.Views.ViewStates.Visible;
				_hideDeletButton.Visibility = Android.Views.ViewStates.Visible;
				RequestLayout();
			}
			else if (newCardDeleteState == UpdateAndRequestCardDeleteState.Expanded)
            {
				_deleteButton.Visibility = Android.Views.ViewStates.Visible;
				_deleteDivider.Visibility = Android.Views.ViewStates.Visible;
				_hideDeletButton.Visibility = Android.Views.ViewStates.Visible;
				RequestLayout();
			}
        }
		/// <summary>
		/// Binding target for the view model's CardDeleteState. The field is stored before the
		/// views are updated, so the requested layout reads the new value.
		/// </summary>
		public UpdateAndRequestCardDeleteState CardDeleteState
		{
			get => _cardDeleteState;
			set
			{
				_cardDeleteState = value;
				UpdateDeletButtonState(_cardDeleteState);
			}
		}


	}

}
