/*
 * Shared base for menu row views. Every constructor runs the same setup: it makes the row
 * full-width with wrap-content height, pads it top and bottom by GetPxValue(10), marks it
 * clickable and stores a left inset for subclasses.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.Droid.Shared.TalriVia;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Droid.Shared.ViewControls.MenuList.Views
{
    public abstract class BaseMenuItemView<T> : GNRelativeLayout<T> where T : class, IMvxViewModel
    {
        /// <summary>
        /// Filled in from GetPxValue(30) during construction and not read in this class.
        /// </summary>
        protected int _firstViewLeftPadding;
        protected BaseMenuItemView(Context context)
            : base(context)
        {
            Initialize();
        }

        protected BaseMenuItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        protected BaseMenuItemView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.AddLinearLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            this.SetPadding(0, base.Context.GetPxValue(10), 0, base.Context.GetPxValue(10));
            _firstViewLeftPadding = Context.GetPxValue(30);
            this.Clickable = true;
        }

        protected ColorStateList GetPressedColorStates()
        {
            // Always built from the light theme's Element and Divider colours, for subclasses to
            // apply as a pressed-state colour list.
            return ColorStateListFactory.CreatePressedList(SharedThemeManager.LightTheme.Element, SharedThemeManager.LightTheme.Divider);
        }
    }
}
