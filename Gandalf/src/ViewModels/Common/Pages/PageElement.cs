using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Common;
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.Common.Pages
{
    // Represents a Child item in the ChildElements collection has been added or removed
    public sealed class ChildElementEventArgs : EventArgs
    {
        public ChildElementEventArgs(PageElementViewModel element) => Element = element;

        // Gets/sets element changed
        public PageElementViewModel Element { get; set; }
    }

    /// <summary>
    /// Element in a page tree; added and removed children are reported upward through ChildAdded
    /// and ChildRemoved so the owning page can flatten them.
    /// </summary>
    public abstract class PageElementViewModel : MvxViewModel, IPageElementOwner, IDisposable
    {
        private bool blocksNavigation;
        /// <summary>
        /// Held weakly so that an element does not keep its page alive.
        /// </summary>
        private WeakReference page;
        private float indentationLevel;
        ObservableCollection<PageElementViewModel> IPageElementOwner.Elements => ChildElements;

        public event EventHandler BlocksNavigationChanged;
        public event EventHandler<ChildElementEventArgs> ChildAdded;
        public event EventHandler<ChildElementEventArgs> ChildRemoved;

        protected void OnBlocksNavigationChanged()
        {
            BlocksNavigationChanged.Raise(this, EventArgs.Empty);
        }


        /// <summary>
        /// Occurs when a child element has been added.
        /// </summary>
        protected void OnChildAdded(ChildElementEventArgs args)
        {
            ChildAdded.Raise(this, args);
        }

        /// <summary>
        /// Occurs when a child element has been removed.
        /// </summary>
        protected void OnChildRemoved(ChildElementEventArgs args)
        {
            ChildRemoved.Raise(this, args);
        }

        /// <summary>
        /// Indicates this page element blocks back/foward
        /// </summary>
        public virtual bool BlocksNavigation
        {
            get => blocksNavigation;
            set
            {
                // Listeners are notified even when the value is unchanged, which the page uses to
                // re-check its blocking set.
                blocksNavigation = value;
                OnBlocksNavigationChanged();
            }
        }

        /// <summary>
        /// Gets/sets indentation for items and their child elements (if any)
        /// </summary>
        public float IndentationLevel
        {
            get => indentationLevel;
            set => this.SetProperty(ref indentationLevel, value);
        }

        /// <summary>
        /// Gets/sets child elements for this element
        /// </summary>
        public ObservableCollection<PageElementViewModel> ChildElements { get; private set; }
            = new ObservableCollection<PageElementViewModel>();

        /// <summary>
        /// The page the element is currently on. If the page is re-used certain elements may 
        /// have this set to null, so always check for null.
        /// </summary>
        internal PageViewModelBase Page
        {
            get => page is null || page.IsAlive == false ? null : page.Target as PageViewModelBase;
            set => page = value is null ? null : new WeakReference(value);
        }

        /// <summary>
        /// Utility method to setup a child consistently. Used in ChildElements.CollectionChanged
        /// </summary>
        protected virtual void SetupChild(PageElementViewModel child)
        {
            // Each level nests one step deeper than its parent, so a child of a level 1 element
            // gets level 2.
            child.IndentationLevel = IndentationLevel + 1;
        }

        /// <summary>
        /// Utility method to tear down a child. Used in ChildElements.CollectionChanged
        /// </summary>
        protected virtual void TearDownChild(PageElementViewModel child)
        {
            //Stub for inherited classes
        }

        protected PageElementViewModel()
        {
            ChildElements.CollectionChanged += ChildElements_CollectionChanged;
        }

        private void ChildElements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (PageElementViewModel x in e.NewItems)
                    {
                        SetupChild(x);
                        OnChildAdded(new ChildElementEventArgs(x));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (PageElementViewModel x in e.OldItems)
                    {
                        TearDownChild(x);
                        OnChildRemoved(new ChildElementEventArgs(x));
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                // Clear() raises Reset and therefore throws; children must be removed one at a
                // time.
                case NotifyCollectionChangedAction.Reset:
                default:
                    throw new NotSupportedException(
                        "Please use Add or Remove actions on children. Other operations a not currently supported");
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && ChildElements is object)
            {
                ChildElements.CollectionChanged -= ChildElements_CollectionChanged;
                // After disposal ChildElements is null, so code that walks children must not run
                // on a disposed element.
                ChildElements = null;
            }
        }

        ~PageElementViewModel()
        {
            Dispose(false);
        }
    }
}
