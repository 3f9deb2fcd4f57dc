/*
 * Shows a paged what's-new screen. The pager view model builds a header with a close button. Its
 * Init fetches the content through the use case, wraps it in the items view model, creates the
 * footer and passes in the close action. The items view model turns each model entry into a page
 * and keeps the previous, next and got-it buttons. It swaps next for got-it whenever the last page
 * becomes current, whether by button, by index or by item. FooterVM and CurrentPage both read
 * through the footer, so Init and CreateFooter must run before either is used. Closing raises
 * OnCompletion with true and then closes the view.
 */
using Gandalf.Classes;
using Gandalf.Managers.StartupManager.Rules;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Help;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.ObjectModel;

#pragma warning disable
namespace Gandalf.ViewModels.WhatsNew
{
    public class WhatsNewItemViewModel : MvxViewModel
    {
        public WhatsNewItemViewModel()
        {
        }
    }

    public class WhatsNewViewPagerViewModel : MvxViewModel, IRuleCompletion<bool>
    {
        #region PUBLIC PROPERTIES
        public FrameBackground Background { get; } = new FrameBackground();
        public WhatsNewItemsViewModel WhatsNewItems { get; set; }
        public HeaderViewModel HeaderVM { get; private set; }
        /// <summary>
        /// Reads through WhatsNewItems, which Init sets, so it cannot be read before Init has run.
        /// </summary>
        public FooterViewModel FooterVM { get { return WhatsNewItems.FooterViewModel; } }

        #region commands
        public IMvxCommand CloseViewCommand { get; private set; }
        #endregion

        #endregion

        #region EVENTS
        public event EventHandler<bool> OnCompletion;

        #endregion

        #region DEPENDENCIES
        private readonly IGetWhatsNewUseCase GetWhatsNewUseCase;
        #endregion

        #region CTOR
        public WhatsNewViewPagerViewModel(IGetWhatsNewUseCase getWhatsNewUseCase)
        {
            GetWhatsNewUseCase = getWhatsNewUseCase;

            HeaderVM = Common.Factories.HeaderViewModelFactory.CreateHeader(new StringsIds("MoreHelpSubmenuWhatsNewLabel"), ColorStyles.Dark);
            HeaderVM.AddCloseButton(CloseParentView);

            CloseViewCommand = new MvxCommand(CloseParentView);
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Creates the footer before setting the close action. The footer needs the items' buttons,
        /// which the items view model's constructor has already created.
        /// </summary>
        public void Init()
        {
            WhatsNewItems = new WhatsNewItemsViewModel(GetWhatsNewUseCase.Execute());
            WhatsNewItems.FooterViewModel = WhatsNewItems.CreateFooter();
            WhatsNewItems.CloseAction = CloseParentView;
        }

        #endregion


        #region PRIVATE METHODS
        /// <summary>
        /// Reports completion as true before closing, both from the header's close button and from
        /// the got-it button.
        /// </summary>
        private void CloseParentView()
        {
            OnCompletion?.Invoke(this, true);

            Close(this);
        }
        #endregion
    }

    public class WhatsNewItemsViewModel : MvxViewModel
    {
        #region ATTRIBUTES
        private LabelViewModel header_;
        private IconViewModel whatsNewIconImage_;
        private ToolbarButtonViewModel prevButton;
        private ToolbarButtonViewModel nextButton;
        private MvxCommand previousCommand;
        private MvxCommand nextCommand;
        private readonly WhatsNewModel WhatsNewModel;
        /// <summary>
        /// Backing value of the last page set. The getter of CurrentPage reads the paginator
        /// instead. The button-swap logic reads this field before CurrentPage is reassigned, to
        /// learn which page is being left.
        /// </summary>
        private int currentPage;
        private ToolbarButtonViewModel gotItButton;
        #endregion

        #region PUBLIC PROPERTIES

        #region COLORS
        public GNColor BackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background;
        #endregion

        public MvxCommand<int> EvaluateCurrentPage { get; set; }

        public MvxCommand<HelpItemViewModel> EvaluateCurrentPageCommand { get; set; }
        public HeaderViewModel HeaderVM { get; private set; }

