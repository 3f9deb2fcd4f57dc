/*
 * Checkbox-style menu item with no members of its own beyond MenuItemViewModel's.
 */
using System;

namespace Gandalf
{
	public class MenuItemCheckboxViewModel : MenuItemViewModel
	{
		public MenuItemCheckboxViewModel (Type destinationViewModelType, object parameterValues = null) : base(destinationViewModelType, parameterValues)
		{
		}
	}
}
