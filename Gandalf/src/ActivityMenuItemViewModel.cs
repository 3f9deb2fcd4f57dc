/*
 * Menu item that carries an IsActive flag; it has no destination or parameters, so menu tap
 * handling ignores it.
 */
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Gandalf
{
	public class ActivityMenuItemViewModel : MenuItemViewModel
	{
		bool isActive;

		public ActivityMenuItemViewModel () : base(null, null)
		{
		}

		public bool IsActive 
		{
			get { return isActive; }
			set
			{
				isActive = value;
				RaisePropertyChanged(() => IsActive);
			}
		}

	}
}
