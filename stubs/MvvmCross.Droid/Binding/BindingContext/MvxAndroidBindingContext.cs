// Stand-in for MvvmCross 5.1 (not served): the binding context of an Android view, which inflates layouts.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Binders;
using MvvmCross.Binding.Droid.Views;

namespace MvvmCross.Binding.Droid.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }

        View BindingInflate(int resourceId, ViewGroup viewGroup);

        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToParent);
    }

    /// <summary>
    /// Inflates in the context of the holder's layout inflater, binding each view's MvxBind
    /// (MvxLayoutInflater); while it does, it is the current binding context
    /// (MvxAndroidBindingContextHelpers.Current), so views made by the inflation can join it.
    /// </summary>
    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null)
            : base(source)
        {
            DroidContext = droidContext;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        protected Context DroidContext { get; }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup)
        {
            return BindingInflate(resourceId, viewGroup, viewGroup != null);
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToParent)
        {
            var inflater = new MvxLayoutInflater((LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(DroidContext)).Context, this);
            MvxAndroidBindingContextHelpers.Push(this);
            try
            {
                return inflater.Inflate(resourceId, viewGroup, attachToParent);
            }
            finally
            {
                MvxAndroidBindingContextHelpers.Pop();
            }
        }
    }

    public static class MvxAndroidBindingContextHelpers
    {
        [ThreadStatic]
        private static Stack<IMvxAndroidBindingContext> _inflating;

        /// <summary>
        /// The binding context inflating a layout on this thread, or null.
        /// </summary>
        public static IMvxAndroidBindingContext Current()
        {
            return _inflating != null && _inflating.Count > 0 ? _inflating.Peek() : null;
        }

        internal static void Push(IMvxAndroidBindingContext context)
        {
            (_inflating ??= new Stack<IMvxAndroidBindingContext>()).Push(context);
        }

        internal static void Pop()
        {
            _inflating.Pop();
        }
    }

    public static class MvxAndroidBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            return AndroidContext(owner).BindingInflate(resourceId, viewGroup);
        }

        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToParent)
        {
            return AndroidContext(owner).BindingInflate(resourceId, viewGroup, attachToParent);
        }

        private static IMvxAndroidBindingContext AndroidContext(IMvxBindingContextOwner owner)
        {
            return owner.BindingContext as IMvxAndroidBindingContext
                   ?? throw new InvalidOperationException(owner.GetType().Name + " has no Android binding context to inflate with");
        }
    }
}
