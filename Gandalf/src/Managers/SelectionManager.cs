/*
 * Tracks which selectable elements of a page owner are selected and keeps the owner's element list
 * in step. A selected item's ChildElements are inserted right after its PageElement and removed
 * when it is deselected. Selection is single by default; with AllowMultiSelect, items marked
 * ClearsSelectionOnSelect still act exclusively. With autoTrack, elements added to or removed from
 * the owner are tracked or untracked automatically.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.Managers {
        public class SelectionManager : IDisposable {
        /// <summary>
        /// Set while Choice_SelectedChanged changes other items, so any SelectedChanged raised
        /// during that work returns early instead of re-entering the logic.
        /// </summary>
        private bool isUpdatingSelections;
        private IPageElementOwner owner;
        private readonly HashSet<ISelectableItemPageElement> selectedItems = new HashSet<ISelectableItemPageElement>();

        public SelectionManager(IPageElementOwner owner, bool autoTrack = false)
        {
            this.owner = owner;

            foreach (var element in owner.Elements.OfType<ISelectableItemPageElement>())
                Track(element);

            if (autoTrack)
                owner.Elements.CollectionChanged += Owner_Elements_CollectionChanged;
        }

        private void Owner_Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                        if (item is ISelectableItemPageElement element) Track(element);

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                        if (item is ISelectableItemPageElement element) UnTrack(element);

                    break;

                // Reset leaves tracking unchanged, while Replace and Move fall through to the
                // default case and throw.
                case NotifyCollectionChangedAction.Reset:
                    break;

                default:
                    throw new NotSupportedException("Please use Add or Remove actions on items. Other operations a not currently supported");
            }
        }

        public event EventHandler SelectionChanged;

        private void OnSelectionChanged() {
            SelectionChanged.Raise<EventArgs>(this, EventArgs.Empty);
        }

        public bool AllowMultiSelect { get; set; }

        public IEnumerable<ISelectableItemPageElement> SelectedItems => selectedItems.AsEnumerable();

        public int SelectedItemsCount => selectedItems.Count;

        public void Track(ISelectableItemPageElement choice)
        {
            if(choice == null) return;
            choice.SelectedChanged += Choice_SelectedChanged;
            // An element that is already selected when tracked joins the set without running the
            // selection logic, so its children are not inserted here.
            if(choice.IsSelected)
                selectedItems.Add(choice);
        }

        public void UnTrack(ISelectableItemPageElement choice)
        {
            if(choice == null) return;
            choice.SelectedChanged -= Choice_SelectedChanged;
            if(choice.IsSelected)
                selectedItems.Remove(choice);
        }

        private void Choice_SelectedChanged(object sender, EventArgs e)
        {
            if(isUpdatingSelections) return;

            var choice = sender as ISelectableItemPageElement;
            if(choice == null) return;

            try
            {
                isUpdatingSelections = true;
                if(choice.IsSelected)
                {
                    // In single-select mode, or when the new choice is exclusive, every previously
                    // selected item is deselected and has its children removed before the choice
                    // is added.
                    if(!AllowMultiSelect || choice.ClearsSelectionOnSelect)
                    {
                        foreach(var item in selectedItems.ToArray())
                        {
                            item.IsSelected = false;
                            foreach(var childElement in item.ChildElements)
                                owner.Elements.Remove(childElement);
                        }
                        selectedItems.Clear();
                    }
                    else if(!choice.ClearsSelectionOnSelect)
                    {
                        // In multi-select mode a normal choice pushes out only exclusive items,
                        // and other selected items stay.
                        foreach (var x in selectedItems.Where(x => x.ClearsSelectionOnSelect).ToArray()) 
                        {
                            selectedItems.Remove(x);
                            x.IsSelected = false;
                            foreach(var childElement in x.ChildElements)
                                owner.Elements.Remove(childElement);
                        }
                    }

                    selectedItems.Add(choice);

                    // Children go right after the element, so an element at index 2 with two
                    // children places them at 3 and 4. If PageElement is not in the list, IndexOf
                    // gives -1 and the children go at the start.
                    var index = owner.Elements.IndexOf(choice.PageElement)+1;
                    foreach(var childElement in choice.ChildElements)
                        owner.Elements.Insert(index++, childElement);
                }
                else
                {
                    selectedItems.Remove(choice);
                    foreach(var childElement in choice.ChildElements)
                        owner.Elements.Remove(childElement);
                }
            }
            finally
            {
                // Runs even when a step throws, so SelectionChanged fires for every handled
                // selection change.
                isUpdatingSelections = false;
                OnSelectionChanged();
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Setting owner to null makes later Dispose calls do nothing. The finalizer passes
            // false and releases nothing.
            if (disposing && owner != null)
            {
                owner.Elements.CollectionChanged -= Owner_Elements_CollectionChanged;

                foreach (var element in owner.Elements.OfType<ISelectableItemPageElement>())
                    UnTrack(element);

                owner = null;
            }
        }

        ~SelectionManager()
        {
            Dispose(false);
        }
    }
}
