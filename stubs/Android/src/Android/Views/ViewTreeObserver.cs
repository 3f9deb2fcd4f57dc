// Stand-in for Mono.Android (not served): Android.Views.ViewTreeObserver, hears about changes of a view tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Views
{
    /// <summary>
    /// The observer of a view tree; it hears of each layout of the tree's root.
    /// </summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        internal ViewTreeObserver()
        {
        }

        public event EventHandler GlobalLayout;

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        public bool IsAlive => true;

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Add(listener);

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => _listeners.Remove(victim);

        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim) => RemoveOnGlobalLayoutListener(victim);

        internal void Merge(ViewTreeObserver other)
        {
            _listeners.AddRange(other._listeners);
            GlobalLayout += other.GlobalLayout;
        }

        internal void DispatchOnGlobalLayout()
        {
            _listeners.ToList().ForEach(l => l.OnGlobalLayout());
            GlobalLayout?.Invoke(this, EventArgs.Empty);
        }
    }
}
