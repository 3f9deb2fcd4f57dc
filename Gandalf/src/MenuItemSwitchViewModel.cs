/*
 * Menu item that carries a SwitchViewModel for a toggle control; setting it raises a change every
 * time, even when the same instance is assigned.
 */
using System;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Gandalf
{
	public class MenuItemSwitchViewModel : MenuSimpleItemViewModel
	{
	    SwitchViewModel _switchViewModel;

		public SwitchViewModel SwitchViewModel 
		{
		    get { return _switchViewModel; }
		    set
		    {
		        _switchViewModel = value;
		        RaisePropertyChanged(() => SwitchViewModel);
		    }
		}

		public MenuItemSwitchViewModel (Type destinationViewModelType, object parameterValues = null) : base(destinationViewModelType, parameterValues)
		{
			
		}
	}
}
