/*
 * Extends the support ViewPager with MvvmCross binding. The adapter builds the pages from
 * ItemsSource, using the item template read from the layout attributes. The pager exposes
 * ItemsSource, ItemTemplateId, ItemPageSelected and SelectedIndex as bindable members. ItemsSource
 * and ItemTemplateId go straight to Adapter, so they require the adapter to be an
 * MvxBindablePagerAdapter.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.TalriVia.ViewPager
{
    /// <summary>
    /// A view pager whose pages are built from ItemsSource with the item template of the layout
    /// (or ItemTemplateId). Selecting a page runs ItemPageSelected with that page's item, and
    /// SelectedIndex follows the current page both ways.
    /// </summary>
    [Register("gandalf.droid.shared.talrivia.viewpager.BindableViewPager")]
    public class BindableViewPager : Android.Support.V4.View.ViewPager
    {
        public BindableViewPager(Context context) : this(context, null)
        {
        }

        /// <summary>
        /// The constructor used when a layout is inflated; it makes an adapter tied to the current
        /// binding context.
        /// </summary>
        public BindableViewPager(Context context, IAttributeSet attrs)
            : this(context, attrs, new MvxBindablePagerAdapter(context, MvxAndroidBindingContextHelpers.Current()))
        {
        }

        public BindableViewPager(Context context, IAttributeSet attrs, MvxBindablePagerAdapter adapter) : base(context, attrs)
        {
            // With a null adapter the pager gets none, and the template id from attrs is not read.
            if (adapter != null)
            {
                adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
                base.Adapter = adapter;
            }

            // On each page change the command runs first, then SelectedIndexChanged lets a binding
            // on SelectedIndex read the new CurrentItem.
            PageSelected += (sender, e) =>
            {
                ExecuteCommandOnItem(ItemPageSelected, e.Position);
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public new MvxBindablePagerAdapter Adapter
        {
            get => base.Adapter as MvxBindablePagerAdapter;
            set => base.Adapter = value;
        }

        /// <summary>
        /// MvvmCross sets this target to null when the binding is removed, which releases the items
        /// collection.
        /// </summary>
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

        public ICommand ItemPageSelected { get; set; }

        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get => CurrentItem;
            set
            {
                // Example with 3 pages: -1, 3 or the current index do nothing, while 2 scrolls
                // smoothly to the last page; that change raises PageSelected, so the command runs
                // as well.
                if (value != CurrentItem && value >= 0 && value < (Adapter?.Count ?? 0))
                {
                    SetCurrentItem(value, true);
                }
            }
        }

        /// <summary>
        /// Runs the command with the item shown at position, when it accepts it.
        /// </summary>
        protected void ExecuteCommandOnItem(ICommand command, int position)
        {
            if (command == null)
            {
                return;
            }

            // A missing adapter or a null item skips the command, as does CanExecute returning
            // false.
            var item = Adapter?.GetRawItem(position);
            if (item == null || !command.CanExecute(item))
            {
                return;
            }

            command.Execute(item);
        }
    }
}
