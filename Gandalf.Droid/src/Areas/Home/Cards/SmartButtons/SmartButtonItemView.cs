/*
 * Draws one tab-like button of the smart button row and binds it to a SmartButtonViewModel.
 * Construction creates an MvvmCross binding context and binds once; _isBound makes the later call
 * from OnFinishInflate a no-op. On the first draw with a nonzero canvas, the view builds a
 * StateListDrawable from SelectedColor and installs it as its background. The selected states use
 * bitmaps from GetDrawShadow, which fills the bitmap with the color and then draws rectangles
 * lying just outside the view through a shadow paint, so mostly their shadow shows along chosen
 * edges. PlacementEnum picks those edges, and Dispose releases the bitmaps, drawables and
 * bindings.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Home;
using Java.Lang;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Attributes;
using Gandalf.ViewModels;
using Exception = System.Exception;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Areas.Home.Cards.SmartButtons
{
    public class SmartButtonItemView : Android.Widget.TextView, IMvxBindingContextOwner
    {
        public enum Placement
        {
            Left = 0,
            Center = 1,
            Right = 2,
        }
        
        /// <summary>
        /// Read only by GetDrawShadow, which runs on the first draw, so the placement must be set
        /// before the view is drawn.
        /// </summary>
        public Placement PlacementEnum { get; set; } = Placement.Center;

        private Bitmap _shadowBitmap;
        
        /// <summary>
        /// The paint and path are shared with _dropShadowDrawable, which draws the same path with
        /// the same paint.
        /// </summary>
        private readonly Paint DropShadowPaint = new Paint();
        private readonly Path path = new Path();
        private readonly Canvas ShadowCanvas = new Canvas();
        
        private int _defaultHeight;
        private readonly RectF _topRect = new RectF();
        private readonly RectF _rightRect = new RectF();
        private readonly RectF _leftRect = new RectF();
        private int _left;
        private int _rightOffset;

        private DropShadowDrawable _dropShadowDrawable;
        /// <summary>
        /// Set on the first draw with a nonzero canvas; the background drawables are built only
        /// then and are not rebuilt afterwards.
        /// </summary>
        private bool _hasDrawn;
        private bool _isBound;
                
        private BitmapDrawable _selectedPressedBitmap;
        private BitmapDrawable _selectedBitmap;
        private ColorDrawable _pressedBitmap;
        private ColorDrawable _defaultBitmap;
        private StateListDrawable _states;

        public SmartButtonItemView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SmartButtonItemView(Context context) : base(context)
        {
            Initialize();
        }

        public SmartButtonItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SmartButtonItemView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            Clickable = true;
            _dropShadowDrawable = new DropShadowDrawable(path, DropShadowPaint);
            // The view's Context is cast to IMvxLayoutInflaterHolder, so the view must be created
            // with an MvvmCross-aware activity context or this cast throws.
            BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);
            // Bind can be called again from OnFinishInflate, but only the first call creates a
            // binding set.
            Bind();
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            if (DataContext != null)
            {
                Bind();
            }
            else
            {
                this.DelayBind(Bind);
            }
        }

        private void Bind()
        {
            if (_isBound)
            {
                return;
            }
            // The flag is set before the setup runs, so even a re-entrant call during setup does
            // not create a second binding set.
            _isBound = true;
            SetupDropShadow();
            this.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.SmartButtonActiveCenter);
            
            var set = this.CreateBindingSet<SmartButtonItemView, SmartButtonViewModel>();
            set.Bind(this).For(t => t.Selected).To(vm => vm.Selected);
            set.Bind(this).For(t => t.SelectedColor).To(vm => vm.SelectedColor);
            set.Bind(this).For(t => t.Text).To(vm => vm.Title);
            set.Bind(this).For("TextColor").To(vm => vm.TitleColor);
            // Binds the Click event to the view model's OnSelect, so a tap runs the view model's
            // selection action.
            set.Bind(this).For(nameof(Click)).To(vm => vm.OnSelect);
            set.Bind(this).For(t => t.Enabled).To(vm => vm.Enabled);
            // NudgeTag and the test identifier go to Tag and a test-ID binding rather than to
            // anything visible.
            set.Bind(this).For(t => t.NudgeTag).To(vm => vm.NudgeTag);
            set.Bind(this).For(v => v.BindTestIdentifier()).To(vm => vm.UITestID);
            set.Apply();
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The size check skips draws made before layout; a 0×0 canvas would give an invalid
            // bitmap size.
            if (!_hasDrawn && canvas.Width > 0 && canvas.Height > 0)
            {
                _hasDrawn = true;
                _selectedPressedBitmap = new BitmapDrawable(Context.Resources, GetDrawShadow(canvas.Width, canvas.Height, SelectedColor.WithAlpha(.5f).ToDroidColor()));
                _selectedBitmap = new BitmapDrawable(Context.Resources, GetDrawShadow(canvas.Width, canvas.Height, SelectedColor.ToDroidColor()));
                _pressedBitmap = new ColorDrawable(SelectedColor.WithAlpha(.5f).ToDroidColor());
                _defaultBitmap = new ColorDrawable(Color.Transparent);

                // StateListDrawable uses the first entry whose states all match, so order matters:
                // a selected but disabled button (the minus sign means "not enabled") shows
                // transparent, selected and pressed shows the half-alpha shadowed bitmap, and
                // selected shows the full-color one. Pressed alone shows a flat half-alpha color,
                // and the empty state array is the transparent catch-all.
                var states = new StateListDrawable();
                states.AddState(new[] { Android.Resource.Attribute.StateSelected, -Android.Resource.Attribute.StateEnabled }, _defaultBitmap);
                states.AddState(new[] { Android.Resource.Attribute.StateSelected, Android.Resource.Attribute.StatePressed }, _selectedPressedBitmap);
                states.AddState(new[] { Android.Resource.Attribute.StateSelected }, _selectedBitmap);
                states.AddState(new[] { Android.Resource.Attribute.StatePressed }, _pressedBitmap);
                states.AddState(new int[] { }, _defaultBitmap); ;
                Background = states;
            }
            base.OnDraw(canvas);
        }

        private void SetupDropShadow()
        {
            // DropShadowDrawable drawing.
            var dx = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, Context.Resources.DisplayMetrics);
            // The variable named dx is passed as the vertical offset, so the shadow falls 4dp
            // downward with a 5dp blur in black at alpha 70 of 255.
            var shadowSize = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, Context.Resources.DisplayMetrics);
            DropShadowPaint.SetShadowLayer(shadowSize, 0, dx, new Android.Graphics.Color(0, 0, 0, 70));
            DropShadowPaint.AntiAlias = true;

            // Converted to pixels for the current density; at density 2.0 these become 40px above,
            // 20px to the side and 44px of extra reach.
            _defaultHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 20, Context.Resources.DisplayMetrics);
            _left = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Context.Resources.DisplayMetrics);
            _rightOffset = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 22, Context.Resources.DisplayMetrics);
        }
        

        /// <summary>
        /// The rectangles lie outside the bitmap: the top one spans y from -20dp to 0, and the side
        /// ones sit left of x 0 or right of the view's Right. Only their blurred, downward-shifted
        /// shadow reaches the visible area, shading those edges. Right and Bottom are the view's
        /// edges in its parent's coordinates, not the width and height passed in.
        /// </summary>
        private Bitmap GetDrawShadow(int width, int height, Android.Graphics.Color backgroundColor)
        {
            //Drawing for the Top's upper half
            _topRect.Left = -_left;
            _topRect.Top = -_defaultHeight;
            _topRect.Right = Right + _rightOffset;
            _topRect.Bottom = 0;

            //Drawing for the Right's rect part
            _rightRect.Left = Right;
            _rightRect.Top = -_defaultHeight;
            _rightRect.Right = Right + _left;
            _rightRect.Bottom = Bottom + _rightOffset;

            //Drawing for the Left's rect part
            _leftRect.Left = -_left;
            _leftRect.Top = -_defaultHeight;
            _leftRect.Right = 0;
            _leftRect.Bottom = Bottom + _rightOffset;

            // Left placement shades the top and right edges, Right placement the left and top, and
            // Center all three. Any other value gets only the top.
            if (PlacementEnum == Placement.Right)
            {
                path.AddRect(_leftRect, Path.Direction.Cw);
                path.AddRect(_topRect, Path.Direction.Cw);
            }
            else if (PlacementEnum == Placement.Center)
            {
                path.AddRect(_leftRect, Path.Direction.Cw);
                path.AddRect(_topRect, Path.Direction.Cw);
                path.AddRect(_rightRect, Path.Direction.Cw);
            }
            else if (PlacementEnum == Placement.Left)
            {
                path.AddRect(_topRect, Path.Direction.Cw);
                path.AddRect(_rightRect, Path.Direction.Cw);
            }
            else
            {
                path.AddRect(_topRect, Path.Direction.Cw);
            }

            // The bitmap is cleared, filled with backgroundColor, and then the path is drawn so
            // its shadow lies on top of the fill.
            _shadowBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            ShadowCanvas.SetBitmap(_shadowBitmap);
            _shadowBitmap.EraseColor(0);
            ShadowCanvas.DrawColor(backgroundColor);
            ShadowCanvas.DrawPath(path, DropShadowPaint);
            return _shadowBitmap;
        }
        
        private void DisposeBitmapDrawable(BitmapDrawable bitmapDrawable)
        {
            if (bitmapDrawable?.Bitmap != null)
            {
                bitmapDrawable.Bitmap.Recycle();
                bitmapDrawable.Bitmap.Dispose();
                bitmapDrawable.Dispose();
                bitmapDrawable = null;
            }
        }

        private void DisposeDrawable(ColorDrawable colorDrawable)
        {
            if (colorDrawable != null)
            {
                colorDrawable.Dispose();
                colorDrawable = null;
            }
        }

        private GNColor _isSelected;
        /// <summary>
        /// PostInvalidate only queues a redraw, so the new color is stored before that redraw runs
        /// even though it is assigned afterwards.
        /// </summary>
        public GNColor SelectedColor
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    PostInvalidate();
                }

                _isSelected = value;
            }
        }

        /// <summary>
        /// The getter always returns 0; the setter stores the number as a string in the view's Tag.
        /// </summary>
        public int NudgeTag { get { return default(int); } set { Tag = (Java.Lang.Object)(value + string.Empty); } }

        private void SafeDispose(IDisposable objectToBeDisposed)
        {
            if (objectToBeDisposed != null)
            {
                objectToBeDisposed.Dispose();
                objectToBeDisposed = null;
            }
        }

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Bindings are cleared first so no binding writes to the view while its drawables
                // are being released.
                BindingContext.ClearAllBindings();
                
                // Dispose of all disposables
                SafeDispose(_states);
                DisposeDrawable(_pressedBitmap);
                DisposeDrawable(_defaultBitmap);
                DisposeBitmapDrawable(_selectedBitmap);
                DisposeBitmapDrawable(_selectedPressedBitmap);
                SafeDispose(path);
                SafeDispose(DropShadowPaint);
                SafeDispose(ShadowCanvas);
                SafeDispose(_dropShadowDrawable);
                // See https://github.com/MvvmCross/MvvmCross/issues/2177 for details
                if (Background != null)
                {
                    // Clearing the callback detaches the background drawable from this view before
                    // the reference is dropped.
                    Background.Callback = null;
                    Background = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Null when no data context is set or it is not a SmartButtonViewModel.
        /// </summary>
        public SmartButtonViewModel ViewModel => DataContext as SmartButtonViewModel;

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }

    /// <summary>
    /// Draws the shared path with the shared paint; SetAlpha and SetColorFilter are empty, so alpha
    /// and color filters have no effect on it.
    /// </summary>
    public class DropShadowDrawable : Drawable
    {
        private readonly Path _path;
        private readonly Paint _paint;

        public override int Opacity => 1;

        public DropShadowDrawable(Path path, Paint paint)
        {
            _path = path;
            _paint = paint;
        }

        public override void Draw(Canvas canvas)
        {
            canvas.DrawPath(_path, _paint);
        }

        public override void SetAlpha(int alpha)
        {
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
        }
    }
}