        #region Fonts
        /// <summary>
        /// Field initializers run before the constructor body, so AddWhatsNewItems can already use
        /// these font styles.
        /// </summary>
        private FontStyle HeaderFonstyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft;
        private FontStyle TitleFonstyle = SharedThemeManager.LightTheme.FontStyles.Title;
        private FontStyle BodyFonstyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonInactive;
        #endregion


        public LabelViewModel Header
        {
            get { return header_; }
            set { if (value != header_) { header_ = value; RaisePropertyChanged(() => Header); } }
        }

        /// <summary>
        /// Setting the page also refreshes whether previous and next can run, for example disabling
        /// previous on page 0. Both the getter and the setter need FooterViewModel to exist.
        /// </summary>
        public int CurrentPage
        {
            get { return FooterViewModel.PaginatorViewModel.CurrentPage; }
            set
            {
                currentPage = value;
                FooterViewModel.PaginatorViewModel.CurrentPage = currentPage;
                RaisePropertyChanged(() => CurrentPage);
                EvaluateExecuteChanged();
            }
        }

        public FooterViewModel FooterViewModel { get; set; }

        public IconViewModel WhatsNewIconImage
        {
            get { return whatsNewIconImage_; }
            set { if (value != whatsNewIconImage_) { whatsNewIconImage_ = value; RaisePropertyChanged(() => WhatsNewIconImage); } }
        }

        public int NumberOfSubSections
        {
            get { return WhatsNewItems.Count; }
        }
        public ObservableCollection<HelpItemViewModel> WhatsNewItems { get; set; }


        #region COMMANDS
        private IMvxCommand GotItCommand { get; set; }
        #endregion

        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Fills the pages and creates the buttons, but not the footer, so CurrentPage must not be
        /// set until CreateFooter has been called.
        /// </summary>
        public WhatsNewItemsViewModel(WhatsNewModel whatsNewModel)
        {
            this.WhatsNewModel = whatsNewModel;
            WhatsNewItems = new ObservableCollection<HelpItemViewModel>();
            AddWhatsNewItems();
            CreateButtons();

            // Offers two ways to change the page: by index through EvaluateCurrentPage, or by the
            // page's item through EvaluateCurrentPageCommand.
            EvaluateCurrentPage = new MvxCommand<int>(SetCurrentPage);
            EvaluateCurrentPageCommand = new MvxCommand<HelpItemViewModel>(UpdateCurrentPage);
        }
        #endregion

        #region PRIVATE AND PROTECTED METHODS
        private void CreateButtons()
        {
            // The commands are stored in fields as they are created, so EvaluateExecuteChanged can
            // refresh their can-execute state later.
            prevButton = Common.Factories.ButtonViewModelFactory.CreateToolbarButton("icon_arrow_left_circle_s", new StringsIds("HelpButtonPreviousLabel"), previousCommand = new MvxCommand(ChangePrevious, CanChangePrevious), ColorStyles.Dark, Alignment.Left);
            nextButton = Common.Factories.ButtonViewModelFactory.CreateToolbarButton("icon_arrow_right_circle_s", new StringsIds("HelpButtonNextLabel"), nextCommand = new MvxCommand(ChangeNext, CanChangeNext), ColorStyles.Dark, Alignment.Right);

            // The got-it button has no icon and is not added to the footer here. It is only
            // swapped in for next when the last page is reached.
            gotItButton = Common.Factories.ButtonViewModelFactory.CreateToolbarButton("", new StringsIds("NudgingTipConfirmButton"), GotItCommand = new MvxCommand(OnGotIt), ColorStyles.Dark, Alignment.Right);
        }

