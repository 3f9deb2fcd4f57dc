using System;
using System.Collections.Generic;
using System.Linq;

namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// Strategy for elements that can change the navigation to be blocked or not blocked
    /// </summary>
    public interface INavigationBlockedStrategy
    {
        /// <summary>
        /// Is navigation blocked by this strategy
        /// </summary>
        bool IsNavigationBlocked();
    }

    /// <summary>
    /// Reads the elements on every call through a provider, so the strategy always sees the page's
    /// current collection.
    /// </summary>
    public abstract class AbstractSelectedItemStrategy : INavigationBlockedStrategy
    {
        private readonly Func<IEnumerable<PageElementViewModel>> elementsProvider;

        protected AbstractSelectedItemStrategy(Func<IEnumerable<PageElementViewModel>> elementsProvider)
        {
            this.elementsProvider = elementsProvider ?? throw new ArgumentNullException(nameof(elementsProvider));
        }

        public bool IsNavigationBlocked()
        {
            // A provider that returns null is treated as an empty list rather than an error.
            var items = elementsProvider() ?? Enumerable.Empty<PageElementViewModel>();
            return IsNavigationBlocked(items);
        }

        protected abstract bool IsNavigationBlocked(IEnumerable<PageElementViewModel> elements);
    }

    /// <summary>
    /// Strategy that checks if any element is selected
    /// </summary>
    public class AnySelectedItemStrategy : AbstractSelectedItemStrategy
    {
        public AnySelectedItemStrategy(Func<IEnumerable<PageElementViewModel>> elementsProvider)
            : base(elementsProvider)
        {
        }

        /// <summary>
        /// Navigation is allowed once at least one selectable element is selected and is not itself
        /// blocking; an empty list blocks.
        /// </summary>
        protected override bool IsNavigationBlocked(IEnumerable<PageElementViewModel> elements) => !elements
            .Any(x => x is ISelectableItemPageElement &&
                      (x as ISelectableItemPageElement).IsSelected && !x.BlocksNavigation);
    }

    /// <summary>
    /// Strategy that checks if all elements are selected
    /// </summary>
    public class AllItemsSelectedStrategy : AbstractSelectedItemStrategy
    {
        public AllItemsSelectedStrategy(Func<IEnumerable<PageElementViewModel>> elementsProvider)
            : base(elementsProvider)
        {
        }

        /// <summary>
        /// Non-selectable elements are ignored; with no selectable elements All is true, so
        /// navigation is not blocked.
        /// </summary>
        protected override bool IsNavigationBlocked(IEnumerable<PageElementViewModel> elements) => !elements
            .Where(x => x is ISelectableItemPageElement)
            .All(x => (x as ISelectableItemPageElement).IsSelected && !x.BlocksNavigation);
    }

    public class CompositeNavigationBlockedStrategy : INavigationBlockedStrategy
    {
        private readonly IEnumerable<INavigationBlockedStrategy> strategies;

        public CompositeNavigationBlockedStrategy(IEnumerable<INavigationBlockedStrategy> strategies)
        {
            this.strategies = strategies ?? throw new ArgumentNullException(nameof(strategies));
        }

        public bool IsNavigationBlocked()
        {
            // Stops at the first strategy that blocks; an empty list never blocks.
            foreach (var item in this.strategies)
            {
                if (item.IsNavigationBlocked())
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Strategy with manual setting of blocked navigation behaviour
    /// </summary>
    public class ManualNavigationBlockedStrategy : INavigationBlockedStrategy
    {
        private Action navigationChangedCallback;

        public ManualNavigationBlockedStrategy(Action navigationChangedCallback)
        {
            this.navigationChangedCallback = navigationChangedCallback;
        }

        private bool isNavigationBlockedValue;

        /// <summary>
        /// Gets/sets if navigation should be blocked or not
        /// </summary>
        public bool IsNavigationBlockedValue
        {
            get => isNavigationBlockedValue;
            set
            {
                // The callback runs on every assignment, including one that does not change the
                // value.
                isNavigationBlockedValue = value;
                navigationChangedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Is navigation blocked by this strategy
        /// </summary>
        /// <returns></returns>
        public bool IsNavigationBlocked() => this.IsNavigationBlockedValue;
    }
}
