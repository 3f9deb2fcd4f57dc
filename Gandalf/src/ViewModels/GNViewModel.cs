/*
 * Gives view models a UITestID property whose setter raises change notification through
 * SetProperty.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels
{
    public abstract class GNViewModel : MvxViewModel
    {
        private string _uiTestID;

        public string UITestID
        {
            get { return _uiTestID; }
            set { SetProperty(ref _uiTestID, value); }
        }
    }
}
