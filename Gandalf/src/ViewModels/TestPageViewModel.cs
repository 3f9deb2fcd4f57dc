/*
 * Groups four test page view models as settable properties, letting one parent view model hold
 * each page's view model.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels
{
    public class TestPageViewModel : MvxViewModel
    {
        public TestPage1ViewModel TestPage1ViewModel { get; set; }
        public TestPage2ViewModel TestPage2ViewModel { get; set; }
        public TestPage3ViewModel TestPage3ViewModel { get; set; }
        public TestPage4ViewModel TestPage4ViewModel { get; set; }
    }
}
