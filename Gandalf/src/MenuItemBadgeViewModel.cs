/*
 * Badge-style menu item that adds no members; it only passes its arguments to MenuItemViewModel.
 */
using System;

namespace Gandalf
{
    public class MenuItemBadgeViewModel : MenuItemViewModel
    {
        public MenuItemBadgeViewModel(Type destinationViewModelType, object parameterValues = null) : base(destinationViewModelType, parameterValues)
        {
        }
    }
}
