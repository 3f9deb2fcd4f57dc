/*
 * A list row that shows one paragraph. It holds a full-width label. Once the data context is set,
 * the label is bound to a ParagraphPageElementViewModel's text and the row's background to its
 * colour.
 */
using Android.Content;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    /// <summary>
    /// A paragraph of a page: its text in its own style, on the paragraph's background colour.
    /// </summary>
    public class ParagraphPageElementView : BindableLinearLayout
    {
        private LabelControl _text;

        public ParagraphPageElementView(Context context) : base(context)
        {
            Initialize();
        }

        void Initialize()
        {
            Orientation = Orientation.Vertical;
            this.AddLinearLayoutParams(MatchParent, WrapContent);
            this.SetROSLeftRightPadding();

            _text = this.InitAndAdd<LabelControl>();
            // The vertical space comes from margins on the label, so the row's background still
            // covers it.
            _text.AddLinearLayoutParams(MatchParent, WrapContent)
                 .AppendMargins(0, Context.GetPxValue(8), 0, Context.GetPxValue(8));

            // Deferred until the row has its data context, so the bindings resolve against that
            // paragraph's view model.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ParagraphPageElementView, ParagraphPageElementViewModel>();
                set.Bind(_text).To(vm => vm.Text);
                set.Bind(this).For("BackgroundColor").To(vm => vm.BackgroundColor).WithConversion("DroidColorFromColor");
                set.Apply();
            });
        }
    }
}
