/*
 * A ViewGroup that lays its children side by side in equal-width columns and takes its height from
 * the tallest child. It draws a vertical line between each pair of neighbours. Children come from
 * an adapter: DataSetChanged is forwarded to UpdateDataSetFromChange, removed children have their
 * bindings cleared, and ItemClick runs through OnItemClick. Measuring, layout and drawing each
 * divide the width by the child count in the same way.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Areas.Home.TopCarousel;
using Gandalf.Droid.Shared.Factories;
using MvvmCross.Binding;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Gandalf.Droid.Shared.TalriVia
{
	[Register("gandalf.droid.shared.talrivia.HorizontalEqualLayout")]
	public class HorizontalEqualLayout : ViewGroup, IMvxWithChangeAdapter
	{
		readonly Paint DividerPaint = new Paint();

		/// <summary>
		/// Both short constructors chain to the adapter constructor with a PureViewAdapter over a
		/// new binding context, which needs the Context to implement IMvxLayoutInflaterHolder.
		/// </summary>
		public HorizontalEqualLayout(Context context) : this(context, null, new PureViewAdapter(context, new MvxAndroidBindingContext(context, (IMvxLayoutInflaterHolder)context)))
		{
			PaintFactory.SetupBorderPaint(DividerPaint, 1);
		}

		public HorizontalEqualLayout(Context context, IAttributeSet attrs) : this(context, attrs, new PureViewAdapter(context, new MvxAndroidBindingContext(context, (IMvxLayoutInflaterHolder)context)))
		{
			PaintFactory.SetupBorderPaint(DividerPaint, 1);
		}

		public HorizontalEqualLayout(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter) : base(context, attrs)
		{
			// The template is applied only when an adapter is given; the short constructors always
			// supply one.
			var templateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);

			if (adapter != null)
			{
				Adapter = adapter;
				Adapter.ItemTemplateId = templateId;
			}

			ChildViewRemoved += OnChildViewRemoved;

			PaintFactory.SetupBorderPaint(DividerPaint, 1);

			// ViewGroups skip OnDraw by default; this enables it. The shorter
			// constructors chain here, while the JNI one never calls it.
			SetWillNotDraw(false);
		}

		protected HorizontalEqualLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			// The JNI constructor sets up the divider paint but no adapter, so Adapter stays null
			// until assigned.
			PaintFactory.SetupBorderPaint(DividerPaint, 1);
		}


		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var width = MeasureSpec.GetSize(widthMeasureSpec);
			var height = MeasureSpec.GetSize(heightMeasureSpec);
			var tmpHeight = 0;

			if (ChildCount > 0)
			{
				// This is integer division: 301 px over 3 children gives 100 px columns and leaves
				// 1 px unused at the right. Each child is measured at exactly that width.
				var childWidth = width / ChildCount;
				for (int i = 0; i < ChildCount; i++)
				{
					View child = GetChildAt(i);

					// MATCH_PARENT gets an exact spec of the parent height, WRAP_CONTENT an
					// unspecified one, and any fixed size an exact spec of that size.
					MeasureSpecMode mode = MeasureSpecMode.AtMost;

					if (child.LayoutParameters.Height == ViewGroup.LayoutParams.MatchParent)
					{
						mode = MeasureSpecMode.Exactly;
					}
					else if (child.LayoutParameters.Height == ViewGroup.LayoutParams.WrapContent)
					{
						mode = MeasureSpecMode.Unspecified;
					}
					else
					{
						mode = MeasureSpecMode.Exactly;
						// This overwrites height for the rest of the loop, so later MATCH_PARENT
						// or WRAP_CONTENT children receive this child's fixed size as their spec
						// size.
						height = child.LayoutParameters.Height;
					}

					child.Measure(MeasureSpec.MakeMeasureSpec(childWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, mode));
					// The layout's height comes from the tallest child; with no
					// children it is 0.
					tmpHeight = Math.Max(tmpHeight, child.MeasuredHeight);
				}


			}

			// The width is the spec size, whatever its mode.
			SetMeasuredDimension(width, tmpHeight);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			if (ChildCount == 0)
			{
				return;
			}
			// Positions are relative to this view, with columns starting at x = 0 and filling the
			// measured height, so the l, t, r, b arguments play no part.
			int childWidth = this.MeasuredWidth / ChildCount;

			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				child.Layout(childWidth * i, 0, childWidth * i + childWidth, this.MeasuredHeight);
			}
		}

		protected override void DispatchDraw(Android.Graphics.Canvas canvas)
		{
			// Dividers are drawn after the children so they lie on top. For example, with 3
			// children and width 300, the lines fall at x = 100 and x = 200 and span the full
			// height.
			base.DispatchDraw(canvas);

			if (ChildCount > 1)
			{
				for (int i = 0; i < ChildCount - 1; i++)
				{
					int childWidth = this.MeasuredWidth / ChildCount;
					// DividerColor is applied on every draw, so a change shows at the next redraw.
					DividerPaint.Color = DividerColor;
					canvas.DrawLine(childWidth * i + childWidth, 0, childWidth * i + childWidth, this.MeasuredHeight, DividerPaint);
				}
			}
		}

		IMvxAdapterWithChangedEvent _adapter;

		public void AdapterOnDataSetChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
		{
			this.UpdateDataSetFromChange(sender, eventArgs);
		}

		protected void OnChildViewRemoved(object sender, ChildViewRemovedEventArgs childViewRemovedEventArgs)
		{
			if (childViewRemovedEventArgs.Child is IMvxBindingContextOwner owner)
				owner.ClearAllBindings();
		}

		public IMvxAdapterWithChangedEvent Adapter
		{
			get => _adapter;

			set
			{
				var oldAdapter = _adapter;
				// Assigning the same adapter again is a no-op and does not re-subscribe.
				if (oldAdapter == value)
					return;

				// Remove old event
				if (oldAdapter != null)
				{
					oldAdapter.DataSetChanged -= AdapterOnDataSetChanged;

					if (value != null)
					{
						// The replacement adapter inherits the old adapter's items and template.
						value.ItemsSource = oldAdapter.ItemsSource;
						value.ItemTemplateId = oldAdapter.ItemTemplateId;
					}
				}

				_adapter = value;


				// Add new event        
				if (_adapter != null)
				{
					_adapter.DataSetChanged += AdapterOnDataSetChanged;
				}

				if (_adapter == null)
				{
					MvxBindingTrace.Warning("Setting Adapter to null is not recommended - you may lose ItemsSource binding when doing this");
				}
			}
		}

		public ICommand ItemClick { get; set; }

		public void OnItemClick(object item)
		{
			// The click is ignored when no command is set or CanExecute returns false.
			if (ItemClick == null || !ItemClick.CanExecute(item)) return;

			ItemClick.Execute(item);
		}

		[MvxSetToNullAfterBinding]
		public IEnumerable ItemsSource
		{
			get => Adapter.ItemsSource;
			set => Adapter.ItemsSource = value;
		}

		public int ItemTemplateId
		{
			get => Adapter.ItemTemplateId;
			set => Adapter.ItemTemplateId = value;
		}

		public bool ShowDividers { get; set; }
		public Android.Graphics.Color DividerColor { get; set; }
	}
}
