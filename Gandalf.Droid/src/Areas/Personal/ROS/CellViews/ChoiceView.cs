/*
 * Shows one selectable choice row: an icon followed by a label in a horizontal linear layout at
 * least 50dp tall. Binding waits until a view model is attached; then Text and Icon are wired and
 * margins are worked out from the view model's indentation level. Tapping anywhere on the row
 * flips the view model's IsSelected.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Orientation = Android.Widget.Orientation;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
	public class ChoiceView : BindableLinearLayout<ChoicePageElementViewModel>
	{
		private LabelControl _text;
		private ImageControl _icon;

		private int _iconMargin;
		private int _iconToTextMargin;
		private int _height;

		public ChoiceView(Context context) : base(context) {
			Initialize();
		}

		private void Initialize()
		{
			// Dip values are scaled by screen density and truncated to whole pixels; at density
			// 1.5 this gives a 15px icon margin and a 12px icon-to-text gap.
			_iconMargin = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Context.Resources.DisplayMetrics);
			_iconToTextMargin = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 8, Context.Resources.DisplayMetrics);
			_height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 50, Context.Resources.DisplayMetrics);
			Orientation = Orientation.Horizontal;
			SetMinimumHeight(_height);

			_icon = new ImageControl(Context);
			Click += ToggleSelectedState;
			// The icon is added before the label, so in horizontal orientation it sits on the
			// left.
			AddView(_icon);

			_text = new LabelControl(Context);
			AddView(_text);
			
			BindView();
		}
		
		private void BindView()
		{
			BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);
			this.DelayBind(() =>
			{
				var set = this.CreateBindingSet<ChoiceView, ChoicePageElementViewModel>();
				set.Bind(_text).To(vm => vm.Text);
				set.Bind(_icon).To(vm => vm.Icon);
				set.Apply();
				// Layout runs inside the delayed binding because it reads IndentationLevel from
				// the attached view model.
				SetupLayouts();
			});
		}

		private void SetupLayouts()
		{
			// Each indentation level adds three times the base margin; a 20px base at level 2
			// becomes 20 + 20*3*2 = 140px.
			if(ViewModel != null && ViewModel.IndentationLevel > 0)
			{
				_iconMargin += (int) (_iconMargin * 3 * ViewModel.IndentationLevel);
			}

			_icon
				.AddLinearLayoutParams()
				.AppendGravity(GravityFlags.CenterVertical)
				.SetMargins(_iconMargin, 0, 0, 0);

			_text
				.AddLinearLayoutParams()
				.AppendGravity(GravityFlags.CenterVertical)
				.SetMargins(_iconToTextMargin, Context.GetPxValue(4), Context.GetPxValue(4), Context.GetPxValue(4));
		}

		private void ToggleSelectedState(object sender, EventArgs e)
		{
			ViewModel.IsSelected = !ViewModel.IsSelected;
		}
	}
}
