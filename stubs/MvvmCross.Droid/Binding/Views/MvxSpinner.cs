// Stand-in for MvvmCross 5.1 (not served): a spinner bound to a list of items.
using System;
using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using MvvmCross.Binding.Attributes;

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// Shows ItemsSource through its MvxAdapter. SelectedItem follows the selection both ways;
    /// each item selected runs HandleItemSelected with the item.
    /// </summary>
    public class MvxSpinner : Spinner
    {
        public MvxSpinner(Context context, IAttributeSet attrs)
            : this(context, attrs, new MvxAdapter(context))
        {
        }

        public MvxSpinner(Context context, IAttributeSet attrs, IMvxAdapter adapter)
            : base(context, attrs)
        {
            // This stub reads only the item template, while the library's spinner also reads a
            // drop-down item template (MvxDropDownItemTemplate) for its adapter's drop-down views.
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
            Adapter = adapter;
            ItemSelected += OnItemSelected;
        }

        protected MvxSpinner(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler SelectedItemChanged;

        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set => base.Adapter = value;
        }

        [MvxSetToNullAfterBinding]
        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public ICommand HandleItemSelected { get; set; }

        /// <summary>
        /// The selected item; setting an item of the list selects it.
        /// </summary>
        public object SelectedItem
        {
            get => SelectedItemPosition < 0 ? null : Adapter?.GetRawItem(SelectedItemPosition);
            set
            {
                for (var position = 0; position < (Adapter?.Count ?? 0); position++)
                {
                    if (Equals(Adapter.GetRawItem(position), value))
                    {
                        if (position != SelectedItemPosition)
                        {
                            SetSelection(position);
                        }
                        return;
                    }
                }
            }
        }

        private void OnItemSelected(object sender, ItemSelectedEventArgs e)
        {
            var item = Adapter.GetRawItem(e.Position);
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            if (HandleItemSelected != null && HandleItemSelected.CanExecute(item))
            {
                HandleItemSelected.Execute(item);
            }
        }
    }
}
