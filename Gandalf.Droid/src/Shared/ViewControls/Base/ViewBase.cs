/*
 * Plain View that owns an MvvmCross Android binding context but keeps its data context live only
 * while attached to a window. While detached, an assigned data context is parked in a cache and
 * the binding context holds null. On attach the cached value is restored; on detach the current
 * one is cached again and cleared. No bindings are created here, and disposal clears bindings and
 * drops the cache.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.ViewControls.Base
{
    /// <summary>
    /// https://github.com/MvvmCross/MvvmCross/wiki/Using-custom-controls
    /// </summary>
    public class ViewBase : View, IMvxBindingContextOwner
    {
        /// <summary>
        /// Holds the data context while the view is detached from a window.
        /// </summary>
        private object _cachedDataContext;
        private bool _isAttachedToWindow;

        protected IMvxAndroidBindingContext AndroidBindingContext { get; private set; }

        public ViewBase(Context context) : base(context)
        {
            Initialize();
        }

        public ViewBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        /// <summary>
        /// This constructor also runs Initialize, so AndroidBindingContext is created as in the
        /// other constructors.
        /// </summary>
        public ViewBase(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            var layoutInflaterHolder = Context as IMvxLayoutInflaterHolder;
            if (layoutInflaterHolder != null)
            {
                BindingContext = new MvxAndroidBindingContext(Context, layoutInflaterHolder);
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // The flag is set first so that the assignment below reaches the binding context
            // instead of going back into the cache. A data context already present is not
            // replaced.
            _isAttachedToWindow = true;
            if (_cachedDataContext != null && DataContext == null)
                DataContext = _cachedDataContext;
        }

        protected override void OnDetachedFromWindow()
        {
            _cachedDataContext = DataContext;
            // The value is cleared while the attached flag is still true, so null goes to the
            // binding context and the value cached just above is kept.
            DataContext = null;
            base.OnDetachedFromWindow();
            _isAttachedToWindow = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BindingContext?.ClearAllBindings();
                _cachedDataContext = null;
            }
            base.Dispose(disposing);
        }

        public IMvxBindingContext BindingContext
        {
            get { return AndroidBindingContext; }
            set { AndroidBindingContext = (IMvxAndroidBindingContext)value; }
        }

        [MvxSetToNullAfterBinding]
        public object DataContext
        {
            get { return AndroidBindingContext.DataContext; }
            set
            {
                // Example: a value set before attaching lands in the cache with null in the
                // binding context, then moves across in OnAttachedToWindow.
                if (_isAttachedToWindow)
                    AndroidBindingContext.DataContext = value;
                else
                {
                    _cachedDataContext = value;
                    AndroidBindingContext.DataContext = null;
                }
            }
        }
    }
}
