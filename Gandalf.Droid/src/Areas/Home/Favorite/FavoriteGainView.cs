/*
 * Lays out a gain row: a title label at the left, a horizontal layout of gain items to its right,
 * and a dashed line behind the items, centered vertically and spanning only the items' width.
 * Initialize creates the children and assigns their ids. It then sets the relative layout rules,
 * which refer to those ids, and only then registers the bindings. The view model's Gains fill the
 * item layout and TitleLabel fills the title. CenterLineColor flows through the DashedLineColor
 * property into UpdateDashedLineColor, which restyles one shared line drawable and sets it as the
 * dashed view's background.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Extensions;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("gandalf.droid.areas.home.favorite.FavoriteGainView")]
    public class FavoriteGainView : GNRelativeLayout
    {
        private LabelControl _title;
        private HorizontalEqualLayout _gainSlidersLayout;
        private View _dashedLineView;

        private Color _dashedLineColor;
        /// <summary>
        /// A single drawable instance is kept for the view's lifetime. Its shape is set to a line
        /// once in Initialize, and each color change only replaces its stroke.
        /// </summary>
        private readonly GradientDrawable DashedLineDrawable = new GradientDrawable();
        
        public FavoriteGainView(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteGainView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            _title = this.InitAndAdd<LabelControl>();
            // The ids must be set before LayoutViews runs, because the RightOf, AlignLeft and
            // AlignRight rules refer to these views by id.
            _title.Id = Resource.Id.controller_gain_title;

            DashedLineDrawable.SetShape(ShapeType.Line);

            _dashedLineView = this.InitAndAdd<View>();
            // A software layer is used so that the dash pattern on the line drawable is drawn when
            // it becomes this view's background.
            _dashedLineView.SetLayerType(LayerType.Software, null);

            _gainSlidersLayout = new HorizontalEqualLayout(Context);
            _gainSlidersLayout.Id = Resource.Id.controller_gain_slider_layout;
            _gainSlidersLayout.ItemTemplateId = Resource.Layout.controller_gain_label;
            AddView(_gainSlidersLayout);

            // Layout runs before binding, so bound values arrive in views that already have their
            // layout parameters.
            LayoutViews();
            Bind();
        }

        private void LayoutViews()
        {
            // Title
            var layoutParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            _title.LayoutParameters = layoutParams;

            // Gain Sliders Layout
            layoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.RightOf, _title.Id);
            layoutParams.LeftMargin = Context.GetPxValue(50);
            _gainSlidersLayout.LayoutParameters = layoutParams;

            // Dashed Line View
            layoutParams = new LayoutParams(LayoutParams.MatchParent, Context.GetPxValue(50));
            // The align rules pin both edges to the gain layout, so the line spans the gain items
            // rather than the title. CenterInParent sets its vertical position within this view.
            layoutParams.AddRule(LayoutRules.CenterInParent);
            layoutParams.AddRule(LayoutRules.AlignLeft, _gainSlidersLayout.Id);
            layoutParams.AddRule(LayoutRules.AlignRight, _gainSlidersLayout.Id);
            _dashedLineView.LayoutParameters = layoutParams;
        }

        private void Bind()
		{
            // The bindings are deferred until a data context exists, so the set is created against
            // GainViewModel only once one is assigned.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteGainView, GainViewModel>();

                set.Bind(_title)
                    .To(vm => vm.TitleLabel);

                set.Bind(_gainSlidersLayout)
                    .For(v => v.ItemsSource)
                    .To(vm => vm.Gains);

                // Bind() with no target binds this view itself, which is why DashedLineColor is a
                // public property on the view.
                set.Bind()
                    .For(v => v.DashedLineColor)
                    .To(vm => vm.CenterLineColor);

                set.Apply();
            });
		}

        private void UpdateDashedLineColor(Color newColor)
        {
            const int dashWidth = 3;
            const int dashInterval = 1;

            DashedLineDrawable.SetStroke(
                Context.GetPxValue(1),
                newColor,
                Context.GetPxValue(dashInterval), 
                Context.GetPxValue(dashWidth));

            // The background is assigned after every stroke change, so the view shows the drawable
            // with the newest color.
            _dashedLineView.Background = DashedLineDrawable;
        }

        public Color DashedLineColor
        { 
            get => _dashedLineColor; 
            // The setter goes through SetProperty and passes UpdateDashedLineColor as the
            // callback, so a new color restyles the drawable rather than only updating the field.
            set => this.SetProperty(ref _dashedLineColor, value, UpdateDashedLineColor); 
        }
    }
}
