/*
 * Sets up the vertical menu list: a RecyclerView with a linear layout manager, the divider
 * decoration, a template selector, MenuListAdapter and its own binding context. Once a DataContext
 * arrives, the delayed bindings feed the MenuViewModel's Groups into ItemsSource and its
 * MenuItemClick command into ItemClick. Disposing clears those bindings.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;

using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.MenuList.Views;
using Gandalf.Extensions;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Attributes;
using MvvmCross.Core.ViewModels;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Android.Runtime;

namespace Gandalf.Droid.Shared.ViewControls.MenuList
{
    [Register("gandalf.droid.shared.viewcontrols.menulist.MenuListLayout")]
    public class MenuListLayout :  MvxRecyclerView,  IMvxBindingContextOwner
    {
        public MenuListLayout(Context context)
            : base(context, null)
        {
            Initialize();
        }

        public MenuListLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));

            AddItemDecoration(new MenuItemDecoration(Context));

            VerticalFadingEdgeEnabled = true;

            // Keys are view model types and values are layout ids, which MenuTemplateSelector also
            // uses as view types. It returns the first key the item is an instance of, so where
            // one listed type derives from another, the enumeration order decides.
            // MenuSimpleItemViewModel reuses the plain item layout.
            var type = new Dictionary<Type, int>();
            type.Add(typeof(MenuItemGroupViewModel), Resource.Layout.cell_menu_header);
            type.Add(typeof(MenuItemSwitchViewModel), Resource.Layout.cell_menu_switch_item);
            type.Add(typeof(ActivityMenuItemViewModel), Resource.Layout.menu_progress_item);
            type.Add(typeof(MenuItemViewModel), Resource.Layout.cell_menu_item);
            type.Add(typeof(MenuSimpleItemViewModel), Resource.Layout.cell_menu_item);
            // The header layout id doubles as the header view type, which is how IsHeader spots
            // group rows.
            var menuTemplateSelector = new MenuTemplateSelector(type, Resource.Layout.cell_menu_header);

            ItemTemplateSelector = menuTemplateSelector;
            Adapter = new MenuListAdapter();

            // The cast requires the hosting Context to implement IMvxLayoutInflaterHolder;
            // otherwise it throws.
            BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);

            this.DelayBind(() => this.SetupBindingsAndApply<MenuListLayout, MenuViewModel>(set =>
            {
                set.Bind().For(v => v.ItemsSource).To(vm => vm.Groups);
                set.Bind().For(v => v.ItemClick).To(vm => vm.MenuItemClick);
            }));
        }

        public override int SolidColor
        {
            get
            {
                // Reports the theme's divider colour as the solid background, which Android can
                // use when drawing the vertical fading edge.
                return SharedThemeManager.LightTheme.Divider.ToDroidColor().ToArgb();
            }
        }

        public IMvxBindingContext BindingContext
        {
            get;
            set;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BindingContext.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get { return BindingContext.DataContext; }
            set
            {
                BindingContext.DataContext = value;
            }
        }
    }
}
