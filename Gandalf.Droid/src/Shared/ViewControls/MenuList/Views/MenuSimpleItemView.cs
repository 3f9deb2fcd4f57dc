/*
 * Builds one menu row from a badge, a left icon, a text label and a right icon in a relative
 * layout, and binds them to a MenuItemViewModel. Every constructor runs Initialize, which creates
 * and places the children. Bindings are declared only once inflation finishes, and are deferred
 * through DelayBind. Changes to either icon name reach this view's own properties and rebuild the
 * label's text colors, and UserDisabled dims all four children together.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf;
using Gandalf.Droid;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;


namespace Gandalf.Droid.Shared.ViewControls.MenuList.Views
{
    [Register("gandalf.droid.shared.viewcontrols.menulist.views.MenuSimpleItemView")]
    public class MenuSimpleItemView : BaseMenuItemView<MenuItemViewModel>
    {
        ImageControl _icon;
        ImageControl _iconRight;
        LabelControl _label;
        GNBadge _badge;
        bool _userDisabled;

        public MenuSimpleItemView (Context context) : base(context)
        {
            Initialize();
        }

        public MenuSimpleItemView (Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public MenuSimpleItemView (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            _badge = ViewGroupExtensions.InitAndAdd<GNBadge>(this);
            // The left icon gets the fixed id menu_item_icon because the label's RightOf rule in
            // SetupLayout refers to _icon.Id. No id is passed for the other children here.
            _icon = ViewGroupExtensions.InitAndAdd<ImageControl>(this, Resource.Id.menu_item_icon);
            _iconRight = ViewGroupExtensions.InitAndAdd<ImageControl>(this);
            _label = ViewGroupExtensions.InitAndAdd<LabelControl>(this);

            // These three children take on the row's pressed and other drawable states, so the
            // color list set on the label reacts to touches anywhere on the row. The badge is not
            // included.
            _icon.DuplicateParentStateEnabled = true;
            _iconRight.DuplicateParentStateEnabled = true;
            _label.DuplicateParentStateEnabled = true;

            SetupLayout();
        }

        void SetupLayout()
        {
            // A size of -2 is Android's wrap-content value. Every child is centered vertically.
            // Only the label and the right icon get horizontal rules, so the badge and the left
            // icon both start from the parent's left edge.
            _badge.AddRelativeLayoutParams(-2, -2).AppendRule(LayoutRules.CenterVertical).AppendMargins(Context.GetPxValue(4), 0, Context.GetPxValue(8), 0);
            _icon.AddRelativeLayoutParams(-2, -2).AppendRule(LayoutRules.CenterVertical).AppendMargins(_firstViewLeftPadding, 0, Context.GetPxValue (20), 0);
            _label.AddRelativeLayoutParams(-2, -2).AppendRule(LayoutRules.CenterVertical).AppendRule(LayoutRules.RightOf, _icon.Id).AppendMargins(0, 0, Context.GetPxValue (20), 0);
            _iconRight.AddRelativeLayoutParams(-2, -2).AppendRule(LayoutRules.CenterVertical).AppendRule(LayoutRules.AlignParentRight).AppendMargins(0, 0, Context.GetPxValue (20), 0);

        }

        /// <summary>
        /// Only the label's text color is replaced here. The method runs from the IconName and
        /// IconRightName setters, not during Initialize.
        /// </summary>
        void SetupColorStates()
        {
            ColorStateList colorStateList = GetPressedColorStates();
            _label.SetTextColor(colorStateList);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // DelayBind defers these bindings until the view has a binding context. Bindings to
            // this view itself (IconName, IconRightName, UserDisabled) route view model changes
            // into the setters below.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<MenuSimpleItemView, MenuItemViewModel>();
                set.Bind(_label).To(vm => vm.TextModel);
                set.Bind(_icon).For("ImageSrc").To(vm => vm.Icon.IconName);
                set.Bind(_icon).For("Tint").To(vm => vm.Icon.NormalColor);
                set.Bind(_icon).For(v => v.BindTestIdentifier()).To(vm => vm.Icon.UITestID);
                set.Bind().For(t => t.IconName).To(vm => vm.Icon.IconName);

                set.Bind(_iconRight).For("ImageSrc").To(vm => vm.IconRight.IconName);
                set.Bind(_iconRight).For("Tint").To(vm => vm.IconRight.NormalColor);
                set.Bind().For(t => t.IconRightName).To(vm => vm.IconRight.IconName);

                set.Bind(_badge).To(vm => vm.Badge);
                set.Bind(_badge).For("Visible").To(vm => vm.ShowBadge);

                set.Bind().For(t => t.UserDisabled).To(vm => vm.UserDisabled);

                set.Apply();
            });
        }

        string _iconName;
        public string IconName {
            get { return _iconName; }
            set
            {
                this.SetProperty(ref _iconName, value, obj => SetupColorStates());
            }
        }

        string _iconRightName;
        public string IconRightName
        {
            get { return _iconRightName; }
            set
            {
                this.SetProperty(ref _iconRightName, value, obj => SetupColorStates());
            }
        }

        public bool UserDisabled
        {
            get { return _userDisabled;}
            set
            {
                _userDisabled = value;
                // True sets every child to 0.3 opacity and false sets it back to 1. For example,
                // UserDisabled = true leaves the badge, both icons and the label at 30%. Only
                // opacity is changed here.
                _badge.Alpha = _userDisabled ? 0.3f : 1;
                _icon.Alpha = _userDisabled ? 0.3f : 1;
                _label.Alpha = _userDisabled ? 0.3f : 1;
                _iconRight.Alpha = _userDisabled ? 0.3f : 1;
            }
        }
    }
}
