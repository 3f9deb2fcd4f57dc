/*
 * Lays out a yes/no question row, with the question text on the left and two columns at the right
 * end, each a label with an icon, for yes and for no. Children are created with styles, bound to
 * the view model once a data context arrives, and then given relative-layout rules that chain from
 * the right edge leftwards. After each layout pass the view checks whether the centred icons
 * overlap their labels and, if so, anchors them below the labels instead. Tapping either icon
 * writes true or false to SelectedAnswer.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
	public class YesNoView : GNRelativeLayout<YesNoPageElementViewModel>
	{
		private LabelControl _questionText;
		private LabelControl _yesText;
		private LabelControl _noText;
		private ImageControl _yesIcon;
		private ImageControl _noIcon;

		private int _labelMargin;
		private int _height;

		public YesNoView(Context context) : base(context)
		{
			Initialize();
		}

		public YesNoView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public YesNoView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			// A 15dp margin and a 65dp minimum height; at density 2 these become 30px and 130px.
			_labelMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 15, Context.Resources.DisplayMetrics);
			_height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 65, Context.Resources.DisplayMetrics);
			SetMinimumHeight(_height);

			_yesText = this.InitAndAdd<LabelControl>(Resource.Style.GN_Button);
			_noText = this.InitAndAdd<LabelControl>(Resource.Style.GN_Button_OC);
			_questionText = this.InitAndAdd<LabelControl>();
			_yesIcon = this.InitAndAdd<ImageControl>(Resource.Style.GN_Small_Picture_OC);
			// Both icons share one handler, which tells them apart by reference.
			_yesIcon.Click += SelectYesNo;
			_noIcon = this.InitAndAdd<ImageControl>(Resource.Style.GN_Small_Picture_Secondary_OC);
			_noIcon.Click += SelectYesNo;
			BindView();
		}
		
		private void BindView()
		{
			BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);
			this.DelayBind(() =>
			{
				var set = this.CreateBindingSet<YesNoView, YesNoPageElementViewModel>();
				set.Bind(_yesText).To(vm => vm.YesText);
				set.Bind(_yesText).For("GNVisible").To(vm => vm.ShowLabels);
				set.Bind(_noText).To(vm => vm.NoText);
				set.Bind(_noText).For("GNVisible").To(vm => vm.ShowLabels);
				set.Bind(_questionText).To(vm => vm.Text);
				set.Bind(_yesIcon).To(vm => vm.YesImage);
				set.Bind(_noIcon).To(vm => vm.NoImage);
				set.Apply();
				// Layout rules are applied after the bindings, inside the delayed callback.
				SetupLayouts();
			});
		}

		/// <summary>
		/// Rules chain right to left: the no label sits at the parent end, the yes label to its
		/// left, and the question to the left of the yes label. Each icon is aligned left and right
		/// to its label, so it spans that label's column.
		/// </summary>
		private void SetupLayouts()
		{
			_noText
				.AddRelativeLayoutParams()
				.AppendRule(LayoutRules.AlignParentEnd)
				.AppendMargins(_labelMargin, Context.GetPxValue(4), _labelMargin, 0);

			_yesText
				.AddRelativeLayoutParams()
				.AppendRule(LayoutRules.LeftOf, _noText.Id)
				.AppendMargins(0, Context.GetPxValue(4), 0, 0);
			
			_noIcon
				.AddRelativeLayoutParams()
				.AppendRule(LayoutRules.CenterVertical)
				.AppendRule(LayoutRules.AlignLeft, _noText.Id)
				.AppendRule(LayoutRules.AlignRight, _noText.Id)
				.AppendMargins(0, Context.GetPxValue(4), 0, 0);

			_yesIcon
				.AddRelativeLayoutParams()
				.AppendRule(LayoutRules.CenterVertical)
				.AppendRule(LayoutRules.AlignLeft, _yesText.Id)
				.AppendRule(LayoutRules.AlignRight, _yesText.Id)
				.AppendMargins(0, Context.GetPxValue(4), 0, 0);

			// MatchParent width alone would fill the row; the LeftOf rule is what stops the
			// question at the yes column.
			_questionText
				.AddRelativeLayoutParams(LayoutParams.MatchParent)
				.AppendRule(LayoutRules.CenterVertical)
				.AppendRule(LayoutRules.LeftOf, _yesText.Id)
				.AppendMargins(_labelMargin, _labelMargin, Context.GetPxValue(4), _labelMargin);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			// Centring can put an icon's top above its label's bottom when the row is short. For
			// example, a no label ending at 60px and a centred icon starting at 45px trips this
			// check, and both icons then switch to sit below their labels.
			if (_noIcon.Top < _noText.Bottom)
			{
				RelativeLayout.LayoutParams iconLp = _noIcon.LayoutParameters as RelativeLayout.LayoutParams;
				iconLp.RemoveRule(LayoutRules.CenterVertical);
				iconLp.AddRule(LayoutRules.Below, _noText.Id);
				// Assigning LayoutParameters requests a new layout; after it the icons sit below
				// the labels, so this check is false on later passes.
				_noIcon.LayoutParameters = iconLp;

				RelativeLayout.LayoutParams label2 = _yesIcon.LayoutParameters as RelativeLayout.LayoutParams;
				label2.RemoveRule(LayoutRules.CenterVertical);
				label2.AddRule(LayoutRules.Below, _yesText.Id);
				_yesIcon.LayoutParameters = label2;

				Invalidate();
			}
		}

		private void SelectYesNo(object sender, EventArgs e)
		{
			// Any other sender leaves SelectedAnswer unchanged.
			if (sender == _yesIcon)
				ViewModel.SelectedAnswer = true;
			else if (sender == _noIcon)
				ViewModel.SelectedAnswer = false;
		}
	}
}
