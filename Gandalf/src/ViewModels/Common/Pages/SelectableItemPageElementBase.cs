using System;
using Common;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common.Pages
{
    public abstract class SelectableItemPageElementBase : PageElementViewModel, ISelectableItemPageElement
    {
        public event EventHandler SelectedChanged;

        /// <summary>
        /// Updates this elements <see cref="BlocksNavigation"/> and raises the <see cref="SelectedChanged"/> event
        /// </summary>
        /// <seealso cref="OnSelectedChanged"/>
        protected virtual void OnSelectedChanged()
        {
            // When disabled, BlocksNavigation is left for the subclass to manage, for example by
            // selection count in pickers.
            if (UpdateNavigationOnSelectedChanged)
            {
                BlocksNavigation = !IsSelected;
            }

            //This is intentional. UpdateNavigationOnSelectedChanged should only control the validity of BlocksNavigation, but allow for the notification to continue;
            SelectedChanged.Raise(this, EventArgs.Empty);
        }

        private bool isSelected;

        /// <summary>
        /// Gets/sets whether or not this element is selected
        /// </summary>
        public virtual bool IsSelected
        {
            get => isSelected;
            set
            {
                // An unchanged value raises nothing, so the navigation state is not re-applied.
                if (value == isSelected)
                    return;

                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
                OnSelectedChanged();
            }
        }

        /// <summary>
        /// Gets/sets if selecting this element will deselect sibling elements
        /// </summary>
        public bool ClearsSelectionOnSelect { get; set; }

        PageElementViewModel ISelectableItemPageElement.PageElement => this;

        /// <summary>
        /// Gets/sets the item associated with this element
        /// </summary>
        public object SelectedValue { get; set; }

        /// <summary>
        /// Gets/sets if <see cref="BlocksNavigation"/> should
        /// update on <see cref="OnSelectedChanged"/>
        /// </summary>
        protected bool UpdateNavigationOnSelectedChanged { get; set; } = true;
    }

    public abstract class SelectableItemPageElementBase<T> : SelectableItemPageElementBase
    {
        /// <summary>
        /// Hides the base SelectedValue without linking it, so the base and typed values are stored
        /// separately.
        /// </summary>
        public new T SelectedValue { get; set; }
    }
}
