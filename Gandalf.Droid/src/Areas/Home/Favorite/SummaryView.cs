/*
 * Builds the summary panel for one favorite by binding child controls from an inflated layout to a
 * SectionSummaryViewModel through MvvmCross fluent bindings. Once inflation finishes, it looks up
 * the fixed children, then binds right away if a data context exists, or defers binding until one
 * is set. Binding chooses one of two bodies: if any of the three smart buttons is present, it
 * inflates a smart-button stub and adds one styled label per present button. Otherwise it inflates
 * the sound enhancer stub and binds the slider layout. Both paths bind and show the TSG view, and
 * no binding takes effect until the set is applied at the end.
 */
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.Graphics.Drawables;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform;
using CyveZo.App.Persistence;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    public class SummaryView : GNRelativeLayout<SectionSummaryViewModel>
    {
        View _topBorder;
        LinearLayout _summaryContainer;
        LabelControl _basedOnTitle;
        ImageControl _basedOnIcon;
        LabelControl _volumeTitle;
        FavoriteVolumeSliderPair _streamerVolume;
        FavoriteVolumeSliderPair _hearingAidVolume;
        /// <summary>
        /// These two fields are assigned only in ShowEqualizer, so they stay null when the
        /// smart-button body is shown.
        /// </summary>
        LabelControl _soundEnhancerTitle;
        FavoriteGainView _favoriteGainView;

        public SummaryView(Context context) : base(context)
        {
            Initialize();
        }

        public SummaryView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SummaryView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        /// <summary>
        /// Runs after the XML children exist, which every FindViewById lookup below depends on.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            _topBorder = FindViewById<View>(Resource.Id.top_border);
            _topBorder.SetBackgroundColor(SharedThemeManager.LightTheme.Divider.ToDroidColor());
            _summaryContainer = FindViewById<LinearLayout>(Resource.Id.summaries_container);
            // With ShowDividers.Middle the divider is drawn only between children, not before the
            // first or after the last.
            _summaryContainer.SetDividerDrawable(new ListDividerDrawable(Context, Context.GetPxValue(18), 0, 0, 0));
            _summaryContainer.ShowDividers = ShowDividers.Middle;
            _basedOnTitle = FindViewById<LabelControl>(Resource.Id.favorite_base_header);
            _basedOnIcon = FindViewById<ImageControl>(Resource.Id.favorite_base_icon);
            _volumeTitle = FindViewById<LabelControl>(Resource.Id.favorite_volume_header);
            _streamerVolume = FindViewById<FavoriteVolumeSliderPair>(Resource.Id.streamer_volume);
            _hearingAidVolume = FindViewById<FavoriteVolumeSliderPair>(Resource.Id.hearing_aid_volume);

            // DelayBind runs BindView later, when MvvmCross sets the DataContext, so binding works
            // whichever comes first, inflation or the view model.
            if (DataContext != null)
                BindView();
            else
                this.DelayBind(BindView);
        }

        void BindView()
        {
            // BindView reads ViewModel properties below to choose the body, so it cannot proceed
            // without a view model.
            if (DataContext == null)
                return;

            var bindingSet = this.CreateBindingSet<SummaryView, SectionSummaryViewModel>();

            bindingSet.Bind(_basedOnTitle).To(vm => vm.BasedOnText);
            bindingSet.Bind(_basedOnIcon).To(vm => vm.BasedOnIcon);
            bindingSet.Bind(_volumeTitle).To(vm => vm.VolumeText);
            bindingSet.Bind(_streamerVolume).To(vm => vm.DeviceVolumes);
            bindingSet.Bind(_hearingAidVolume).To(vm => vm.MicrophoneVolumes);

            // The choice is made once, from the smart-button values at bind time. A button that
            // becomes non-null later is not added, because the stub is inflated and filled only
            // here.
            if (ViewModel.FirstSmartButton != null || ViewModel.SecondSmartButton != null || ViewModel.ThirdSmartButton != null)
            {
                ShowSmartButtons(bindingSet);
                ShowTsg(bindingSet);
            }
            else
            {
                ShowEqualizer(bindingSet);
                ShowSoundEnhancer(bindingSet);
                ShowTsg(bindingSet);
            }

            // Every binding added to the set, including those added by the Show methods, takes
            // effect only here.
            bindingSet.Apply();
        }

        void ShowSmartButtons(MvxFluentBindingDescriptionSet<SummaryView, SectionSummaryViewModel> set)
        {
            // Inflating a ViewStub replaces it in the hierarchy, so each stub can be inflated only
            // once. BindView therefore has to run only once per view.
            var smartButtons = FindViewById<ViewStub>(Resource.Id.favorite_smart_button_stub).Inflate() as RelativeLayout;
            var smartButtonTitle = smartButtons.FindViewById<LabelControl>(Resource.Id.favorite_smart_buttons_header);
            set.Bind(smartButtonTitle).To(vm => vm.SmartButtonSectionTitle);

            var smartButtonsView = smartButtons.FindViewById<LinearLayout>(Resource.Id.favorite_smart_buttons);
            // Turning off clipping on the row and its parent lets the button outlines draw past
            // their bounds.
            smartButtonsView.SetClipChildren(false);
            if (smartButtonsView.Parent is ViewGroup parent)
                parent.SetClipChildren(false);

            // Buttons are added in order first, second, third. Each takes an equal share of the
            // row, so with two buttons each gets half the width.
            if (ViewModel.FirstSmartButton != null)
            {
                var smartButton = AddSmartButtonView(smartButtonsView);
                set.Bind(smartButton).To(vm => vm.FirstSmartButton.TextViewModel);
                // Binding Selected switches the state-list background between the outline and the
                // filled shape.
                set.Bind(smartButton).For(t => t.Selected).To(vm => vm.FirstSmartButton.IsSelected);
            }

            if (ViewModel.SecondSmartButton != null)
            {
                var smartButton = AddSmartButtonView(smartButtonsView);
                set.Bind(smartButton).To(vm => vm.SecondSmartButton.TextViewModel);
                set.Bind(smartButton).For(t => t.Selected).To(vm => vm.SecondSmartButton.IsSelected);
            }

            if (ViewModel.ThirdSmartButton != null)
            {
                var smartButton = AddSmartButtonView(smartButtonsView);
                set.Bind(smartButton).To(vm => vm.ThirdSmartButton.TextViewModel);
                set.Bind(smartButton).For(t => t.Selected).To(vm => vm.ThirdSmartButton.IsSelected);
            }
        }

        LabelControl AddSmartButtonView(ViewGroup smartButtonsView)
        {
            var smartButton = new LabelControl(Context);
            var statelistDrawable = new StateListDrawable();
            float cornerSize = Context.GetPxValue(4);
            // RoundRectShape takes eight radii, an x and y pair for each of the four corners, so
            // all corners get the same rounding.
            var roundRectShape = new RoundRectShape(new[] { cornerSize, cornerSize, cornerSize, cornerSize, cornerSize, cornerSize, cornerSize, cornerSize }, null, null);

            var defaultShape = new ShapeDrawable(roundRectShape);
            defaultShape.Paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            // The stroke is a quarter of the corner radius. For example, a radius of 12 px gives a
            // 3 px stroke.
            defaultShape.Paint.StrokeWidth = cornerSize / 4f;
            defaultShape.Paint.Color = SharedThemeManager.LightTheme.Element.ToDroidColor();

            var selectedShape = new ShapeDrawable(roundRectShape);
            selectedShape.Paint.SetStyle(Android.Graphics.Paint.Style.FillAndStroke);
            selectedShape.Paint.StrokeWidth = cornerSize / 4f;
            selectedShape.Paint.Color = SharedThemeManager.LightTheme.Element.ToDroidColor();

            // A StateListDrawable uses the first matching entry. The empty state set matches every
            // state, so it must come after the selected entry, or the outline would always be
            // shown.
            statelistDrawable.AddState(new[] { Android.Resource.Attribute.StateSelected }, selectedShape);
            statelistDrawable.AddState(new int[] { }, defaultShape);
            smartButton.Background = statelistDrawable;

            // Width 0 with weight 1 makes the LinearLayout divide the row's width equally among
            // the buttons.
            var layoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent) { Weight = 1 };
            var margin = Context.GetPxValue(4);
            layoutParams.SetMargins(margin, margin, margin, margin);
            var smartButtonPadding = Context.GetPxValue(20);
            // The horizontal padding reuses the 4-unit margin value, while the vertical padding
            // uses 20 units.
            smartButton.SetPadding(margin, smartButtonPadding, margin, smartButtonPadding);
            smartButtonsView.AddView(smartButton, layoutParams);
            return smartButton;
        }

        void ShowEqualizer(MvxFluentBindingDescriptionSet<SummaryView, SectionSummaryViewModel> set)
        {
            // The stub inflated here holds the sound enhancer header and the gain view, and both
            // are bound below.
            var equalizer = FindViewById<ViewStub>(Resource.Id.favorite_sound_enhancer_stub).Inflate();
            _soundEnhancerTitle = equalizer.FindViewById<LabelControl>(Resource.Id.favorite_sound_enhancer_header);
            _favoriteGainView = equalizer.FindViewById<FavoriteGainView>(Resource.Id.favorite_sound_preference_view);
            set.Bind(_soundEnhancerTitle).To(vm => vm.SoundEnhancerTitle);
            set.Bind(_favoriteGainView).To(vm => vm.FavoritesGainViewModel);
        }

        void ShowSoundEnhancer(MvxFluentBindingDescriptionSet<SummaryView, SectionSummaryViewModel> set)
        {
            // The slider layout is found directly in this view, not in a stub, and is bound only
            // on the path without smart buttons.
            var soundEnhancer = FindViewById<FavoriteSoundEnhancersLayout>(Resource.Id.favorite_imagine_section);
            set.Bind(soundEnhancer).To(vm => vm.FavoritesSoundEnhancerSliders);
        }

        void ShowTsg(MvxFluentBindingDescriptionSet<SummaryView, SectionSummaryViewModel> set)
        {
            var tsgView = FindViewById<FavoriteTsgView>(Resource.Id.favorite_tsg_offset);
            set.Bind(tsgView).To(vm => vm.TSGFavoriteSection);
            // The TSG view is made visible after its binding is added, on both paths.
            tsgView.Visibility = ViewStates.Visible;
        }

        void HideTSG()
        {
            var tsgView = FindViewById<FavoriteTsgView>(Resource.Id.favorite_tsg_offset);
            // Gone removes the view from layout, so it takes up no space, unlike Invisible.
            tsgView.Visibility = ViewStates.Gone;
        }
    }
}