        public Action CloseAction { get; set; }
        /// <summary>
        /// Makes one page per model entry, in model order, using the entry's resource keys, image
        /// and movie.
        /// </summary>
        private void AddWhatsNewItems()
        {
            foreach (var item in WhatsNewModel.WhatsNewItems)
            {
                WhatsNewItems.Add(new HelpItemViewModel()
                {
                    Body = new LabelViewModel
                    {
                        Text = new StringsIds(item.BodyResourceKey),
                        FontStyle = BodyFonstyle
                    },
                    Title = new LabelViewModel
                    {
                        Text = new StringsIds(item.HeaderResourceKey),
                        FontStyle = TitleFonstyle
                    },
                    HelpImage = new IconViewModel
                    {
                        IconName = item.Image,
                        NormalColor = GNColor.Empty
                    },
                    HelpVideo = item.Movie
                });
            }
        }

        /// <summary>
        /// Orders the footer as previous, then a paginator with one dot per page starting at page
        /// 0, then next.
        /// </summary>
        public FooterViewModel CreateFooter()
        {
            FooterViewModel = Common.Factories.FooterViewModelFactory.CreateFooter(ColorStyles.Dark);
            FooterViewModel.ButtonList.Add(prevButton);
            FooterViewModel.AddPaginator(NumberOfSubSections, 0);
            FooterViewModel.ButtonList.Add(nextButton);

            return FooterViewModel;
        }

        /// <summary>
        /// Items not in the list are ignored. Example with 3 pages: reaching index 2 puts got-it in
        /// place of next, and moving from page 2 to index 1 puts next back. The check uses the old
        /// page because CurrentPage is assigned last.
        /// </summary>
        private void UpdateCurrentPage(HelpItemViewModel whatsnewItemViewModel)
        {
            var foundIndex = WhatsNewItems.IndexOf(whatsnewItemViewModel);
            if (foundIndex < 0)
                return;

            // With a single page, index 0 is also the last index, so got-it replaces next straight
            // away.
            if (foundIndex == WhatsNewItems.Count - 1)
                FooterViewModel.ReplaceButton(nextButton, gotItButton);
            else if (
                currentPage == WhatsNewItems.Count - 1 &&
                foundIndex == WhatsNewItems.Count - 2)
                FooterViewModel.ReplaceButton(gotItButton, nextButton);

            CurrentPage = foundIndex;
        }

        /// <summary>
        /// Uses the same swap rules as UpdateCurrentPage but takes an index directly. The index is
        /// not checked against the page range.
        /// </summary>
        void SetCurrentPage(int page)
        {
            if (page == WhatsNewItems.Count - 1)
                FooterViewModel.ReplaceButton(nextButton, gotItButton);
            else if (currentPage == WhatsNewItems.Count - 1 && page == WhatsNewItems.Count - 2)
                FooterViewModel.ReplaceButton(gotItButton, nextButton);

            CurrentPage = page;
        }

        /// <summary>
        /// After the decrement, currentPage holds the new page. Example with 4 pages: going from
        /// page 3 to page 2 restores the next button.
        /// </summary>
        public void ChangePrevious()
        {
            CurrentPage--;

            if (currentPage == WhatsNewItems.Count - 2)
                FooterViewModel.ReplaceButton(gotItButton, nextButton);
        }

        /// <summary>
        /// Example with 4 pages: going from page 2 to page 3 replaces next with got-it.
        /// </summary>
        public void ChangeNext()
        {
            CurrentPage++;

            if (CurrentPage == WhatsNewItems.Count - 1)
                FooterViewModel.ReplaceButton(nextButton, gotItButton);
        }

        public bool CanChangePrevious()
        {
            return CurrentPage > 0;
        }

        public bool CanGotIt()
        {
            return true;
        }

        /// <summary>
        /// With 3 pages, next can run only on pages 0 and 1.
        /// </summary>
        public bool CanChangeNext()
        {
            return CurrentPage < NumberOfSubSections - 1;
        }

        /// <summary>
        /// Relies on CloseAction being set, which the pager's Init does.
        /// </summary>
        void OnGotIt()
        {
            CloseAction();
        }

        /// <summary>
        /// Called from the CurrentPage setter, so CreateButtons must have created both commands
        /// before any page is set.
        /// </summary>
        public void EvaluateExecuteChanged()
        {
            previousCommand.RaiseCanExecuteChanged();
            nextCommand.RaiseCanExecuteChanged();
        }
        #endregion
    }
}
