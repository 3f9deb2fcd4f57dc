/*
 * A data-bound segmented button bar for Android: a vertical layout holding a row of equal-width
 * text buttons and, under it, a row of small triangle arrows, one per button. The items
 * collection, colours, font and arrow visibility arrive through MvvmCross bindings. Any change to
 * them throws away and rebuilds every button and arrow. A tap writes the index into the view
 * model, and the two-way binding feeds it back to mark the button selected, show its arrow and
 * raise SelectionChanged. Both rows always hold children in matching order, so index i names the
 * same segment in each.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using MvvmCross.Platform.WeakSubscription;
using Color = Android.Graphics.Color;
using LinearLayout = Android.Widget.LinearLayout;
using ScaleType = Android.Widget.ImageView.ScaleType;
using Paint = Android.Graphics.Paint;
using Path = Android.Graphics.Path;
using GravityFlags = Android.Views.GravityFlags;
using StringBuilder = System.Text.StringBuilder;
using System.Linq.Expressions;
using Gandalf.Extensions;
using Java.Util;
using Android.Graphics.Drawables;
using Android.Support.V4.Graphics;
using Gandalf.Classes;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common;
using Math = System.Math;
using MvvmCross.Binding.BindingContext;
using ContextCompat = Android.Support.V4.Content.ContextCompat;

namespace Gandalf.Droid.Shared.ViewControls.SegmentedControl {

    [Register("SegmentedControl")]
    public class SegmentedControl : LinearLayoutBase<SegmentedControl, SegmentedViewModel> {
        private Color foregroundColor = SharedThemeManager.DarkTheme.Brand.ToDroidColor();
        private Color backgroundColor = GNColor.Empty.ToDroidColor();

        LinearLayout buttonRow;
        LinearLayout arrowRow;

        private Bitmap arrow;
        /// <summary>
        /// Held so the subscription to the current items collection can be disposed when another
        /// collection is bound.
        /// </summary>
        private MvxNotifyCollectionChangedEventSubscription itemSourceChanged;
        /// <summary>
        /// Kept even when no button exists at that index yet, so a rebuild can apply it once the
        /// items arrive.
        /// </summary>
        private int selectedIndex;
        private FontStyle fontStyle;
        private ObservableCollection<SegmentViewModel> segments;

        /// <summary>
        /// Raised from SelectButton only when a button becomes newly selected.
        /// </summary>
        public EventHandler<SegmentSelectionEventArgs> SelectionChanged;


        public SegmentedControl(Context context) : base(context) {
            Initialize(context, null, 0);
        }

        public SegmentedControl(Context context, IAttributeSet attrs) : base(context, attrs) {
            Initialize(context, attrs, 0);
        }

        public SegmentedControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
            Initialize(context, attrs, defStyle);
        }

        void Initialize(Context context, IAttributeSet attrs, int defStyle) {
            Orientation = Orientation.Vertical;
            // Turned off so arrows and drawables drawn past a child's bounds are not cut off.
            this.SetClipChildren(false);
            buttonRow = new LinearLayout(context);
            arrowRow = new LinearLayout(context);

            AddView(buttonRow, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
            AddView(arrowRow, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<SegmentedControl, SegmentedViewModel> set) {
            set.Bind(this).For(c => c.ForegroundColor).To(m => m.TintColor).OneWay();
            set.Bind(this).For(c => c.InactiveBackColor).To(m => m.BackColor).OneWay();
            // The only two-way binding: a tap writes SelectedIndex on the model, and the model's
            // value comes back through this property.
            set.Bind(this).For(c => c.CurrentUISelectedIndex).To(m => m.SelectedIndex).TwoWay();
            set.Bind(this).For(c => c.FontStyle).To(m => m.FontStyle).OneWay();
            set.Bind(this).For(c => c.ItemSource).To(m => m.Items).OneWay();
            set.Bind(this).For(c => c.ShowArrow).To(m => m.UseArrow).OneWay();
            set.Bind(this).For(c => c.IsVisible).To(m => m.Visible).OneWay();
        }

        public int CurrentUISelectedIndex {
            get { return selectedIndex; }
            set {
                // Stored before the range check, so an index such as 2 set while only one button
                // exists is applied when HandleItemSourceChanged later creates button 2.
                selectedIndex = value;

                if (selectedIndex >= 0 && selectedIndex < buttonRow.ChildCount) {
                    SelectButton(buttonRow.GetChildAt(selectedIndex) as SegmentedButtonView);
                }
            }
        }

        public bool ShowArrow {
            get { return this.arrowRow.Visibility == ViewStates.Visible; }
            // Gone removes the arrow row's height from the layout instead of leaving an empty
            // strip.
            set { this.arrowRow.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }

        public bool IsVisible {
            get { return this.Visibility == ViewStates.Visible; }
            // Invisible, unlike ShowArrow, keeps the control's space in the layout.
            set { this.Visibility = value ? ViewStates.Visible : ViewStates.Invisible; }
        }

        public FontStyle FontStyle {
            get { return fontStyle; }
            set {
                fontStyle = value;
                // The value is passed only as the sender; the rebuild reads the fields, so every
                // button is recreated with the new typeface.
                this.HandleItemSourceChanged(value, null);
            }
        }

        public Color ForegroundColor {
            get { return this.foregroundColor; }
            set {
                this.foregroundColor = value;
                // Clears the cached bitmap so the arrows are repainted in the new colour during
                // the rebuild.
                this.arrow = null;
                this.HandleItemSourceChanged(value, null);
            }
        }

        public Color InactiveBackColor {
            get { return backgroundColor; }
            set {
                this.backgroundColor = value;
                this.HandleItemSourceChanged(value, null);
            }
        }

        public ObservableCollection<SegmentViewModel> ItemSource {
            get { return segments; }
            set {
                // Ends the subscription to the previous collection first, so its changes no longer
                // rebuild this control.
                this.itemSourceChanged?.Dispose();
                this.segments = value;
                if (this.segments != null) {
                    // Weak subscription, so the collection's event does not keep this view alive;
                    // every add, remove or reset triggers a full rebuild.
                    this.itemSourceChanged = value.WeakSubscribe(this.HandleItemSourceChanged);
                    this.HandleItemSourceChanged(value, null);
                } else
                    this.itemSourceChanged = null;
            }
        }

        /// <summary>
        /// Both parameters are ignored; this rebuilds from the segments field and the current
        /// colour, font and selectedIndex, and is the shared path for collection events and every
        /// styling setter.
        /// </summary>
        private void HandleItemSourceChanged(object source, NotifyCollectionChangedEventArgs eventArgs) {
            // Both rows are cleared together to keep their children paired index by index.
            this.buttonRow.RemoveAllViews();
            this.arrowRow.RemoveAllViews();

            // set initial background
            this.buttonRow.Background = CreateRoundedRectDrawable(Paint.Style.Stroke);

            var items = this.segments;

            if (items != null) {
                int count = items.Count;
                int i = 0;
                foreach (var item in items) {
                    var isFirst = i == 0;
                    var isLast = i == (count - 1);
                    var button = AddButton(item.Title, isFirst, isLast);
                    // Restores the stored selection on the new buttons; fire keeps its default, so
                    // SelectionChanged can be raised during a rebuild.
                    if (this.selectedIndex == i) {
                        SelectButton(button);
                    }

                    i++;
                }
            }
        }

        private LinearLayout.LayoutParams CreateButtonLayoutParams() {
            // Zero width with weight 1 splits the row evenly, so with four items each button takes
            // a quarter; arrows use the same parameters to line up under their buttons.
            return new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent) {
                Weight = 1
            };
        }

        SegmentedButtonView AddButton(StringsIds title, bool first, bool last) {
            var button = new SegmentedButtonView(this.Context);
            this.buttonRow.AddView(button, this.CreateButtonLayoutParams());

            // Added straight after the button so the arrow gets the same child index in arrowRow.
            AddArrowImage();

            button.Text = title.Text;

            int verticalPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, this.Resources.DisplayMetrics);
            button.SetPadding(0, verticalPadding, 0, verticalPadding);
            button.Gravity = GravityFlags.Center;
            button.SetTextColor(CreateTextColorStates());
            button.SetTypeface(this.FontStyle.FullName.GetTypefaceFromString(), TypefaceStyle.Normal);

            button.Background = CreateButtonDrawable(first, last);
            // Clicks go to the EventArgs overload, which updates the view model rather than the
            // buttons.
            button.Click += SelectButton;
            return button;
        }

        void SelectButton(object sender, EventArgs args) {
            var view = sender as SegmentedButtonView;
            // If the DataContext is not a SegmentedViewModel, a tap changes nothing.
            var model = DataContext as SegmentedViewModel;

            if (model != null) {
                // The button itself is not selected here; the change returns through the two-way
                // binding to CurrentUISelectedIndex.
                model.SelectedIndex = this.buttonRow.IndexOfChild(view);
            }
        }

        /// <summary>
        /// Marks s selected and all other buttons unselected, showing only the matching arrow. It
        /// notes which indexes changed state: with 1 selected and s at 3, button 1 flips off and
        /// button 3 flips on, giving SegmentSelected 3 and SegmentDeselected 1. Choosing the
        /// already selected button, or passing null, changes nothing to report and raises no event.
        /// </summary>
        void SelectButton(SegmentedButtonView s, bool fire = true) {
            int lastSelection = -1, thisSelection = -1;
            for (int i = 0; i < this.buttonRow.ChildCount; i++) {
                var button = this.buttonRow.GetChildAt(i) as SegmentedButtonView;

                if (button != null) {
                    var select = (button == s);
                    if (button.Selected != select) {
                        if (select)
                            thisSelection = i;
                        else
                            lastSelection = i;
                    }

                    button.Selected = select;

                    // Relies on arrowRow having a child at every index buttonRow has, which
                    // AddButton keeps.
                    this.arrowRow.GetChildAt(i).Visibility = button.Selected ? ViewStates.Visible : ViewStates.Invisible;
                }
            }

            if (fire && this.SelectionChanged != null && thisSelection != -1) {
                var args = new SegmentSelectionEventArgs();
                args.SegmentSelected = thisSelection;
                args.SegmentDeselected = lastSelection;
                this.SelectionChanged(this, args);
            }
        }

        private Bitmap GetOrCreateArrow() {
            if (this.arrow == null) {
                // Square side in pixels: density 3 gives 21.
                var dimension = (int)(this.Resources.DisplayMetrics.Density * 7);
                this.arrow = Bitmap.CreateBitmap(dimension, dimension, Bitmap.Config.Argb8888);
                Canvas arrowCanvas = new Canvas(this.arrow);
                Path trianglePath = new Path();
                // With side 21 this draws a downward triangle from (0,0) to (21,0) with its tip at
                // (10,19), the tip kept two pixels above the bottom edge.
                trianglePath.MoveTo(dimension / 2, dimension - 2);
                trianglePath.LineTo(0, 0);
                trianglePath.LineTo(dimension, 0);
                trianglePath.Close();

                Paint paint = new Paint();
                paint.AntiAlias = true;
                paint.SetStyle(Paint.Style.Fill);
                paint.Color = foregroundColor;
                arrowCanvas.DrawPath(trianglePath, paint);
            }

            // One bitmap is shared by all arrow images until ForegroundColor clears it.
            return this.arrow;
        }

        private void AddArrowImage() {
            var view = new ImageView(this.Context);
            view.SetImageBitmap(this.GetOrCreateArrow());
            view.SetScaleType(ScaleType.Center);
            // Starts hidden; SelectButton shows only the selected segment's arrow.
            view.Visibility = ViewStates.Invisible;
            view.Focusable = false;
            this.arrowRow.AddView(view, this.CreateButtonLayoutParams());
        }

        /// <summary>
        /// Get the underlying text colors that are used for normal text.
        /// </summary>
        /// <returns>
        /// {ColorStateList} The underlying text colors.
        /// </returns>
        public ColorStateList CreateTextColorStates() {
            // A ColorStateList takes the first state set that matches, so the selected entry must
            // come before the empty set that matches any state.
            return new ColorStateList(
                new[] // Supported states.
                {
                    new[] {Android.Resource.Attribute.StateSelected},
                    new int[0]
                },
                new[] // States colors.
                {
                    SharedThemeManager.DarkTheme.ElementContrast.ToDroidIntColor(),
                    foregroundColor.ToArgb()
                });
        }

        Drawable CreateButtonDrawable(bool first, bool last) {
            var state = new StateListDrawable();

            // Pressed look: the foreground fill at alpha 80 of 255, over the inactive background
            // colour when that colour has any opacity.
            var background = CreateRoundedRectDrawable(Paint.Style.Fill, first, last, withBackground: true, alpha: 80);

            // Фон не срабатывает если RippleDrawable выше по списку 
            state.AddState(new[] { Android.Resource.Attribute.StateSelected }, CreateRipple(first, last));

            state.AddState(new[] { Android.Resource.Attribute.StatePressed }, background);
            // Any state not matched above: a 1 dp outline in the foreground colour, over the
            // background colour when it has any opacity.
            state.AddState(new int[0], CreateRoundedRectDrawable(Paint.Style.Stroke, first, last, withBackground: true));
            return state;
        }

        Drawable CreateRipple(bool first, bool last) {
            var c = this.foregroundColor;
            // The ripple colour keeps hue and saturation and doubles the brightness, capped at 1:
            // 0.3 becomes 0.6, while 0.7 becomes fully bright.
            var colors = new ColorStateList(new[] { new int[0] }, new[] { ColorUtils.HSLToColor(new[] { c.GetHue(), c.GetSaturation(), Math.Min(1, 2f * c.GetBrightness()) }) });

            var fillShape = CreateRoundedRectDrawable(Paint.Style.Fill, first, last);
            var strokeShape = CreateRoundedRectDrawable(Paint.Style.FillAndStroke, first, last);

            // The fill shape is drawn as the ripple's content and the second shape serves as its
            // mask, so the ripple keeps the segment's rounded corners.
            return new RippleDrawable(colors, fillShape, strokeShape);
        }

        Drawable CreateRoundedRectDrawable(Paint.Style style, bool first = true, bool last = true, bool withBackground = false, int alpha = 255) {
            // Corner radius of 4 dp in pixels; a first or last segment rounds only its outer
            // corners, and a single segment rounds all four.
            var cornerDimen = TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, this.Resources.DisplayMetrics);
            var leftCornerDimen = first ? cornerDimen : 0;
            var rightCornerDimen = last ? cornerDimen : 0;

            // Radii run in x,y pairs from top-left clockwise, so the first two pairs apply to the
            // top corners and the last pair to bottom-left.
            var shape = new Android.Graphics.Drawables.Shapes.RoundRectShape(new float[] {
                leftCornerDimen, leftCornerDimen,
                rightCornerDimen, rightCornerDimen,
                rightCornerDimen, rightCornerDimen,
                leftCornerDimen, leftCornerDimen},
                new RectF(0, 0, 0, 0), null);

            var shapeDrawable = new ShapeDrawable(shape);
            // The 1 dp stroke width matters only for the Stroke and FillAndStroke styles.
            shapeDrawable.Paint.StrokeWidth = TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, this.Resources.DisplayMetrics);
            shapeDrawable.Paint.SetStyle(style);
            shapeDrawable.Paint.AntiAlias = true;
            shapeDrawable.Paint.Color = this.foregroundColor;
            // Sets only the foreground shape's alpha, not the background layer's.
            shapeDrawable.Alpha = alpha;

            // The background layer is added only when asked for and when the inactive colour is
            // not fully transparent.
            if (withBackground && this.backgroundColor.A > 0) {
                var background = new ShapeDrawable(shape);
                background.Paint.StrokeWidth = TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, this.Resources.DisplayMetrics);
                background.Paint.SetStyle(Paint.Style.Fill);
                background.Paint.AntiAlias = true;
                background.Paint.Color = this.backgroundColor;

                // LayerDrawable draws in array order, so the background fill lies under the
                // foreground shape.
                return new LayerDrawable(new Drawable[] { background, shapeDrawable });
            } else
                return shapeDrawable;
        }
    }

    public class SegmentSelectionEventArgs : EventArgs {
        private int segmentSelected;
        private int segmentDeselected;

        public int SegmentSelected {
            get { return segmentSelected; }
            set {
                // A -1 is ignored and leaves the previous value, 0 for a new instance; a first
                // selection with nothing deselected therefore reports SegmentDeselected as 0.
                if (value != -1)
                    segmentSelected = value;
            }
        }

        public int SegmentDeselected {
            get { return segmentDeselected; }
            set {
                if (value != -1)
                    segmentDeselected = value;
            }
        }
    }
}
