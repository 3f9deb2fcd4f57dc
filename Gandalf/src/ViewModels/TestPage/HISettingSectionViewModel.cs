/*
 * Groups setting rows under a section name on a test page; neither property raises change
 * notifications, so both must be set before a view binds.
 */
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;

namespace Gandalf.ViewModels.TestPage
{
    public class HISettingSectionViewModel : MvxViewModel
    {
        public string Name { get; set; }

        public ObservableCollection<HISettingItemViewModel> Settings { get; set; }
    }
}
