/*
 * MvvmCross list row view that works like its base, except that any exception thrown while the
 * base detaches from the window is swallowed.
 */
using System;
using Android.Content;
using Android.Runtime;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Areas.Home.Cards
{
    public class CustomMvxListItemView : MvxListItemView
    {
        public CustomMvxListItemView(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object dataContext, int templateId)
            : base(context, layoutInflaterHolder, dataContext, templateId) { }

        /// <summary>
        /// Xamarin.Android calls this when it wraps a Java view that already exists in a new
        /// managed object.
        /// </summary>
        protected CustomMvxListItemView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer) { }

        protected override void OnDetachedFromWindow()
        {
            try
            {
                base.OnDetachedFromWindow();
            }
            catch (Exception)
            { }
        }
    }
}
