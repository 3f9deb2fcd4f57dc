/*
 * Builds a vertical header that stacks, in order, a text label, an icon, a caption and an install
 * button. All four are bound to an RfuDetailsHeaderViewModel. The text label is also routed
 * through the TextViewModel property, so its visibility follows its content. Empty or missing text
 * collapses the label instead of leaving a blank gap.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.RFU;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.RFU.CellViews
{
    public class RfuDetailsHeaderCell : BindableLinearLayout
    {
        LabelControl _caption;
        LabelControl _text;
        ImageControl _icon;
        ButtonControl _installButton;

        LabelViewModel _textViewModel;

        public RfuDetailsHeaderCell(Context context) : base(context)
        {
            Initialize();
        }

        void RFUValidation_LongClick(object sender, View.LongClickEventArgs e)
        {
        }

        /// <summary>
        /// The order of the InitAndAdd calls sets the top-to-bottom order of the children in this
        /// vertical layout.
        /// </summary>
        void Initialize()
        {
            Orientation = Orientation.Vertical;
            this.AddLinearLayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            // The padding is 40 on the left and right and 5 on the top and bottom, converted to
            // device pixels.
            SetPadding(base.Context.GetPxValue(40), base.Context.GetPxValue(5), base.Context.GetPxValue(40), base.Context.GetPxValue(5));
            _text = this.InitAndAdd<LabelControl>();
            _icon = this.InitAndAdd<ImageControl>();
            _caption = this.InitAndAdd<LabelControl>();
            _installButton = this.InitAndAdd<ButtonControl>();

            SetupLayouts();
            SetupBindings();
        }

        void SetupLayouts()
        {
            // Each child gets only a bottom margin, so spacing accrues below each element: 24, 4,
            // 30 and 30 in turn.
            _text.AddLinearLayoutParams().AppendGravity().AppendMargins(0, 0, 0, base.Context.GetPxValue(24));
            _icon.AddLinearLayoutParams().AppendGravity().AppendMargins(0, 0, 0, base.Context.GetPxValue(4));
            _caption.AddLinearLayoutParams().AppendGravity().AppendMargins(0, 0, 0, base.Context.GetPxValue(30));
            _installButton.AddLinearLayoutParams().AppendGravity().AppendMargins(0, 0, 0, base.Context.GetPxValue(30));
        }

        void SetupBindings()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<RfuDetailsHeaderCell, RfuDetailsHeaderViewModel>();

                set.Bind(_icon)
                   .For("ImageSrc")
                   .To(vm => vm.Icon.IconName);

                // This binds the icon's test identifier alongside its image, both taken from the
                // same Icon object.
                set.Bind(_icon)
                   .For(v => v.BindTestIdentifier())
                   .To(vm => vm.Icon.UITestID);

                set.Bind(_caption)
                   .To(vm => vm.Caption);

                set.Bind(_text)
                   .To(vm => vm.Text);

                set.Bind(_installButton)
                   .To(vm => vm.InstallButton);

                // The same Text value bound to _text is also pushed into TextViewModel. Its setter
                // is what hides or shows the label.
                set.Bind(this)
                   .For(v => v.TextViewModel)
                   .To(vm => vm.Text);

                set.Apply();
            });
        }




        /// <summary>
        /// The label is collapsed (Gone, not Invisible) when the view model is null, when its Text
        /// is null, or when the string is empty or whitespace. For example, "  " hides it and
        /// "Ready" shows it. Gone frees the label's space, though its 24-pixel bottom margin is
        /// laid out only when visible.
        /// </summary>
        void UpdateTextVisibility(LabelViewModel newViewModel)
        {
            if (newViewModel == null || newViewModel.Text == null)
            {
                _text.Visibility = ViewStates.Gone;
                return;
            }
            if (string.IsNullOrWhiteSpace(newViewModel.Text.Text))
            {
                _text.Visibility = ViewStates.Gone;
            }
            else
            {
                _text.Visibility = ViewStates.Visible;
            }
        }

        public LabelViewModel TextViewModel
        {
            get { return _textViewModel; }
            // SetProperty stores the value and receives UpdateTextVisibility as its callback for
            // the new view model.
            set { this.SetProperty(ref _textViewModel, value, UpdateTextVisibility); }
        }
    }
}
