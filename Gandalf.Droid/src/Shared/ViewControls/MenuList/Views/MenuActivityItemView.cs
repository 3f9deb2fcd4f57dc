/*
 * Builds a menu row that shows a text label with a tinted, animated spinner at its end, bound to
 * an activity menu item view model. The constructors create both child views, lay them out and
 * start the spinner. After inflation, a delayed binding sets the label from the model's text and
 * routes the model's active flag through the AnimateSpinner property to show or hide the spinner.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.MenuList.Views
{
	/// <summary>
	/// The Java-side name lets Android layout XML refer to this view.
	/// </summary>
	[Register("gandalf.droid.shared.viewcontrols.menulist.views.MenuActivityItemView")]
	public class MenuActivityItemView : BaseMenuItemView<ActivityMenuItemViewModel>
	{
		private LabelControl _label;
		private ImageControl _spinner;

		#region Constructor

		public MenuActivityItemView(Context context) : base(context)
		{
			Initialize();
		}

		public MenuActivityItemView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public MenuActivityItemView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			_label = this.InitAndAdd<LabelControl>();
			// The spinner gets a fixed id so the label's LeftOf rule in SetupLayout can refer to
			// it, so SetupLayout has to run after this line.
			_spinner = this.InitAndAdd<ImageControl>(Resource.Id.spinner);

			_spinner.SetImageResource(Resource.Drawable.AnimationSpinner);
			_spinner.TintImage(SharedThemeManager.DarkTheme.Brand.ToDroidColor());

			SetupLayout();
			
			// The spinner starts visible and animating until a binding value turns it off.
			UpdateSpinnerAnimationState(true);
		}

		private void SetupLayout()
		{
			_label
				.AddRelativeLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
				.AppendRule(LayoutRules.CenterVertical)
				.AppendRule(LayoutRules.AlignParentStart)
				.AppendRule(LayoutRules.LeftOf, _spinner.Id)
				.AppendMargins(start: _firstViewLeftPadding, end: Context.GetPxValue(20));

			_spinner
				.AddRelativeLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
				.AppendRule(LayoutRules.CenterVertical)
				.AppendRule(LayoutRules.AlignParentEnd)
				.AppendMargins(end: Context.GetPxValue(20));
		}

		private void SetupColorStates()
		{
			var colorStateList = GetPressedColorStates();
			_label.SetTextColor(colorStateList);
		}

		#endregion

		#region Lifecycle

		protected override void OnFinishInflate()
		{
			base.OnFinishInflate();

			// DelayBind postpones these bindings until a data context is available.
			BindingContext.DelayBind(() =>
			{
				var set = this.CreateBindingSet<MenuActivityItemView, ActivityMenuItemViewModel>();
				set.Bind(_label).To(vm => vm.TextModel);
				// This binds to a property on the view itself, so each IsActive change calls the
				// AnimateSpinner setter.
				set.Bind().For(v => v.AnimateSpinner).To(vm => vm.IsActive);
				set.Apply();
			});
		}

		private void UpdateSpinnerAnimationState(bool animateSpinner)
		{
			// If the drawable is not an AnimationDrawable, the spinner's visibility stays
			// unchanged.
			if (!(_spinner.Drawable is AnimationDrawable animationDrawable))
			{
				return;
			}
			else if (animateSpinner)
			{
				_spinner.Visibility = ViewStates.Visible;
				animationDrawable.Start();
			}
			else
			{
				_spinner.Visibility = ViewStates.Gone;
				animationDrawable.Stop();
			}
		}

		#endregion

		public bool AnimateSpinner
		{
			get => false;
			set => UpdateSpinnerAnimationState(value);
		}
	}
}
