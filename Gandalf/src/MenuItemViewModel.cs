/*
 * Menu item with an optional badge whose visibility is exposed as ShowBadge.
 */
using System;
using Gandalf.ViewModels.UpdatesAndRequests;

namespace Gandalf
{
	public class MenuItemViewModel : MenuSimpleItemViewModel
	{
	    BadgeViewModel badge;

	    public BadgeViewModel Badge
	    {
            get { return badge; }
            set
            {
                // SetProperty returns true only on a change, so ShowBadge is raised again just
                // when the badge instance changes.
                if(SetProperty(ref badge, value))
                {
                    RaisePropertyChanged(nameof(ShowBadge));
                }
            }
	    }

	    public bool ShowBadge
	    {
	        get { return Badge?.Hidden == false; }
	        set
	        {
	            // Acts only when a badge exists and its state differs: Hidden true with value true
	            // sets Hidden false, and a null badge ignores the set.
	            if (Badge != null && Badge.Hidden == value)
	            {
	                Badge.Hidden = !value;
	                RaisePropertyChanged(nameof(ShowBadge));
	            }
	        }
	    }

		public MenuItemViewModel (Type destinationViewModelType, object parameterValues = null) : base(destinationViewModelType, parameterValues)
		{
		}
	}
}
