/*
 * An ImageView that owns its MvvmCross binding context and binds itself to an IconViewModel. Every
 * constructor calls Init, which creates the context and defers Bindings until a data context is
 * set. Bindings then wires the image source through a converter, the tint, IsIndeterminate and a
 * test identifier. Setting ClipLeftRect or ClipTopRect triggers a redraw, and when both are
 * positive OnDraw cuts a rounded rectangle out of the top-right corner. Dispose clears all
 * bindings.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("gandalf/droid/shared/viewcontrols/ImageControl")]
    public class ImageControl : ImageView, IMvxBindingContextOwner
    {
        public ImageControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public ImageControl(Context context) : base(context)
        {
            Init(context);
        }

        public ImageControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context);
        }

        void Init(Context context)
        {
            // The layout inflater holder is null when the context does not implement that
            // interface.
            BindingContext = new MvxAndroidBindingContext(context, context as IMvxLayoutInflaterHolder, null);
            // DelayBind runs Bindings once DataContext is assigned, not immediately.
            this.DelayBind(Bindings);
        }

        float clipLeftRect;
        float clipTopRect;
        bool isIndeterminate;
        AnimationDrawable loadingAnimation;

        protected override void OnDraw(Canvas canvas)
        {
            if (clipTopRect > 0 && clipLeftRect > 0)
            {
                canvas.Save();

                // The full bounds are added clockwise and the inner rectangle counter-clockwise;
                // under the path's default winding fill the opposite direction turns the inner
                // rectangle into a hole, so drawing there is clipped away.
                var path = new Path();
                path.AddRect(0, 0, Width, Height, Path.Direction.Cw);
                // Both edges scale with Width. Example: Width 100, ClipLeftRect 0.6, ClipTopRect
                // 0.7 cut x 60..100, y 0..30, with radius min(60, 30) / 2 = 15.
                var r = Math.Min(clipLeftRect * Width, (1 - ClipTopRect) * Width) / 2;
                path.AddRoundRect(clipLeftRect * Width, 0, Width, (1 - ClipTopRect) * Width, r, r,
                    Path.Direction.Ccw);
                canvas.ClipPath(path);
                // Drawing inside Save/Restore keeps the clip from affecting anything drawn after
                // this view.
                base.OnDraw(canvas);
                canvas.Restore();
            }
            else
            {
                base.OnDraw(canvas);
            }
        }

        protected override void DrawableStateChanged()
        {
            base.DrawableStateChanged();
            // Forces a redraw so drawables that depend on pressed or selected state show the new
            // state.
            Invalidate();
        }

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BindingContext.ClearAllBindings();
            }

            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public bool IsIndeterminate
        {
            get => isIndeterminate;
            set => UpdateIsIndeterminate(value);
        }

        void UpdateIsIndeterminate(bool value)
        {
            isIndeterminate = value;
            // The drawable is read again on every set, so the current image is used. The animation
            // is started only for true with an AnimationDrawable; false is merely stored.
            loadingAnimation = Drawable as AnimationDrawable;

            if (value && loadingAnimation != null)
            {
                loadingAnimation.Start();
            }
        }

        public float ClipTopRect
        {
            get => clipTopRect;
            set
            {
                // A redraw is requested only when the value actually changes.
                if (clipTopRect != value)
                {
                    clipTopRect = value;
                    Invalidate();
                }
            }
        }

        public float ClipLeftRect
        {
            get => clipLeftRect;
            set
            {
                if (clipLeftRect != value)
                {
                    clipLeftRect = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// A DataContext that is not an IconViewModel makes this cast throw.
        /// </summary>
        public IconViewModel ViewModel => (IconViewModel) DataContext;

        void Bindings()
        {
            // Without a data context, no bindings are created.
            if (DataContext == null)
            {
                return;
            }

            var set = this.CreateBindingSet<ImageControl, IconViewModel>();

            set.Bind(this)
                .For("ImageSrc")
                .To(vm => vm.IconName)
                .WithConversion("DroidAnimateUnselected");
            set.Bind(this).For("Tint").To(vm => vm.CurrentColor);
            set.Bind(this).For(view => view.IsIndeterminate).To(vm => vm.IsIndeterminate);
            set.Bind(this).For(v => v.BindTestIdentifier()).To(vm => vm.UITestID);
            set.Apply();
        }
    }
}
