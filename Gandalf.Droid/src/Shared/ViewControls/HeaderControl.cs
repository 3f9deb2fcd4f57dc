/*
 * Draws an Android toolbar header that holds a single-line title, a demo-mode label above it, a
 * row of buttons built from a bound collection, and a border line along the bottom. Binding
 * supplies the colours, the title, the demo state and the button collection. Assigning ButtonList
 * replaces a weak change subscription and rebuilds one ButtonControl per item into ButtonViews, so
 * the two lists share indexes. Measuring fixes the header height first. Layout then places the
 * buttons by their alignment and fits the title between the widest button's width on both sides.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Factories;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.WeakSubscription;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Gandalf.Droid.Shared.ViewControls
{
	public class HeaderControl : ViewGroupBase<HeaderControl, HeaderViewModel>
	{
		protected LabelControl _title;
		protected DemoLabelView _demoLabel;

		private int _defaultHeight;
		private int _borderHeight;
		private ObservableCollection<ToolbarButtonViewModel> _buttonList;
		private MvxNotifyCollectionChangedEventSubscription _buttonListListener;

		/// <summary>
		/// Rebuilt from ButtonList on every collection change, so entry i is the view for
		/// ButtonList[i].
		/// </summary>
		public List<ButtonControl> ButtonViews { get; private set; }

		public HeaderControl(Context context) : base(context)
		{
			Initialize();
		}
		public HeaderControl(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}
		public HeaderControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		/// <summary>
		/// Header height is 55 and border thickness is 1, both passed through GetPxValue.
		/// SetWillNotDraw(false) is needed because a ViewGroup skips OnDraw by default, and without
		/// it the border would never appear.
		/// </summary>
		private void Initialize()
		{
			_defaultHeight = Context.GetPxValue(55);
			_borderHeight = Context.GetPxValue(1);
			
			_title = new LabelControl(this.Context);
			_title.SetIncludeFontPadding(false);
			_title.SetSingleLine(true);
			_title.Ellipsize = TextUtils.TruncateAt.End;

			AddView(_title);

			_demoLabel = new DemoLabelView(this.Context);
			AddView(_demoLabel);

			ButtonViews = new List<ButtonControl>();
			
			this.SetWillNotDraw(false);
		}
		protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<HeaderControl, HeaderViewModel> set)
		{
			set.Bind(this).For("BackgroundColor").To(vm => vm.FillColor);
			set.Bind(this).For(v => v.BorderColor).To(vm => vm.BorderColor);
			set.Bind(this).For(v => v.ButtonList).To(vm => vm.ButtonList);
			set.Bind(_title).To(s => s.Title);
			set.Bind(_demoLabel).To(s => s.DemoModeViewModel);

			// The demo label gets a fixed test identifier so UI tests can find it.
			_demoLabel.SetTestIdentifier(UITestIDs.HeaderDemoLabel);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);
			var heightMode = MeasureSpec.GetMode(heightMeasureSpec);
			
			// WrapContent wins over the spec mode and gives the default height. Under AtMost or
			// Exactly, a positive explicit height replaces the spec size. An Unspecified spec
			// falls back to the default.
			if (LayoutParameters.Height == ViewGroup.LayoutParams.WrapContent)
			{
				height = _defaultHeight;
			}
			else if (heightMode == MeasureSpecMode.AtMost || heightMode == MeasureSpecMode.Exactly)
			{
				if (LayoutParameters.Height > 0)
				{
					height = LayoutParameters.Height;
				}
			}
			else if (heightMode == MeasureSpecMode.Unspecified)
			{
				height = _defaultHeight;
			}

			_title.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
			_demoLabel.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));

			// The height is raised so the title can sit centred with the demo label above it. For
			// example, a title of 40 px and a label of 20 px force at least 100 px.
			if (height < _title.MeasuredHeight * 2 + _demoLabel.MeasuredHeight)
				height = _title.MeasuredHeight * 2 + _demoLabel.MeasuredHeight;

			foreach (var buttonControl in ButtonViews)
			{
				// Buttons are measured Exactly at the final header height, so each spans the
				// header from top to bottom.
				buttonControl.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
			}

			SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			LayoutButtons();

			//put the title in what remains
			if (ButtonViews != null && ButtonViews.Count > 0)
			{
				// Reserving the widest button's width on both sides keeps the title centred. For
				// example, at width 1000 with a widest button of 150, the title gets 150 to 850.
				int maxElementWidth = ButtonViews.Max(x => x.MeasuredWidth);

				int left = maxElementWidth;
				int right = MeasuredWidth - maxElementWidth;

				int top = MeasuredHeight / 2 - _title.MeasuredHeight / 2;
				int bottom = top + _title.MeasuredHeight;

				// The title was first measured against the full width, so it is remeasured AtMost
				// the remaining space and its end ellipsis truncates.
				_title.Measure(MeasureSpec.MakeMeasureSpec(right - left, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(_title.MeasuredHeight, MeasureSpecMode.Exactly));

				_title.Layout(left, top, right, bottom);
			}
			else
			{
				_title.LayoutCenter(this);
			}

			_demoLabel.LayoutCenter(this, _title, ViewExtensions.LayoutAlignment.Above);
		}

		private void LayoutButtons()
		{
			for (var i = 0; i < ButtonViews.Count; i++)
			{
				var buttonControl = ButtonViews[i];

				// Stops at the first index with no matching view model or a null view instead of
				// laying out the rest.
				if ((i >= ButtonList.Count) || (buttonControl == null))
				{
					return;
				}

				var alignment = ButtonList[i].HorizontalAlignment;

				// Splits the width into equal slots, and only Center and Stretch use them. For
				// example, at width 900 with 3 buttons, index 1 is centred at 300 + 150 = 450.
				int buttonWidth = MeasuredWidth / ViewModel.ButtonList.Count;
				int halfButtonWidth = buttonWidth / 2;

				// Left and Right buttons are pinned to the edges, so two with the same alignment
				// overlap.
				if (alignment == Alignment.Left)
				{
					buttonControl.Layout(0, 0, buttonControl.MeasuredWidth, MeasuredHeight);
				}
				else if (alignment == Alignment.Right)
				{
					buttonControl.Layout(MeasuredWidth - buttonControl.MeasuredWidth, 0, MeasuredWidth, MeasuredHeight);
				}
				else if (alignment == Alignment.Center || alignment == Alignment.Stretch)
				{
					int halfindex = buttonWidth * i + halfButtonWidth;
					int left = halfindex - buttonControl.MeasuredWidth / 2;
					int right = halfindex + buttonControl.MeasuredWidth / 2;
					buttonControl.Layout(left, 0, right, MeasuredHeight);

				}
			}
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			// The paint is set up and disposed on each draw and takes the current BorderColor.
			using (var BorderPaint = new Paint())
			{
				PaintFactory.SetupBorderPaint(BorderPaint, _borderHeight);
				BorderPaint.Color = BorderColor;
				canvas.DrawLine(0, Height, Width, Height, BorderPaint);
			}
		}

		/// <summary>
		/// The old subscription is disposed first so a replaced collection stops triggering
		/// rebuilds. The weak subscription does not keep this view alive. The buttons are rebuilt
		/// at once for the new collection.
		/// </summary>
		private void ConfigureBindingAndEvents(ObservableCollection<ToolbarButtonViewModel> buttonList)
		{
			if (_buttonListListener != null)
			{
				_buttonListListener.Dispose();
				_buttonListListener = null;
			}

			if (buttonList != null)
			{
				_buttonListListener = buttonList.WeakSubscribe(OnButtonsCollectionChanged);
			}

			BindButtonList();
		}

		/// <summary>
		/// Any kind of collection change, even a single move, triggers a full rebuild.
		/// </summary>
		private void OnButtonsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			BindButtonList();
		}

		/// <summary>
		/// Old views are removed before checking for null, so a null list leaves no buttons. Each
		/// new button gets its item as DataContext so it binds to that view model.
		/// </summary>
		private void BindButtonList()
		{
			RemoveButtons();

			if (ButtonList == null)
				return;

			for (var i = 0; i < ButtonList.Count; i++)
			{
				var buttonControl = new ButtonControl(Context);
				AddView(buttonControl);

				buttonControl.DataContext = ViewModel.ButtonList[i];
				buttonControl.HorizontalAlignment = ViewModel.ButtonList[i].HorizontalAlignment;

				ButtonViews.Add(buttonControl);
			}
		}

		/// <summary>
		/// Each view is detached and disposed before the list is cleared, so no stale views remain
		/// in the layout.
		/// </summary>
		private void RemoveButtons()
		{
			foreach (var buttonControl in ButtonViews)
			{
				RemoveView(buttonControl);
				buttonControl.Dispose();
			}
			ButtonViews.Clear();
		}

		public bool ContainsCloseButton()
		{
			// Returns true only when a list exists and at least one item has the Close button
			// type.
			return ButtonList != null && ButtonList.FirstOrDefault(x => x.ButtonType == ToolbarButtonType.Close) != null;
		}

		public ObservableCollection<ToolbarButtonViewModel> ButtonList
		{
			get { return _buttonList; }
			// SetProperty is given ConfigureBindingAndEvents as the callback that receives the new
			// collection.
			set { this.SetProperty(ref _buttonList, value, ConfigureBindingAndEvents, "ButtonList"); }
		}

		/// <summary>
		/// Read on each OnDraw for the border colour.
		/// </summary>
		public Color BorderColor { get; set; }
	}
}
