/*
 * Grid of options that tracks one selected value. A SelectionManager created over this grid
 * reports selection changes, and the handler copies the first selected item's value into
 * SelectedValue, or the type's default when nothing is selected.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Gandalf.Managers;

namespace Gandalf.ViewModels.Common.Pages
{
    public class OptionGridViewModel<T> : PageElementViewModel, IOptionGridViewModel
    {
        public ObservableCollection<OptionGridItemViewModel<T>> ChildElements { get; private set; } = new ObservableCollection<OptionGridItemViewModel<T>>();

        private readonly SelectionManager selectionManager;

        public OptionGridViewModel()
        {
            this.selectionManager = new SelectionManager(this, true);
            this.selectionManager.SelectionChanged += (sender, e) =>
            {
                if (this.selectionManager.SelectedItems.FirstOrDefault() is OptionGridItemViewModel<T> item)
                {
                    this.SelectedValue = item.SelectedValue;
                }
                else
                {
                    this.SelectedValue = default(T);
                }
            };
        }

        /// <summary>
        /// Plain property: assigning it raises no change notification and selects no item.
        /// </summary>
        public T SelectedValue { get; set; }
    }
}
