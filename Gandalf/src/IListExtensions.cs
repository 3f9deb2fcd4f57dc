/*
 * Picks the toolbar button view models out of an untyped list.
 */
using System.Collections;
using System.Collections.Generic;
using Gandalf.ViewModels.Common;

namespace Gandalf
{
    public static class IListExtensions
    {
        /// <summary>
        /// Lazily yields, in list order, only ToolbarButtonViewModel elements and their subclasses;
        /// nulls and other types are skipped, and the list is not read until enumeration starts.
        /// </summary>
        public static IEnumerable<ToolbarButtonViewModel> AsToolbarButtonViewModelEnumerable(this IList items)
        {
            foreach (var element in items)
            {
                if (element is ToolbarButtonViewModel)
                {
                    yield return element as ToolbarButtonViewModel;
                }
            }
        }
    }
}
