/*
 * Builds a footer bar through chainable Add methods that each return the same footer, for example
 * footer.AddPaginator(5, 0).AddButton(...). Buttons live in an observable list. A
 * CollectionChanged handler, attached in the constructor, gives each singly added toolbar button
 * the footer's ColorStyle. The paginator is created on first request and updated on later ones.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Gandalf.ViewModels.Common.Factories;

namespace Gandalf.ViewModels.Common
{
    public class FooterViewModel : BaseBarViewModel
    {
        /// <summary>
        /// Created together with the field so the constructor can subscribe to it. A list later
        /// assigned through ButtonList is not subscribed by this class.
        /// </summary>
        private ObservableCollection<ToolbarButtonViewModel> _buttonList = new ObservableCollection<ToolbarButtonViewModel>();
        private PaginatorViewModel _paginatorViewModel;

        public ObservableCollection<ToolbarButtonViewModel> ButtonList
        {
            get { return _buttonList; }
            set => SetProperty(ref _buttonList, value);
        }

        public PaginatorViewModel PaginatorViewModel
        {
            get => _paginatorViewModel;
            set => SetProperty(ref _paginatorViewModel, value);
        }

        public FooterViewModel()
        {
            ButtonList.CollectionChanged += UpdateToolBarButtons;
        }

        /// <summary>
        /// Detaches the handler from whatever list ButtonList holds when the finalizer runs.
        /// </summary>
        ~FooterViewModel()
        {
            ButtonList.CollectionChanged -= UpdateToolBarButtons;
        }

        /// <summary>
        /// The first call creates a dark-style paginator; later calls reuse it. For example,
        /// AddPaginator(5, 0) followed by AddPaginator(10, 3) leaves one paginator with total 10
        /// and current page 3.
        /// </summary>
        public FooterViewModel AddPaginator(int totalPages = 0, int currentPage = 0)
        {
            if (this.PaginatorViewModel == null)
            {
                this.PaginatorViewModel = new PaginatorViewModel(totalPages, currentPage, ColorStyles.Dark);
            }
            else
            {
                this.PaginatorViewModel.SetTotalPages(totalPages);
                this.PaginatorViewModel.CurrentPage = currentPage;
            }
            return this;
        }

        public FooterViewModel AddButton(string iconName, StringsIds title, IMvxCommand clickCommand, Alignment alignemnt = Alignment.Default)
        {
            // The factory receives the footer's current ColorStyle, and the Add handler assigns it
            // again.
            var model = ButtonViewModelFactory.CreateToolbarButton(iconName, title, clickCommand, ColorStyle, alignemnt);
            this.ButtonList.Add(model);
            return this;
        }

        public FooterViewModel AddButton(ToolbarButtonViewModel toolbarButton)
        {
            toolbarButton.ColorStyle = ColorStyle;
            this.ButtonList.Add(toolbarButton);
            return this;
        }

        public FooterViewModel AddButtonNoColorStyle(ToolbarButtonViewModel toolbarButton)
        {
            this.ButtonList.Add(toolbarButton);
            return this;
        }

        public FooterViewModel AddBoldButton(string iconName, StringsIds title, IMvxCommand clickCommand, Alignment horizontalAlignment = Alignment.Default, Alignment iconHorizontalAlignment = Alignment.Left)
        {

            // Built directly with the light theme's toolbar action font instead of through the
            // factory. ColorStyle comes from the Add handler.
            this.ButtonList.Add(new ToolbarButtonViewModel()
            {
                ButtonType = ToolbarButtonType.Standard,
                Click = clickCommand,
                HorizontalAlignment = horizontalAlignment,
                Label = new LabelViewModel() { FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight, Text = title },
                Icon = new IconViewModel { IconName = iconName },
                IconHorizontalAlignment = iconHorizontalAlignment
            }
                );

            return this;
        }

        /// <summary>
        /// Swaps in place only when toReplace is present and toInsert is not. For example, [A, B]
        /// with (B, C) gives [A, C], while (B, A) leaves [A, B]. The Replace change this raises is
        /// ignored by the handler, so toInsert keeps its own ColorStyle.
        /// </summary>
        public FooterViewModel ReplaceButton(ToolbarButtonViewModel toReplace, ToolbarButtonViewModel toInsert)
        {
            if (ButtonList.Contains(toReplace) &&
                !ButtonList.Contains(toInsert))
            {
                var index = ButtonList.IndexOf(toReplace);
                ButtonList[index] = toInsert;
            }
            return this;
        }

        private void UpdateToolBarButtons(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Handles only a one-item Add. Replace, Remove, Reset and multi-item adds pass through
            // untouched.
            if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems.Count == 1)
            {
                if (args.NewItems[0] is ToolbarButtonViewModel)
                {
                    var model = (ToolbarButtonViewModel)args.NewItems[0];
                    model.ColorStyle = ColorStyle;

                    if (!_buttonList.Contains(model))
                    {
                        RaisePropertyChanged(() => ButtonList);
                    }
                }
            }
        }
    }
}
