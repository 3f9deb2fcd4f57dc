/*
 * A two-segment switch view drawn by hand on a canvas: a left and a right rounded box, where the
 * selected box is filled and gets a pointer triangle below it, each half shows a centered label,
 * and an optional badge circle with text can follow each label. OnMeasure records the view size
 * and builds the paints, so drawing depends on a measure pass having run first. The selection,
 * held in rightSelected, changes either through the bound Index property or through a touch down
 * on the other half, which raises LeftPressed or RightPressed. Bindings to a SegmentedViewModel
 * are deferred with DelayBind until a data context is set, and items 0 and 1 supply the titles and
 * badges.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using A = Android;
using Common;
using Gandalf.Classes;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Color = Android.Graphics.Color;

namespace Gandalf.Droid.Shared.Graphics
{
    public class SegmentedControl : View, IMvxBindingContextOwner
    {

	    private int fontSize = 16;
	    private int strokeWidht = 4;
	    private int pointerWidth = 20;
	    /// <summary>
	    /// Set to 12 in setupPaints; it is used both as the corner radius and as half the width of
	    /// the square connector at the middle edge.
	    /// </summary>
	    private int cornerEffect;
	    private Color colorNotSelected;
	    private Color colorSelected;
	    /// <summary>
	    /// Only stored; the drawing reads rightSelected, which is true when index equals 1.
	    /// </summary>
	    private int index;
	    private StringsIds leftTxt = new StringsIds();
	    private StringsIds rightTxt = new StringsIds();
	    private string circleTxtLeft = "";
	    private string circleTxtRight = "";
	    private int canvasWidth;
	    private int canvasHeight;
	    private bool rightSelected;
	    /// <summary>
	    /// Once true, the unselected segment is filled with BackColorSolid instead of being drawn
	    /// as an outline only.
	    /// </summary>
	    private bool BackColorSolidSet;
	    /// <summary>
	    /// True while the matching badge text is non-empty; set by the CircleTxt setters.
	    /// </summary>
	    private bool circleLeft;
	    private bool circleRight;
	    private Paint paintRounded;
	    private Paint paintRoundedNotSelected;
	    private Paint paintText;
	    private Paint paintNormal;

	    private Context context;
	    private FontStyle fontStyle;
        /// <summary>
        /// The value passed to GetColorObject, whose result replaces colorNotSelected.
        /// </summary>
        private int mBackcolor;

        public SegmentedControl(Context context) : base(context)
	    {
		    Initialize(context, null, Resource.Style.SegmentedControlStyle);
	    }

	    public SegmentedControl(Context context, IAttributeSet attrs) : base(context, attrs)
	    {
		    Initialize(context, attrs, Resource.Style.SegmentedControlStyle);
	    }

	    /// <summary>
	    /// Unlike the other constructors, this one passes the caller's defStyle instead of
	    /// SegmentedControlStyle.
	    /// </summary>
	    public SegmentedControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
	    {
		    Initialize(context, attrs, defStyle);
	    }

	    private void Initialize(Context mContext, IAttributeSet attrs, int defStyle)
	    {
		    context = mContext;
		    leftTxt = new StringsIds("FineTuneSwitchButtonTitleFinetune");
		    rightTxt = new StringsIds("FineTuneSwitchButtonTitleTinnitusManager");
			var a = context.Theme.ObtainStyledAttributes(
				attrs, 
				Resource.Styleable.TrebleMiddleBass, 
				0, 
				defStyle);

		    // Only the attribute at index 2 is read, as the selected color; the unselected color
		    // starts gray until BackColorSolid or BackColor replaces it.
		    colorSelected = a.GetColor(2, 2);
		    colorNotSelected = Color.Gray;

		    // The TypedArray must not be used after Recycle, so every attribute is read before
		    // this point.
		    a.Recycle();

		    // The cast throws InvalidCastException unless the context implements
		    // IMvxLayoutInflaterHolder.
		    BindingContext = new MvxAndroidBindingContext(context, (IMvxLayoutInflaterHolder)context);
		    this.DelayBind(CreateBindings);
	    }

	    /// <summary>
	    /// Runs on every OnMeasure, so all paints are rebuilt on each measure pass, and a FontStyle
	    /// change applies only from the next measure.
	    /// </summary>
	    private void setupPaints()
	    {
		    cornerEffect = 12;
		    paintRounded = new Paint();
		    paintRounded.AntiAlias = true;
		    paintRounded.Dither = true;
		    paintRounded.StrokeWidth = strokeWidht;
		    paintRounded.SetStyle(Paint.Style.FillAndStroke);
		    paintRounded.StrokeCap = Paint.Cap.Round;
		    paintRounded.SetPathEffect(new CornerPathEffect(cornerEffect));
		    paintRoundedNotSelected = new Paint();
		    paintRoundedNotSelected.AntiAlias = true;
		    paintRoundedNotSelected.Dither = true;
		    paintRoundedNotSelected.StrokeWidth = strokeWidht;
		    // Stroke only, so the unselected segment is an outline, while paintRounded fills the
		    // selected one.
		    paintRoundedNotSelected.SetStyle(Paint.Style.Stroke);
		    paintRoundedNotSelected.StrokeCap = Paint.Cap.Round;
		    paintRoundedNotSelected.SetPathEffect(new CornerPathEffect(cornerEffect));
		    paintNormal = new Paint();
		    paintNormal.SetStyle(Paint.Style.FillAndStroke);
		    paintNormal.AntiAlias = true;
		    paintNormal.StrokeWidth = strokeWidht;

		    paintText = new Paint();
		    paintText.SetTypeface(Android.Graphics.Typeface.SansSerif);
		    paintText.Color = Color.Gray;
		    paintText.SetStyle(Paint.Style.Fill);
		    paintText.AntiAlias = true;
		    paintText.TextAlign = Paint.Align.Left;
		    paintText.SetFontStyle(FontStyle,Context);
	    }

	    /// <summary>
	    /// The unselected segment is drawn first, so the selected one, with its connector and
	    /// pointer, ends up on top.
	    /// </summary>
	    protected override void OnDraw(Canvas canvas)
	    {
		    base.OnDraw(canvas);
		    if (rightSelected)
		    {
			    DrawLeftButton(canvas);
			    DrawRightButton(canvas);
		    }
		    else
		    {
			    DrawRightButton(canvas);
			    DrawLeftButton(canvas);
		    }
	    }

	    /// <summary>
	    /// Example with canvasWidth 400, canvasHeight 100 and stroke 4: middleX is 200, the box
	    /// spans 4..200 by 4..76, and the pointer runs from (90,76) to a tip at (100,96) and back
	    /// to (110,76); the bottom pointerWidth pixels are kept free for it.
	    /// </summary>
	    private void DrawLeftButton(Canvas canvas)
	    {
		    var p = strokeWidht;
		    var filterPath = new Path();
		    var middleX = canvasWidth / 2;
		    paintRounded.Color = rightSelected ? colorNotSelected : colorSelected;
		    paintRoundedNotSelected.Color = colorSelected;
		    filterPath.MoveTo(middleX, p);
		    filterPath.LineTo(p, p);
		    filterPath.LineTo(p, canvasHeight - pointerWidth - p);
		    filterPath.LineTo(middleX, canvasHeight - pointerWidth - p);
		    filterPath.Close();
		    canvas.DrawPath(filterPath, rightSelected ? paintRoundedNotSelected : paintRounded);
		    // paintRoundedNotSelected is shared with the right segment, so its style goes back to
		    // Stroke after the fill.
		    if (BackColorSolidSet && rightSelected)
		    {
			    paintRoundedNotSelected.SetStyle(Paint.Style.Fill);
			    paintRoundedNotSelected.Color = BackColorSolid;
			    canvas.DrawPath(filterPath, paintRoundedNotSelected);
			    paintRoundedNotSelected.SetStyle(Paint.Style.Stroke);
		    }
		    if (!rightSelected)
		    {
			    paintNormal.Color = rightSelected ? colorNotSelected : colorSelected;
			    // The rect spans cornerEffect on each side of middleX and covers the rounded inner
			    // corners, so the selected box meets the middle edge squarely.
			    canvas.DrawRect(
				    middleX - cornerEffect,
				    p,
				    middleX + cornerEffect,
				    canvasHeight - pointerWidth - p,
				    paintNormal);
			    var path = new Path();
			    path.MoveTo((middleX - pointerWidth) / 2, canvasHeight - pointerWidth - p);
			    path.LineTo(middleX / 2, canvasHeight - p);
			    path.LineTo((middleX + pointerWidth) / 2, canvasHeight - pointerWidth - p);
			    path.Close();
			    canvas.DrawPath(path, paintNormal);
		    }
		    // The text colors are swapped against the fill: a selected segment shows
		    // colorNotSelected text on colorSelected.
		    paintText.Color = rightSelected ? colorSelected : colorNotSelected;
		    // circleX is the right end of the centered label; the y passed to DrawText is the text
		    // baseline at half the height.
		    var circleX = (int) (middleX / 2 + getTextLength(paintText, leftTxt.Text, fontSize) / 2);
		    canvas.DrawText(
			    leftTxt.Text, 
			    p + middleX / 2 - getTextLength(paintText, leftTxt.Text, fontSize) / 2,
			    canvasHeight / 2,
			    paintText);
		    if (circleLeft)
		    {
			    DrawNumberCircle(canvas, circleX, rightSelected ? colorSelected : colorNotSelected, circleTxtLeft);
		    }
	    }

	    private void DrawRightButton(Canvas canvas)
	    {
		    var p = strokeWidht;
		    var filterPath = new Path();
		    var middleX = canvasWidth / 2;
		    paintRounded.Color = rightSelected ? colorSelected : colorNotSelected;
		    paintRoundedNotSelected.Color = colorSelected;
		    filterPath.MoveTo(middleX + p, p);
		    filterPath.LineTo(canvasWidth - p, p);
		    filterPath.LineTo(canvasWidth - p, canvasHeight - pointerWidth - p);
		    filterPath.LineTo(middleX + p, canvasHeight - pointerWidth - p);
		    filterPath.Close();
		    canvas.DrawPath(filterPath, rightSelected ? paintRounded : paintRoundedNotSelected);
		    // Mirrors the left segment: the fill goes in only while the right segment is
		    // unselected.
		    if (BackColorSolidSet && !rightSelected)
		    {
			    paintRoundedNotSelected.SetStyle(Paint.Style.Fill);
			    paintRoundedNotSelected.Color = BackColorSolid;
			    canvas.DrawPath(filterPath, paintRoundedNotSelected);
			    paintRoundedNotSelected.SetStyle(Paint.Style.Stroke);
		    }
		    if (rightSelected)
		    {
			    paintNormal.Color = rightSelected ? colorSelected : colorNotSelected;
			    // This rect starts at middleX - p rather than middleX - cornerEffect, so it
			    // reaches less far left than the left segment's connector.
			    canvas.DrawRect(middleX - p, p, middleX + cornerEffect, canvasHeight - pointerWidth - p, paintNormal);
			    var path = new Path();
			    path.MoveTo(middleX + (middleX - pointerWidth) / 2, canvasHeight - pointerWidth - p);
			    path.LineTo(middleX + middleX / 2, canvasHeight - p);
			    path.LineTo(middleX + (middleX + pointerWidth) / 2, canvasHeight - pointerWidth - p);
			    path.Close();
			    canvas.DrawPath(path, paintNormal);
		    }
		    paintText.Color = rightSelected ? colorNotSelected : colorSelected;
		    var circleX = (int) (middleX + middleX / 2 + getTextLength(paintText, rightTxt.Text, fontSize) / 2);
		    canvas.DrawText(
			    rightTxt.Text, 
			    middleX + middleX / 2 - getTextLength(paintText, rightTxt.Text, fontSize) / 2,
			    canvasHeight / 2,
			    paintText);
		    if (circleRight)
		    {
			    DrawNumberCircle(canvas, circleX, rightSelected ? colorNotSelected : colorSelected, circleTxtRight);
		    }
	    }

	    /// <summary>
	    /// With height 100 and pointerWidth 20, s is 40, the radius is 26, and the circle center
	    /// lies 39 px right of posX; the number's baseline sits at s + radius / 2, which is 53.
	    /// </summary>
	    private void DrawNumberCircle(Canvas canvas, int posX, Color color, string number)
	    {
		    var s = (canvasHeight - pointerWidth) / 2;
		    var radius = s * 2 / 3;
		    var x = posX + 3 * radius / 2;
		    paintNormal.Color = color;
		    canvas.DrawCircle(x, s, radius, paintNormal);
		    // The badge text takes the other of the two colors, so it stands out against the
		    // circle.
		    paintText.Color = color == colorSelected ? colorNotSelected : colorSelected;
		    canvas.DrawText(number, x - getTextLength(paintText, number, fontSize) / 2, s + radius / 2, paintText);
	    }

	    private int GetTextHeight()
	    {
		    var bounds = new Rect();
		    paintText.GetTextBounds(rightTxt.Text, 0, rightTxt.Text.Length, bounds);
		    return bounds.Height();
	    }


	    /// <summary>
	    /// This sets the paint's TextSize, 16 times density, e.g. 32 px at density 2, and DrawText
	    /// relies on that size because this call always comes first.
	    /// </summary>
	    private float getTextLength(Paint p, string txt, int fSize)
	    {
		    var f = Resources.DisplayMetrics.Density;
		    var s = fSize * f;
		    p.TextSize = s;
		    return p.MeasureText(txt);
	    }

	    public event EventHandler LeftPressed;

	    public StringsIds LeftTxt
	    {
		    get => leftTxt;
		    set => leftTxt = value;
	    }

	    public StringsIds RightTxt
	    {
		    get => rightTxt;
		    set => rightTxt = value;
	    }

	    /// <summary>
	    /// These setters do not call Invalidate, so a new badge shows on the next redraw.
	    /// </summary>
	    public string CircleTxtLeft
	    {
		    get => circleTxtLeft;
		    set
		    {
			    circleTxtLeft = value;
			    circleLeft = !TextUtils.IsEmpty(circleTxtLeft);
		    }
	    }

	    public string CircleTxtRight
	    {
		    get => circleTxtRight;
		    set
		    {
			    circleTxtRight = value;
			    circleRight = !TextUtils.IsEmpty(circleTxtRight);
		    }
	    }

	    public Color Color
	    {
		    get => colorSelected;
		    set
		    {
			    colorSelected = value;
			    Invalidate();
		    }
	    }

	    /// <summary>
	    /// Any value other than 1, such as 0 or 2, selects the left segment.
	    /// </summary>
	    public int Index
	    {
		    get => index;
		    set
		    {
			    index = value;
			    rightSelected = index == 1;
			    Invalidate();
		    }
	    }

	    /// <summary>
	    /// Shares storage with colorNotSelected, so the getter also returns a color that was set
	    /// through BackColor.
	    /// </summary>
	    public Color BackColorSolid
	    {
		    get => colorNotSelected;
		    set
		    {
			    colorNotSelected = value;
			    BackColorSolidSet = true;
			    Invalidate();
		    }
	    }

        public int BackColor
        {
            get => mBackcolor;
            set
            {
                mBackcolor = value;
                colorNotSelected = context.GetColorObject(mBackcolor);
                Invalidate();
            }
        }

	    public FontStyle FontStyle
	    {
		    get => fontStyle;
		    set => fontStyle = value;
	    }

	    private void OnLeftPressed()
	    {
		    LeftPressed.Raise(this, EventArgs.Empty);
	    }

	    public event EventHandler RightPressed;

	    private void OnRightPressed()
	    {
		    RightPressed.Raise(this, EventArgs.Empty);
	    }

	    /// <summary>
	    /// Only a touch down is handled, and only on the unselected half: a tap on the selected
	    /// half or exactly at the middle does nothing. Every event returns true, so the view
	    /// consumes them all. index is not updated here; only rightSelected and the pressed events
	    /// change.
	    /// </summary>
	    public override bool OnTouchEvent(MotionEvent ev)
	    {
		    if (ev.Action == MotionEventActions.Down)
		    {
			    var x = ev.GetX();
			    if (x < canvasWidth / 2 && rightSelected)
			    {
				    rightSelected = false;
				    Invalidate();
				    OnLeftPressed();
			    }
			    else if (x > canvasWidth / 2 && !rightSelected)
			    {
				    rightSelected = true;
				    Invalidate();
				    OnRightPressed();
			    }
		    }
		    return true;
	    }

	    protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
	    {
		    base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		    // Both sizes are taken from the measure specs as they are, whatever their mode.
		    canvasWidth = MeasureSpec.GetSize(widthMeasureSpec);
		    canvasHeight = MeasureSpec.GetSize(heightMeasureSpec);
		    setupPaints();
	    }

	    public IMvxBindingContext BindingContext { get; set; }

	    protected override void Dispose(bool disposing)
	    {
		    if (disposing)
		    {
			    // Bindings are cleared only on managed disposal, before the base view is released.
			    BindingContext.ClearAllBindings();
		    }

		    base.Dispose(disposing);
	    }

	    /// <summary>
	    /// Setting this forwards to the binding context, which is also what starts the bindings
	    /// deferred with DelayBind.
	    /// </summary>
	    public virtual object DataContext
	    {
		    get { return BindingContext.DataContext; }
		    set { BindingContext.DataContext = value; }
	    }

	    /// <summary>
	    /// Items must hold at least two entries: entry 0 feeds the left title and badge, and entry
	    /// 1 feeds the right. Binding BackColor to BackColorSolid switches the solid fill on for
	    /// the unselected segment.
	    /// </summary>
	    private void CreateBindings()
	    {
		    var set = this.CreateBindingSet<SegmentedControl, SegmentedViewModel>();

		    set.Bind(this).For((global::Gandalf.Droid.Shared.Graphics.SegmentedControl t) =>
				    t.Color)
			    .To((global::Gandalf.ViewModels.Common.SegmentedViewModel m) => m.TintColor);
		    set.Bind(this).For((SegmentedControl t) => t.BackColorSolid).To((SegmentedViewModel m) => (m.BackColor));
		    set.Bind(this).For((global::Gandalf.Droid.Shared.Graphics.SegmentedControl t) =>
				    t.FontStyle)
			    .To((global::Gandalf.ViewModels.Common.SegmentedViewModel m) => (m.FontStyle));
		    set.Bind(this).For((global::Gandalf.Droid.Shared.Graphics.SegmentedControl t) =>
				    t.LeftTxt)
			    .To((global::Gandalf.ViewModels.Common.SegmentedViewModel m) => (m.Items[0].Title));
		    set.Bind(this).For((global::Gandalf.Droid.Shared.Graphics.SegmentedControl t) =>
				    t.RightTxt)
			    .To((global::Gandalf.ViewModels.Common.SegmentedViewModel m) => (m.Items[1].Title));
		    set.Bind(this).For((global::Gandalf.Droid.Shared.Graphics.SegmentedControl t) =>
				    t.CircleTxtLeft)
			    .To((global::Gandalf.ViewModels.Common.SegmentedViewModel m) => (m.Items[0].Badge.Text));
		    set.Bind(this).For((global::Gandalf.Droid.Shared.Graphics.SegmentedControl t) =>
				    t.CircleTxtRight)
			    .To((global::Gandalf.ViewModels.Common.SegmentedViewModel m) => (m.Items[1].Badge.Text));
		    set.Bind(this).For((global::Gandalf.Droid.Shared.Graphics.SegmentedControl t) =>
				    t.Index)
			    .To((global::Gandalf.ViewModels.Common.SegmentedViewModel m) => (m.SelectedIndex));
		    set.Apply();
	    }

    }
}
