/*
 * Builds one menu row holding a text label and an Android switch, and binds them to a
 * MenuItemSwitchViewModel. Each constructor calls Initialize, which creates both children and lays
 * them out. Bindings are declared after inflation and deferred through DelayBind. The switch's
 * checked state is bound both ways, so toggling it writes SelectedValue back to the view model.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Switch = Android.Widget.Switch;

namespace Gandalf.Droid.Shared.ViewControls.MenuList.Views
{
    [Register("gandalf.droid.shared.viewcontrols.menulist.views.MenuSwitchItemView")]
    public class MenuSwitchItemView : BaseMenuItemView<MenuItemSwitchViewModel>
    {
        LabelControl _label;
        Switch _switch;

        public MenuSwitchItemView (Context context) : base(context)
        {
            Initialize();
        }

        public MenuSwitchItemView (Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public MenuSwitchItemView (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            _label = ViewGroupExtensions.InitAndAdd<LabelControl>(this);
            // The switch gets the fixed id menu_item_switch before SetupLayout runs, because the
            // label's LeftOf rule refers to _switch.Id.
            _switch = ViewGroupExtensions.InitAndAdd<Switch>(this, Resource.Id.menu_item_switch);

            SetupLayout();
        }

        void SetupLayout()
        {
            // A width of -1 is Android's match-parent value. With the label pinned left and
            // stopped by LeftOf at the switch, it fills the space between the left padding and the
            // switch.
            _label.AddRelativeLayoutParams(-1, -2).AppendRule(LayoutRules.CenterVertical).AppendRule(LayoutRules.AlignParentLeft).AppendRule(LayoutRules.LeftOf, _switch.Id).AppendMargins(_firstViewLeftPadding, 0, 0, 0);
            _switch.AddRelativeLayoutParams(-2, -2).AppendRule(LayoutRules.CenterVertical).AppendRule(LayoutRules.AlignParentRight).AppendMargins(0, 0, Context.GetPxValue(20), 0);
            _switch.TintDefaultColors();
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            this.DelayBind(() =>
            {
                MvxFluentBindingDescriptionSet<MenuSwitchItemView, MenuItemSwitchViewModel> set = this.CreateBindingSet<MenuSwitchItemView, MenuItemSwitchViewModel>();

                set.Bind(_label).To(vm => vm.TextModel);

                // Enabled follows the view model one way only, while Checked is two-way. The test
                // identifier is attached to the switch, not to the row.
                set.Bind(_switch).For(t => t.Enabled).To(vm => vm.SwitchViewModel.Enabled);
                set.Bind(_switch).For(t => t.Checked).To(vm => vm.SwitchViewModel.SelectedValue).TwoWay();
                set.Bind(_switch).For(v => v.BindTestIdentifier()).To(vm => vm.SwitchViewModel.UITestID);

                set.Apply();
            });
        }
    }
}
