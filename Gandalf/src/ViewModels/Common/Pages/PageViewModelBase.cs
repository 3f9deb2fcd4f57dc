/*
 * Base for a page that keeps a flat list of page elements, built by walking each element's child
 * tree, and decides from it whether forward and back navigation are blocked. LoadDataAsync asks
 * the subclass for elements through CreateItems, and Reload swaps them in. Setup subscribes the
 * page to each element's blocking and child events, so children added or removed later are
 * inserted next to their parent or dropped from the list. Blocking comes from the blockingItems
 * set, or from NavigationStrategy when one is set, and each change passes through
 * OnNavigationBlockedChanged, which re-queries the footer's navigation commands and raises
 * NavigationBlockedChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.Managers;
using System.Collections.Generic;

namespace Gandalf.ViewModels.Common.Pages
{
    public abstract class PageViewModelBase : MvxViewModel, IPageElementOwner, IDisposable
    {
        /// <summary>
        /// The view name tracked when an RFU flow is left before its pages have their state.
        /// </summary>
        public const string RFUInitializePage = "RFUInitializePage";

        public ITracker Tracker { get; }
        ObservableCollection<PageElementViewModel> IPageElementOwner.Elements => Elements;

        /// <summary>
        /// Flat, depth-first list: AddElements of A (with children B and C) and D stores A, B, C,
        /// D, since each element is added before its own children are walked.
        /// </summary>
        private ObservableCollection<PageElementViewModel> pages = new ObservableCollection<PageElementViewModel>();

        /// <summary>
        /// A set, so an element is counted once; when NavigationStrategy is null, a non-empty set
        /// is what makes NavigationBlocked true.
        /// </summary>
        private readonly HashSet<PageElementViewModel> blockingItems = new HashSet<PageElementViewModel>();

        private bool isBusy;
        private bool isUsingNetwork;
        private bool _isScrollAtBottom;
        private bool _isScrollNecesarry;
        private bool isDisplayingDialog;
        /// <summary>
        /// Set only while OnNavigationBlockedChanged runs, to stop nested calls.
        /// </summary>
        private bool blocksNavigationUpdating;
        /// <summary>
        /// Guards LoadDataAsync against a second load starting while one is in progress.
        /// </summary>
        protected volatile bool isLoadingData;
        private bool isDisposed;

        protected abstract ObservableCollection<PageElementViewModel> Elements { get; }

        protected abstract Task<PageElementViewModel[]> CreateItems();

        public ObservableCollection<ToolbarButtonViewModel> Buttons { get; private set; }
            = new ObservableCollection<ToolbarButtonViewModel>();

        public event EventHandler EvaluateButton;

        protected PageViewModelBase()
        {
            Buttons.CollectionChanged += Buttons_CollectionChanged;
            // DemoModeHelper's event is static, so it keeps this page reachable until Dispose
            // unsubscribes it.
            DemoModeHelper.IsInDemoModeChanged += DemoModeHelper_IsInDemoModeChanged;
            // Footer must stay non-null, because the scroll setters and
            // ReEvaluateNavigationCommands enumerate its ButtonList.
            Footer = FooterViewModelFactory.CreateFooter(ColorStyles.Light);
            RaisePropertyChanged(nameof(IsInDemoMode));
            Tracker = Mvx.Resolve<ITracker>();
        }

        public event EventHandler NavigationBlockedChanged;

        public event EventHandler DataLoaded;

        protected void OnDataLoaded()
        {
            DataLoaded.Raise(this);
        }

        protected event EventHandler IsDisplayingDialogChanged;

        protected void OnIsDisplayingDialogChanged()
        {
            IsDisplayingDialogChanged.Raise(this);
        }

        /// <summary>
        /// Occurs when NavigationBlocked is about to change
        /// </summary>
        protected virtual void OnNavigationBlockedWillChange()
        {
        }

        /// <summary>
        /// Occurs when NavigationBlocked has changed
        /// </summary>
        protected void OnNavigationBlockedChanged()
        {
            // A handler of NavigationBlockedChanged, or an override of
            // OnNavigationBlockedWillChange, may flip a child's BlocksNavigation and so call back
            // here; the flag makes that nested call return. The finally block clears the flag even
            // when a handler throws.
            if (blocksNavigationUpdating)
            {
                //Prevent recursive updating
                return;
            }

            try
            {
                blocksNavigationUpdating = true;
                OnNavigationBlockedWillChange();
                ReEvaluateNavigationCommands();
                NavigationBlockedChanged.Raise(this);
            }
            finally
            {
                blocksNavigationUpdating = false;
            }
        }

        /// <summary>
        /// Indicates if this page is blocking back/forward navigation found in footer
        /// </summary>
        public virtual bool NavigationBlocked => NavigationStrategy is null ? blockingItems.Count > 0 : NavigationStrategy.IsNavigationBlocked();

        public LabelViewModel Title { get; protected set; }

        /// <summary>
        /// Specifies that this item is busy and 
        /// appropriate indicators should be displayed
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // Unlike the scroll setters, this notifies and re-queries even when the value is
                // unchanged.
                isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));

                //Re-evaluate button state on busy change.
                foreach (var b in Buttons)
                {
                    if (b.Click is object)
                    {
                        b.Click.RaiseCanExecuteChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Indicates that this item is running an operation that consumes network data.
        /// This allows special messages to be dislayed to the user.
        /// </summary>
        public bool IsUsingNetwork
        {
            get => isUsingNetwork;
            set
            {
                isUsingNetwork = value;
                RaisePropertyChanged(nameof(IsUsingNetwork));
            }
        }

        public bool IsInDemoMode => DemoModeHelper.IsInDemoMode;

        /// <summary>
        /// Indicates that a page's scrollable content has reach the bottom
        /// </summary>
        public bool IsScrollAtBottom
        {
            get => _isScrollAtBottom;
            set
            {
                // SetProperty returns true only when the value changed, so footer commands and
                // EvaluateButton are re-raised only on a real change.
                if (this.SetProperty(ref _isScrollAtBottom, value, nameof(IsScrollAtBottom)))
                {
                    foreach (var b in Footer.ButtonList)
                    {
                        if (b.Click is object)
                        {
                            b.Click.RaiseCanExecuteChanged();
                        }
                    }
                    if (EvaluateButton is object)
                        EvaluateButton.Raise(this);
                }
            }
        }

        public bool AskForConsent { get; set; }

        /// <summary>
        /// Indicates that a page's scrollable content is long and that a Scroll down button should be displayed?
        /// </summary>
        public bool IsScrollNecesarry
        {
            get => _isScrollNecesarry;
            set
            {
                // Same change-only re-evaluation as IsScrollAtBottom.
                if (this.SetProperty(ref _isScrollNecesarry, value, nameof(IsScrollNecesarry)))
                {
                    foreach (var b in Footer.ButtonList)
                    {
                        if (b.Click is object)
                        {
                            b.Click.RaiseCanExecuteChanged();
                        }
                    }
                    if (EvaluateButton is object)
                        EvaluateButton.Raise(this);
                }
            }
        }


        public FooterViewModel Footer { get; set; }

        public ObservableCollection<PageElementViewModel> PageElements
        {
            get => pages;
            protected set
            {
                // Only the backing list is swapped; AddElements, SetupElement, TearDownElement and
                // IndexOfElement work on whichever list is current.
                pages = value;
                RaisePropertyChanged(nameof(PageElements));
            }
        }

        public int IndexOfElement(PageElementViewModel element)
        {
            // Returns -1 when the element is not in the flat list.
            return this.pages.IndexOf(element);
        }

        public int PageCount => pages.Count;

        /// <summary>
        /// When set, it replaces the blockingItems count as the source of NavigationBlocked, while
        /// blockingItems is still kept up to date.
        /// </summary>
        protected INavigationBlockedStrategy NavigationStrategy { get; set; }

        public WizardStatusViewModel Header { get; protected set; }

        public WizardStatusViewModel WizardStatusViewModel { get; set; }

        public bool HidesBackNavigation { get; set; }

        public bool ShowSpinnerOnLastButton { get; set; }

        public bool IsDisplayingDialog
        {
            get => isDisplayingDialog;
            protected set
            {
                isDisplayingDialog = value;
                OnIsDisplayingDialogChanged();
            }
        }

        public bool IsOnScreen { get; set; }

        /// <summary>
        /// Each recursive call compares the set size on its own. A nested subtree that changes
        /// blocking therefore raises OnNavigationBlockedChanged once for itself and again at each
        /// outer level: a blocking A with a blocking child B raises twice, going 1 to 2 inside and
        /// 0 to 2 outside.
        /// </summary>
        protected void AddElements(IEnumerable<PageElementViewModel> elements)
        {
            if (elements is null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            //In this case, these values are used to determine 
            //if the navigation blocked state changes.
            int blockingItemsCount = blockingItems.Count;

            foreach (var child in elements)
            {
                SetupElement(child);
                AddElements(child.ChildElements);
            }

            //Raise blocking of navigation when child items change.
            if (blockingItemsCount != blockingItems.Count)
            {
                OnNavigationBlockedChanged();
            }
        }

        /// <summary>
        /// Appends at the end of the flat list, so order in pages follows the order of calls.
        /// Elements already blocking go into blockingItems now; later changes arrive through
        /// BlocksNavigationChanged.
        /// </summary>
        protected virtual void SetupElement(PageElementViewModel child)
        {
            child.BlocksNavigationChanged += Child_BlocksNavigationChanged;
            child.ChildAdded += Child_ChildAdded;
            child.ChildRemoved += Child_ChildRemoved;
            if (child.BlocksNavigation)
            {
                blockingItems.Add(child);
            }
            child.Page = this;
            pages.Add(child);
        }

        protected void RemoveElements(IEnumerable<PageElementViewModel> elements)
        {
            if (elements is null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            // ToArray snapshots the input because TearDownElement removes from pages, and Dispose
            // passes pages itself; enumerating a collection while it changes would throw.
            foreach (var child in elements.ToArray())
            {
                TearDownElement(child);
                // Children are torn down after their parent, mirroring AddElements, but this
                // method never raises OnNavigationBlockedChanged.
                RemoveElements(child.ChildElements);
            }
        }

        /// <summary>
        /// Returns whether the child was in pages. The child leaves blockingItems only when
        /// BlocksNavigation is true now; if it had turned false, Child_BlocksNavigationChanged
        /// already removed it. The child's own children are not touched here.
        /// </summary>
        protected virtual bool TearDownElement(PageElementViewModel child)
        {
            child.BlocksNavigationChanged -= Child_BlocksNavigationChanged;
            child.ChildAdded -= Child_ChildAdded;
            child.ChildRemoved -= Child_ChildRemoved;
            child.Page = null;
            var result = pages.Remove(child);

            if (child.BlocksNavigation)
            {
                blockingItems.Remove(child);
            }

            return result;
        }

        protected virtual void CancelFlow()
        {
            NavigationWillOccur();
            // Detaches the wizard status from the flow manager's step events before the page
            // closes, so it stops reacting to later steps.
            if (this.WizardStatusViewModel != null)
            {
                (Mvx.GetSingleton<INavigationFlowManager>() as AutoNavigationFlowManager).CurrentStepChanged -= this.WizardStatusViewModel.OnCurrentStepChanged;
            }
            Close(this);
        }

        /// <summary>
        /// Loads this item's data
        /// </summary>
        /// <returns></returns>
        public virtual async Task LoadDataAsync()
        {
            // A second call while loading returns at once without waiting; its caller gets no
            // separate DataLoaded, only the one from the running load.
            if (isLoadingData)
            {
                return;
            }

            isLoadingData = true;

            try
            {
                var elements = await CreateItems();
                Reload(elements);
            }
            finally
            {
                // Runs even when CreateItems or Reload throws: the flag is cleared,
                // OnItemsCreatedAsync runs and DataLoaded is raised before the exception leaves
                // the method.
                isLoadingData = false;
                OnItemsCreatedAsync();
                OnDataLoaded();
            }
        }

        protected virtual void OnItemsCreatedAsync()
        {
            //Optionally override
        }

        public void Reload(IEnumerable<PageElementViewModel> elements)
        {
            // Tears down a snapshot of every current element, nested ones included, before adding
            // the new set.
            this.RemoveElements(this.pages.ToArray());
            this.AddElements(elements);
            // AddElements signals only when the blocking count moved, and it stays at 0 when no
            // element blocks, so the footer navigation commands are re-queried here regardless.
            this.ReEvaluateNavigationCommands();
        }

        protected LabelViewModel CreateTitle(StringsIds title) =>
                new LabelViewModel
                {
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.Title,
                    Text = title
                };

        protected virtual void NavigationWillOccur()
        {
            //Stub for derived implementations
        }

        protected virtual void SetupElementChild(PageElementViewModel element, PageElementViewModel child)
        {
            // Example: a parent at index 3 in PageElements with the child at index 1 of its
            // ChildElements gives addIndex 3 + 1 + 1 = 5, right after the parent's first child at
            // 4.
            int index = PageElements.IndexOf(element);
            int addIndex = index + element.ChildElements.IndexOf(child) + 1;

            // A child added later is inserted into PageElements and its events and blocking
            // state are wired the way SetupElement wires them.
            int blockingItemsCount = blockingItems.Count;
            child.BlocksNavigationChanged += Child_BlocksNavigationChanged;
            child.ChildAdded += Child_ChildAdded;
            child.ChildRemoved += Child_ChildRemoved;
            if (child.BlocksNavigation)
            {
                blockingItems.Add(child);
            }
            child.Page = this;
            // Only the child itself is inserted; its own ChildElements are not walked as
            // AddElements does.
            PageElements.Insert(addIndex, child);

            if (blockingItemsCount != blockingItems.Count)
            {
                OnNavigationBlockedChanged();
            }
        }

        protected virtual void TearDownElementChild(PageElementViewModel element, PageElementViewModel child)
        {
            // Undoes what SetupElementChild wired, so a removed child no longer blocks navigation.
            int blockingItemsCount = blockingItems.Count;
            // Removes only the child itself, not its descendants.
            TearDownElement(child);

            if (blockingItemsCount != blockingItems.Count)
            {
                OnNavigationBlockedChanged();
            }
        }

        protected Action<DialogViewModel> CreateDefaultDialogCompletionHandler()
        {
            // Whichever button closed the dialog, the flag is cleared, which raises
            // IsDisplayingDialogChanged, and then DataLoaded is raised again.
            return new Action<DialogViewModel>((dlg) =>
            {
                //Ignores button press - Always closes when button is pressed.
                IsDisplayingDialog = false;
                OnDataLoaded();
            });
        }

        internal bool RemoveChild(PageElementViewModel child)
        {
            // Returns whether the child was in the flat list; unlike TearDownElementChild, it
            // raises no navigation change.
            return TearDownElement(child);
        }

        private void ReEvaluateNavigationCommands()
        {
            // Only footer buttons of type Navigation are re-queried; the page's own Buttons
            // collection is not.
            foreach (var x in Footer.ButtonList.Where(x => x.ButtonType == ToolbarButtonType.Navigation))
            {
                x.Click.RaiseCanExecuteChanged();
            }
        }

        private void Child_BlocksNavigationChanged(object sender, EventArgs e)
        {
            // BlocksNavigation's setter raises on every assignment, so this can run with no real
            // change, such as true set to true. The set then stays the same, but
            // OnNavigationBlockedChanged is still called.
            if (sender is PageElementViewModel page)
            {
                if (page.BlocksNavigation && !blockingItems.Contains(page))
                {
                    blockingItems.Add(page);
                }
                else if (!page.BlocksNavigation)
                {
                    blockingItems.RemoveWhere(x => x == page);
                }
                OnNavigationBlockedChanged();
            }
        }

        private void Buttons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add re-queries just the new buttons, and Reset re-queries whatever remains, which
            // after Clear is nothing. Remove needs no work, and Replace and Move throw.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    SetupButtons(e.NewItems.AsToolbarButtonViewModelEnumerable());
                    break;
                case NotifyCollectionChangedAction.Reset:
                    SetupButtons(Buttons);
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                default:
                    throw new NotSupportedException(
                        "Please use Add or Remove actions on buttons. Other operations a not currently supported");
                case NotifyCollectionChangedAction.Remove:
                    break;
            }
        }

        private static void SetupButtons(IEnumerable<ToolbarButtonViewModel> buttons)
        {
            foreach (var item in buttons)
            {
                if (item.Click is object)
                {
                    //Foce re-evaluation
                    item.Click.RaiseCanExecuteChanged();
                }
            }
        }

        private void Child_ChildAdded(object sender, ChildElementEventArgs e)
        {
            // The sender is the parent element whose ChildElements changed; its position in
            // PageElements decides where the child is inserted.
            var parent = (sender as PageElementViewModel);
            SetupElementChild(parent, e.Element);
        }

        private void Child_ChildRemoved(object sender, ChildElementEventArgs e)
        {
            var parent = (sender as PageElementViewModel);
            TearDownElementChild(parent, e.Element);
        }

        private void DemoModeHelper_IsInDemoModeChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsInDemoMode));
        }

        ~PageViewModelBase()
        {
            // From the finalizer only the disposed flag is set; managed teardown runs only through
            // Dispose().
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return here, so teardown runs at most once.
            if (isDisposed)
            {
                return;
            }

            if(disposing)
            {
                // Dropping all subscribers means no handler hears of navigation changes caused by
                // the teardown below.
                NavigationBlockedChanged = null;

                if (pages is object)
                {
                    // RemoveElements snapshots its input, so passing pages while it is emptied is
                    // allowed; afterwards PageElements returns null.
                    RemoveElements(pages);
                    pages = null;
                }
                if (Buttons is object)
                {
                    Buttons.CollectionChanged -= Buttons_CollectionChanged;
                    Buttons = null;
                }

                DemoModeHelper.IsInDemoModeChanged -= DemoModeHelper_IsInDemoModeChanged;
            }

            isDisposed = true;
        }
    }
}
