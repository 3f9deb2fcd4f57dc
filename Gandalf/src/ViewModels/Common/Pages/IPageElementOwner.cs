using System.Collections.ObjectModel;

namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// Holds a list of page elements (a page, or an element with children).
    /// </summary>
    public interface IPageElementOwner
    {
        ObservableCollection<PageElementViewModel> Elements { get; }
    }
}
