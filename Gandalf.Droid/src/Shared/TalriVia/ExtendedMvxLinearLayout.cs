/*
 * A LinearLayout whose children come from an adapter. The adapter's DataSetChanged event is
 * forwarded to UpdateDataSetFromChange, ItemsSource and ItemTemplateId pass straight through to
 * the adapter, and OnItemClick runs the ItemClick command. Only the three-argument constructor
 * sets an adapter and subscribes to child removal. With the other constructors, Adapter must be
 * assigned before ItemsSource or ItemTemplateId is used, or those throw NullReferenceException.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using MvvmCross.Binding;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.TalriVia
{
	[Register("gandalf.droid.shared.talrivia.ExtendedMvxLinearLayout")]
	public class ExtendedMvxLinearLayout : LinearLayout, IMvxWithChangeAdapter
	{
		protected ExtendedMvxLinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public ExtendedMvxLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ExtendedMvxLinearLayout(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter) : base(context, attrs)
		{
			// The item template is read from the layout attributes and applied only when an
			// adapter is given.
			var templateId =
				MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);

			if (adapter != null)
			{
				Adapter = adapter;
				Adapter.ItemTemplateId = templateId;
			}

			ChildViewRemoved += OnChildViewRemoved;
		}

		IMvxAdapterWithChangedEvent _adapter;

		public void AdapterOnDataSetChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
		{
			this.UpdateDataSetFromChange(sender, eventArgs);
		}

		protected void OnChildViewRemoved(object sender, ChildViewRemovedEventArgs childViewRemovedEventArgs)
		{
			// A removed child that owns a binding context has its bindings cleared as it leaves
			// the layout.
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
						// The new adapter inherits the old one's items and template, so swapping
						// adapters keeps the content.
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
			// A missing command, or a CanExecute of false, makes the click a no-op.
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
	}
}
