// Stand-in for MvvmCross 5.1 (not served): an observable collection for bound lists.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MvvmCross.Core.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
