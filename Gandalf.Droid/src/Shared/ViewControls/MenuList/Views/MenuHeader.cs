/*
 * Shows a menu group's header text as a left-aligned, vertically centred label on the theme's
 * Background3 colour. Its text and UI test identifier are bound from the group's HeaderText.
 * MenuItemDecoration checks for this type to leave headers, and the rows just above them, without
 * a divider.
 */
using System.Linq.Expressions;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.MenuList.Views
{
    public class MenuHeader : LabelBase<MenuHeader, MenuItemGroupViewModel>
    {
        public MenuHeader(Android.Content.Context context) : base(context)
        {
            Initialize();
        }

        public MenuHeader(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public MenuHeader(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Only a left inset is set; top, right and bottom padding are zero.
            this.SetPadding(Context.GetPxValue(21), 0, 0, 0);

            this.SetTextStyle(SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft);
            this.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            // Gravity mode makes the text alignment follow the Gravity flags set just above.
            this.TextAlignment = TextAlignment.Gravity;
            this.SetBackgroundColor(SharedThemeManager.LightTheme.Background3.ToDroidColor());
        }

        protected override void OnPrepareControl(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<MenuHeader, MenuItemGroupViewModel> set)
        {
            set.Bind(this).For(t => t.Text).To(vm => vm.HeaderText.Text);

            // Exposes HeaderText.UITestID as the view's test identifier so UI tests can find the
            // header.
            set.Bind(this).For(v => v.BindTestIdentifier()).To(vm => vm.HeaderText.UITestID);
        }
    }
}
