/*
 * Shared base for a section's header and body, holding one bindable expand flag that
 * SectionViewModel pushes to both parts. IsExpand is virtual so bodies such as the location
 * section can override it.
 */
using Gandalf.Cross.ViewModel;
using Gandalf.Utils;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.FineTuning;
using Gandalf.Classes;

using Gandalf.ViewModels.Common;
using Gandalf.Location;

namespace Gandalf.ViewModels.Favorites
{
    public class SectionElementViewModel : MvxSubviewModel
    {
        #region Internal Variable

        private bool _isExpand;
        #endregion
        #region Public Properties
        public virtual bool IsExpand
        {
            get => _isExpand;
            set => SetProperty(ref _isExpand, value);

        }

        #endregion

    }
}
