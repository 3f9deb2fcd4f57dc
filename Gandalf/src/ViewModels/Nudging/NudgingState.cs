/*
 * Navigation state shared by the nudging pages; RootViewModel is the view model they close when
 * they finish.
 */
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Nudging
{
	public class NudgingState: PageViewModelNavigationStateBase
	{
		public IMvxViewModel RootViewModel { get; set; }  

	}  
}
