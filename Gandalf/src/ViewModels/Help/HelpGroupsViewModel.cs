/*
 * Holds a list of help items and pages through them with a footer made of previous and next arrow
 * buttons around a paginator. CurrentPage lives in the footer's paginator, so FooterViewModel must
 * be set, normally by CreateFooter, before CurrentPage is read or written. The page can change
 * through the arrow commands, through EvaluateCurrentPage with an index, or through
 * EvaluateCurrentPageCommand with an item whose list position becomes the page. Each change
 * re-evaluates whether the arrows can execute.
 */
using System;
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;
using Resources.HearPlus;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;

namespace Gandalf.ViewModels.Help
{
    public class HelpGroupsViewModel : MvxViewModel
    {
        public GNColor BackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background;
        private LabelViewModel header;
        private IconViewModel helpIconImage;
        /// <summary>
        /// Bindable entry points: the first sets the page by index, the second by locating an item
        /// in HelpItems.
        /// </summary>
        public MvxCommand<int> EvaluateCurrentPage { get; set; }
        public MvxCommand<HelpItemViewModel> EvaluateCurrentPageCommand { get; set; }
        private int currentPage;
        private MvxCommand previousCommand;
        private MvxCommand nextCommand;
        private ObservableCollection<HelpItemViewModel> helpItems;

        public HelpGroupsViewModel()
        {
            HelpItems = new ObservableCollection<HelpItemViewModel>();
            EvaluateCurrentPage = new MvxCommand<int>(SetCurrentPage);
            EvaluateCurrentPageCommand = new MvxCommand<HelpItemViewModel>(UpdateCurrentPage);
        }

        public LabelViewModel Header
        {
            get => header;
            set
            {
                if (value != header)
                {
                    header = value;
                    RaisePropertyChanged(() => Header);
                }
            }
        }

        /// <summary>
        /// The getter reads the paginator, not the currentPage field, which only mirrors the last
        /// value written. The setter does no range check; the arrows rely on their CanChange
        /// guards, but EvaluateCurrentPage passes any int through.
        /// </summary>
        public int CurrentPage
        {
            get => FooterViewModel.PaginatorViewModel.CurrentPage;
            set
            {
                currentPage = value;
                FooterViewModel.PaginatorViewModel.CurrentPage = currentPage;
                RaisePropertyChanged(() => CurrentPage);
                // Re-evaluates both arrow buttons after each page change; buttons that
                // CreateFooter has not built are skipped.
                EvaluateExecuteChanged();
            }
        }

        public FooterViewModel FooterViewModel { get; set; }

        public IconViewModel HelpIconImage
        {
            get => helpIconImage;
            set
            {
                if (value != helpIconImage)
                {
                    helpIconImage = value;
                    RaisePropertyChanged(() => HelpIconImage);
                }
            }
        }

        /// <summary>
        /// Zero when HelpItems is null; with three items the valid pages run from 0 to 2.
        /// </summary>
        public int NumberOfSubSections
        {
            get
            {
                return HelpItems == null ? 0 : HelpItems.Count;
            }
        }

        public ObservableCollection<HelpItemViewModel> HelpItems
        {
            get
            {
                return helpItems;
            }
            set
            {
                SetProperty(ref helpItems, value);
            }
        }

        /// <summary>
        /// Footer elements are added when there are two or more items, or always under the default
        /// true argument. With false and a single item the footer stays empty and previousCommand
        /// and nextCommand are never created. Call it after HelpItems is filled, because the
        /// paginator is sized from NumberOfSubSections at that moment and starts on page 0.
        /// </summary>
        public FooterViewModel CreateFooter(bool showFooterElementsForSinglePage = true)
        {
            FooterViewModel = FooterViewModelFactory.CreateFooter(ColorStyles.Dark);
            if (NumberOfSubSections > 1 || showFooterElementsForSinglePage)
            {
                FooterViewModel.AddButton("icon_arrow_left_circle_s", new StringsIds(Keys.HelpButtonPreviousLabel),
                        previousCommand = new MvxCommand(ChangePrevious, CanChangePrevious), Alignment.Left);

                FooterViewModel.AddPaginator(NumberOfSubSections, 0);

                FooterViewModel.AddButton("icon_arrow_right_circle_s", new StringsIds(Keys.HelpButtonNextLabel),
                        nextCommand = new MvxCommand(ChangeNext, CanChangeNext), Alignment.Right);
            }
            return FooterViewModel;
        }

        private void UpdateCurrentPage(HelpItemViewModel helpItemViewModel)
        {
            // IndexOf returns -1 for an item not in the list, and the early return then leaves the
            // page unchanged; a null list maps to page 0.
            var currentPosition = HelpItems != null ? HelpItems.IndexOf(helpItemViewModel) : 0;

            if (currentPosition < 0)
                return;

            CurrentPage = currentPosition;
        }

        private void SetCurrentPage(int page)
        {
            CurrentPage = page;
        }

        public void ChangePrevious()
        {
            CurrentPage--;
        }

        public void ChangeNext()
        {
            CurrentPage++;
        }

        /// <summary>
        /// False on page 0, which disables the previous arrow on the first page.
        /// </summary>
        public bool CanChangePrevious()
        {
            return CurrentPage > 0;
        }

        /// <summary>
        /// With three items this is true on pages 0 and 1 and false on page 2, which disables the
        /// next arrow on the last page.
        /// </summary>
        public bool CanChangeNext()
        {
            return CurrentPage < NumberOfSubSections - 1;
        }

        /// <summary>
        /// previousCommand and nextCommand are only assigned inside CreateFooter's page-count branch.
        /// </summary>
        public void EvaluateExecuteChanged()
        {
            previousCommand?.RaiseCanExecuteChanged();
            nextCommand?.RaiseCanExecuteChanged();
        }
    }
}
