using System;
using System.Collections.ObjectModel;

namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// A page element that can be selected; SelectionManager tracks it and shows its children
    /// below it while it is selected.
    /// </summary>
    public interface ISelectableItemPageElement
    {
        event EventHandler SelectedChanged;

        bool IsSelected { get; set; }

        bool ClearsSelectionOnSelect { get; }

        PageElementViewModel PageElement { get; }

        ObservableCollection<PageElementViewModel> ChildElements { get; }
    }
}
