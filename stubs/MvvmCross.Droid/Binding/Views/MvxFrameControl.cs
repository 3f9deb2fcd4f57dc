// Stand-in for MvvmCross 5.1 (not served): a frame that is a bindable view of its own.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// Its binding context inflates with its context's layout inflater; a template named in the
    /// layout is inflated into it when the data context is first set.
    /// </summary>
    public class MvxFrameControl : FrameLayout, IMvxBindingContextOwner
    {
        private readonly int _templateId;

        public MvxFrameControl(Context context, IAttributeSet attrs)
            : this(MvxAttributeHelpers.ReadListItemTemplateId(context, attrs), context, attrs)
        {
        }

        public MvxFrameControl(int templateId, Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            _templateId = templateId;
            BindingContext = new MvxAndroidBindingContext(context, context as IMvxLayoutInflaterHolder);
            this.DelayBind(() =>
            {
                if (Content == null && _templateId != 0)
                {
                    Content = this.BindingInflate(_templateId, this);
                }
            });
        }

        protected MvxFrameControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public IMvxBindingContext BindingContext { get; set; }

        protected View Content { get; set; }

        [MvxSetToNullAfterBinding]
        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }
    }
}
