/*
 * Builds the center card of the home screen as a hand-laid-out Android ViewGroup: two small corner
 * icons, a main icon with a title, a full-card volume readout and two side labels, all bound to a
 * CenterCardViewModel through MvvmCross. Every constructor runs Initialize, which creates and
 * styles the children and then calls Bind, so the binding context exists before any DataContext is
 * assigned. IsVolumeVisible swaps opacity between the icon/title group and the volume readout
 * without changing layout. OnMeasure sizes the children from the parent's spec, and OnLayout
 * places them, choosing a stacked or side-by-side icon/title arrangement from the card's height.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.ViewModels.Home.Cards;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Java.Lang;
using Gandalf.Droid.Cross.Bindings;
using MvvmCross.Core.ViewModels;
using Gandalf.Droid.Areas.Home.Cards.SmartButtons;
using Common.Extensions;
using Android.Graphics;
using Gandalf.Classes;

namespace Gandalf.Droid.Areas.Home.Cards.CardCenter
{
    /// <summary>
    /// Implements IMvxBindingContextOwner so the MvvmCross binding extensions used in Bind and
    /// AddCardBackground can reach BindingContext through this view.
    /// </summary>
    public class CenterCardView : ViewGroup, IMvxBindingContextOwner
    {
        //Views
        CardAutosizeLabelControl _title;
        /// <summary>
        /// Main icon, placed with the title inside the _iconAndText frame.
        /// </summary>
        ScalingImageView _icon;
        /// <summary>
        /// Top-left corner icon, inset by _topIconsPadding.
        /// </summary>
        ImageView _baseIcon;
        /// <summary>
        /// Top-right corner icon, inset by _topIconsPadding from the right edge.
        /// </summary>
        ImageView _tsgIcon;
        /// <summary>
        /// Volume readout overlay; it starts fully transparent and only becomes opaque through
        /// IsVolumeVisible.
        /// </summary>
        CardCenterVolume _volume;
        TextView _leftLabel;
        TextView _rightLabel;
        /// <summary>
        /// Plain child view used as a frame: its measured size and laid-out bounds decide where the
        /// icon and title go.
        /// </summary>
        View _iconAndText;
        View _cardBackground;
        /// <summary>
        /// Corner inset in pixels, computed once in Initialize from 5 dp.
        /// </summary>
        int _topIconsPadding;
        /// <summary>
        /// Backing field for IsVolumeVisible.
        /// </summary>
        bool _isVolumeVisible;

        /// <summary>
        /// Optional; when set, only its MeasuredHeight is read in OnMeasure, so the value comes
        /// from its most recent measure pass and is 0 if it has not been measured yet.
        /// </summary>
        public SmartButtonsContainer SmartButtonsContainer { get; set; }

        /// <summary>
        /// Created in Bind; DataContext and Dispose both dereference it.
        /// </summary>
        public IMvxBindingContext BindingContext { get; set; }

        public CenterCardView(Context context)
            : base(context)
        {
            // Each constructor ends in Initialize, so the children and bindings exist whichever
            // inflation path created the view.
            Initialize();
        }

        public CenterCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public CenterCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        #region Initialization

        void Initialize()
        {
            //Padding used between the border of the card and the top icons
            _topIconsPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, this.Context.Resources.DisplayMetrics);

            // Added first, so it sits beneath the icons and title in drawing order.
            _iconAndText = this.InitAndAdd<View>();


            //Left Top Icon
            _baseIcon = new ImageView(this.Context);
            _baseIcon.Id = Resource.Id.topBaseIcon;
            this.AddView(_baseIcon);

            //Right Top Icon
            _tsgIcon = new ImageView(this.Context);
            _tsgIcon.Id = Resource.Id.topTsgIcon;
            this.AddView(_tsgIcon);

            _icon = new ScalingImageView(this.Context);
            this.AddView(_icon);

            _title = new CardAutosizeLabelControl(this.Context);
            _title.Text = "TEST";
            _title.SetTextColor(Android.Graphics.Color.White);
            _title.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.CardTitle1Active);
            _title.Gravity = GravityFlags.Center;
            _title.Id = Resource.Id.title;
            _title.SetMaxLines(1);
            this.AddView(_title);


            // Starts at alpha 0 so the icon and title show until the view model turns the volume
            // on.
            _volume = this.InitAndAdd<CardCenterVolume>();
            _volume.Alpha = 0;
            _volume.Typeface = SharedThemeManager.DarkTheme.FontStyles.CardTitle1Active.FullName.GetTypefaceFromString();

            _leftLabel = this.InitAndAdd<TextView>();
            _rightLabel = this.InitAndAdd<TextView>();

            //Add Padding to give some space
            _leftLabel.SetPadding(Context.GetPxValue(30), 0, Context.GetPxValue(15), 0);
            _rightLabel.SetPadding(Context.GetPxValue(15), 0, Context.GetPxValue(30), 0);

            // The label text is fixed here from string resources; only their visibility is bound
            // later.
            SetupSideLabel(_leftLabel, global::Resources.Strings.ConnectivityLeftHITitle);
            SetupSideLabel(_rightLabel, global::Resources.Strings.ConnectivityRightHITitle);

            //Disable clipping on childrens so the icon can go out a little bit
            SetClipChildren(false);

            // Runs last so every child field is non-null before a binding targets it.
            Bind();
        }

        /// <summary>
        /// Applies the shared side-label font, size, color and centering to one label.
        /// </summary>
        void SetupSideLabel(TextView sideLabel, string text)
        {
            sideLabel.Text = text;
            sideLabel.Typeface = SharedThemeManager.DarkTheme.FontStyles.SmartButtonLeft.GetTypeface();
            sideLabel.TextSize = SharedThemeManager.DarkTheme.FontStyles.SmartButtonLeft.Size;
            sideLabel.SetTextColor(SharedThemeManager.DarkTheme.FontStyles.CardTitle2ActiveLeft.TextColor.ToDroidColor());
            sideLabel.Gravity = GravityFlags.Center;
        }

        void Bind()
        {
            // Casts the Context to IMvxLayoutInflaterHolder, which throws InvalidCastException if
            // the hosting Context does not implement it.
            BindingContext = new MvxAndroidBindingContext(this.Context, (IMvxLayoutInflaterHolder)this.Context);
            // Bindings are declared against CenterCardViewModel and deliver values once
            // DataContext holds one.
            var set = this.CreateBindingSet<CenterCardView, CenterCardViewModel>();

            //Binding Base Icon
            set.Bind(_icon).For(t => t.ImageBaseName).To(vm => vm.Icon);
            set.Bind(_icon).For("Tint").To(vm => vm.IconTintColor);
            set.Bind(_icon).For(v => v.BindTestIdentifier()).To(vm => vm.Icon);

            //Binding Title
            set.Bind(_title).To(vm => vm.Title);
            set.Bind(_title).For("TextColor").To(vm => vm.TitleColor);

            //Volume
            set.Bind(_volume).To(vm => vm.CenterVolume.Text);
            set.Bind(_volume).For(v => v.BindTestIdentifier()).To(vm => vm.CenterVolume.UITestID);
            set.Bind(_volume).For("TextColor").To(vm => vm.TitleColor);

            //Left / Right Labels
            set.Bind(_leftLabel).For("Visible").To(vm => vm.LeftVolumeLabelVisible);
            set.Bind(_rightLabel).For("Visible").To(vm => vm.RightVolumeLabelVisible);

            //Top Left Icon
            set.Bind(_baseIcon).For("ImageSrc").To(vm => vm.BaseIcon);
            set.Bind(_baseIcon).For("Tint").To(vm => vm.TopIconTintColor);
            set.Bind(_baseIcon).For(v => v.BindTestIdentifier()).To(vm => vm.BaseIcon);

            //Top Right Icon
            set.Bind(_tsgIcon).For("ImageSrc").To(vm => vm.TsgIcon);
            set.Bind(_tsgIcon).For("Tint").To(vm => vm.TopIconTintColor);
            set.Bind(_tsgIcon).For(v => v.BindTestIdentifier()).To(vm => vm.TsgIcon);

            //Volume Visibility
            set.Bind().For(t => t.IsVolumeVisible).To(vm => vm.CenterVolumeVisible);

            //Binding Onclick
            set.Bind().For("Click").To(vm => vm.UnMuteCommand);

            set.Apply();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Uses alpha rather than visibility, so every child keeps its layout space and nothing
        /// moves when the mode flips. true makes the title and all three icons transparent and the
        /// volume opaque, and false does the reverse.
        /// </summary>
        public bool IsVolumeVisible
        {
            get
            {
                return _isVolumeVisible;
            }
            set
            {
                this.SetProperty(ref _isVolumeVisible, value,
                      isVolumeVisible =>
                      {
                          _title.Alpha = isVolumeVisible ? 0 : 1;
                          _icon.Alpha = isVolumeVisible ? 0 : 1;
                          _baseIcon.Alpha = isVolumeVisible ? 0 : 1;
                          _tsgIcon.Alpha = isVolumeVisible ? 0 : 1;
                          _volume.Alpha = isVolumeVisible ? 1 : 0;
                      });
            }
        }

        public MvxCommand UnMuteCommand
        {
            get;
            set;
        }
        #endregion

        #region IMvxBindingContextOwner
        /// <summary>
        /// Bindings are cleared only on a managed dispose and before the base dispose, while the
        /// binding context is still usable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.BindingContext.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            // Reads and writes go straight to the binding context, so setting this pushes the view
            // model into every binding created in Bind and AddCardBackground.
            get { return this.BindingContext.DataContext; }
            set { this.BindingContext.DataContext = value; }
        }

        /// <summary>
        /// A direct cast: null gives null, and any other non-view-model type throws
        /// InvalidCastException.
        /// </summary>
        protected CenterCardViewModel ViewModel => (CenterCardViewModel)this.DataContext;
        #endregion
        #region Measure and layout

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Sizes are taken from the specs whatever their mode, and the card reports exactly
            // these sizes at the end.
            var height = MeasureSpec.GetSize(heightMeasureSpec);
            var width = MeasureSpec.GetSize(widthMeasureSpec);

            // Example: a 1000 x 500 card gives the title up to 800 px of width with unlimited
            // height, and the icon up to 800 x 400.
            _title.Measure(MeasureSpec.MakeMeasureSpec((int)(width * 0.8), MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));
            _icon.Measure(MeasureSpec.MakeMeasureSpec((int)(width * 0.8), MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec((int)(height * 0.8), MeasureSpecMode.AtMost));
            _baseIcon.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
            _tsgIcon.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
            // Unspecified specs let the side labels take their natural text size.
            _leftLabel.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Unspecified), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));
            _rightLabel.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Unspecified), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));

            // Example: a 500 px card above a container measured at 300 px gives the volume 800 px,
            // so it reaches below the card; clipping is off in Initialize.
            var totalHeight = SmartButtonsContainer != null ? SmartButtonsContainer.MeasuredHeight + height : height;
            var totalWidth = width;

            _volume.Measure(MeasureSpec.MakeMeasureSpec(totalWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(totalHeight, MeasureSpecMode.Exactly));
            // The frame is forced to exactly 80% of each side, e.g. 800 x 400 for a 1000 x 500
            // card.
            _iconAndText.Measure(MeasureSpec.MakeMeasureSpec((int)(width * 0.8), MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec((int)(height * 0.8), MeasureSpecMode.Exactly));
            this.SetMeasuredDimension(width, height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Centered horizontally from the top; because the volume was measured at the full
            // width, this spans 0 to MeasuredWidth.
            _volume.Layout((MeasuredWidth / 2) - (_volume.MeasuredWidth / 2), 0, (MeasuredWidth / 2) + (_volume.MeasuredWidth / 2), _volume.MeasuredHeight);

            //Label Y Position
            int labelYPosition = (_volume.MeasuredHeight / 2) - Context.GetPxValue(15);
            _leftLabel.Layout(0, labelYPosition - _leftLabel.MeasuredHeight, _leftLabel.MeasuredWidth, labelYPosition);
            _rightLabel.Layout(MeasuredWidth - _rightLabel.MeasuredWidth, labelYPosition - _rightLabel.MeasuredHeight, MeasuredWidth, labelYPosition);

            //Base Icon - Left Top
            var baseIconLeft = _topIconsPadding;
            var baseIconTop = _topIconsPadding;
            var baseIconRight = _topIconsPadding + _baseIcon.MeasuredWidth;
            var baseIconBottom = _baseIcon.MeasuredHeight + _topIconsPadding;
            _baseIcon.Layout(baseIconLeft, baseIconTop, baseIconRight, baseIconBottom);

            //TSG Icon - Right Top
            var tsgIconLeft = System.Math.Abs((Width - (_tsgIcon.MeasuredWidth + _topIconsPadding)));
            var tsgIconTop = _topIconsPadding;
            var tsgIconRight = System.Math.Abs(Width - _topIconsPadding);
            var tsgIconBottom = _tsgIcon.MeasuredHeight + _topIconsPadding;
            _tsgIcon.Layout(tsgIconLeft, tsgIconTop, tsgIconRight, tsgIconBottom);

            //Layouting center stuff
            LayoutIconTitle();
        }

        void LayoutIconTitle()
        {
            // Cards taller than 110 dp stack the icon above the title; shorter ones place it to
            // the title's left.
            int buttonsHeight = Context.GetPxValue(110);

            //In half card mode we need to layout the icons one below the other since we don't have the buttons 
            //to put the closest to the title and left space in the card.
            if (MeasuredHeight > buttonsHeight)
            {
                //Half card
                ShowIconAboveTitle();
            }
            else
            {
                //Else we show it next to the title
                ShowIconLeftOfTitle();
            }
        }

        /// <summary>
        /// Stacks the icon above the title inside the frame, capping their combined height at the
        /// frame's height and centering the block in the card. Example: title 60, icon 400, frame
        /// 400 and card height 500 give a block from 50 to 450, the title from 390 to 450, and the
        /// icon from -10 clamped to 50 down to 390.
        /// </summary>
        private void ShowIconAboveTitle()
        {
            //Total height of container
            var totalHeight = _title.MeasuredHeight + _icon.MeasuredHeight;

            //If the icon and title measured height exceeds the container height fit it into the container
            if (totalHeight > _iconAndText.MeasuredHeight)
            {
                totalHeight = _iconAndText.MeasuredHeight;
            }
            //Layout the conaitne that includes the icon and the title
            var containerTop = (Height / 2) - (totalHeight / 2);
            var containerLeft = (Width / 2) - (_iconAndText.MeasuredWidth / 2);
            _iconAndText.Layout(containerLeft, containerTop,
                              containerLeft + _iconAndText.MeasuredWidth, containerTop + totalHeight);

            //Title square
            var titleLeftCenter = Width / 2;

            //Divide it into two adjacent part the part below in the icon and the title.
            var titleTop = _iconAndText.Bottom - _title.MeasuredHeight;
            var titleBottom = _iconAndText.Bottom;
            var titleLeft = titleLeftCenter - (_title.MeasuredWidth / 2);
            var titleRight = titleLeft + _title.MeasuredWidth;

            //Icon square: above the title
            var iconTop = titleTop - _icon.MeasuredHeight;
            var iconBottom = titleTop;
            // The icon spans the frame's full width; only its top is clamped to the frame.
            var iconLeft = _iconAndText.Left;
            var iconRight = _iconAndText.Right;
            //Adjust by container
            if (iconTop < _iconAndText.Top)
                iconTop = _iconAndText.Top;
            //If it does no fit due to small space fit it 
            //in the container
            if (titleLeft < _iconAndText.Left)
                titleLeft = _iconAndText.Left;
            else if (titleRight > _iconAndText.Right)
                titleRight = _iconAndText.Right;

            _title.Layout(titleLeft, titleTop, titleRight, titleBottom);
            _icon.Layout(iconLeft, iconTop, iconRight, iconBottom);
        }

        /// <summary>
        /// Places a square icon whose side equals the frame's height, then the title 10 dp to its
        /// right, and centers the pair horizontally. Example: frame height 80, 10 dp = 20 px and
        /// title 300 give a wanted width of 400, which on a 1000 px card starts at 300.
        /// </summary>
        private void ShowIconLeftOfTitle()
        {
            var containerTop = (Height / 2) - (_iconAndText.MeasuredHeight / 2);
            var wantedContainerWidth = _iconAndText.MeasuredHeight + Context.GetPxValue(10) + _title.MeasuredWidth;
            //In horizontal Measure the container may not fit so we then resize it. 
            if (wantedContainerWidth > MeasuredWidth)
            {
                wantedContainerWidth = MeasuredWidth;
            }
            //Adjust left to fit center  
            var containerLeft = (Width / 2) - (wantedContainerWidth / 2);
            _iconAndText.Layout(containerLeft, containerTop, containerLeft + wantedContainerWidth, containerTop + _iconAndText.MeasuredHeight);


            //Icon is squared so its width is height
            var iconTop = _iconAndText.Top;
            var iconBottom = _iconAndText.Bottom;
            var iconLeft = _iconAndText.Left;
            // The width equals the frame's height, which keeps the icon square.
            var iconRight = iconLeft + (_iconAndText.Bottom - _iconAndText.Top);

            //Adjust bottom in case of small space
            if (iconBottom > MeasuredHeight)
                iconBottom = Height;

            _icon.Layout(iconLeft, iconTop, iconRight, iconBottom);

            //Title width may be limited by the container bounds so limit the layout

            //Set the title at right of the icon
            //Add 10 dps as padding to avoid edging the icon with the title.
            var titleLeft = _icon.Right + Context.GetPxValue(10);
            var titleRight = _iconAndText.Right;

            //It should be centered with the icon
            var titleTop = (Height / 2) - (_title.MeasuredHeight / 2) + Context.GetPxValue(5);
            var titleBottom = titleTop + _title.MeasuredHeight;

            // When the title cannot fit between the icon and the frame's right edge, the icon is
            // collapsed to zero size and the title is centered across the whole card.
            if (titleRight < titleLeft + _title.MeasuredWidth)
            {
                _icon.Layout(0, 0, 0, 0);

                //Adjust title to center
                titleLeft = Width / 2 - _title.MeasuredWidth / 2;
                titleRight = titleLeft + _title.MeasuredWidth;
            }

            _title.Layout(titleLeft, titleTop, titleRight, titleBottom);
        }
        #endregion

        #region Card background
        /// <summary>
        /// The given view is not added as a child. Its BackgroundColor is bound through this view's
        /// binding context, so it follows the same view model as the card.
        /// </summary>
        public void AddCardBackground(View cardBackground)
        {
            _cardBackground = cardBackground;

            var set = this.CreateBinding(_cardBackground)
                .For("BackgroundColor").To<CenterCardViewModel>(vm => vm.BackgroundColor);
            set.Apply();
        }
        #endregion

    }
}
