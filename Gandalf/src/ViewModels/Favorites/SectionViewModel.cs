/*
 * Pairs a header and a body into one collapsible section. Assigning either part swaps it in the
 * subview list, removing the old instance before adding the new one. IsExpand pushes its value
 * down to whichever parts exist.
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
    public class SectionViewModel : MvxSubviewModel
    {
        #region Internal Variable
        private SectionHeaderViewModel _sectionHeaderViewModel;
        private SectionContentViewModel _sectionContentViewModel;

        private bool _isExpand;
        #endregion
        #region Public Properties
        public SectionHeaderViewModel SectionHeaderViewModel
        {
            get => _sectionHeaderViewModel;
            set
            {
                // On the first assignment the field is still null, so null is what gets passed for
                // removal. This setter raises no change notification.
                RemoveSubviewModel(this._sectionHeaderViewModel);
                this._sectionHeaderViewModel = value;
                this.AddSubviewModel(this._sectionHeaderViewModel);
            }
        }
        public SectionContentViewModel SectionContentViewModel
        {
            get => _sectionContentViewModel;
            set
            {

                RemoveSubviewModel(this._sectionContentViewModel);
                this._sectionContentViewModel = value;
                this.AddSubviewModel(this._sectionContentViewModel);
            }
        }
        public bool IsExpand
        {
            get => _isExpand;
            set
            {
                // SetProperty returns true only for a real change, so setting the same value again
                // does not re-push it. A part assigned after IsExpand was set keeps its own flag
                // until the next change.
                if (SetProperty(ref _isExpand, value))
                {
                    if (SectionHeaderViewModel != null)
                    {
                        this.SectionHeaderViewModel.IsExpand = this._isExpand;
                    }
                    if (SectionContentViewModel != null)
                    {
                        this.SectionContentViewModel.IsExpand = this._isExpand;
                    }
                }
            }
        }
        #endregion

    }
}
