/*
 * Stacks a level text, a gain slider and a title label vertically, binds them to the slider view
 * model, and passes slider events up to a parent that implements IGainSliderImplicitHost. The
 * level text starts hidden at zero scale and is animated in when a drag begins and out when it
 * ends. Each forwarded event reports this control as the host, and it is dropped when the parent
 * does not implement the interface.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.FineTuning;
using Gandalf.ViewModels.Home;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.GainControl
{
    public class GainSliderCompoundControl : LinearLayoutBase<GainSliderCompoundControl, GainSliderViewModel>, IGainSliderImplicitHost
	{
		public GainSliderCompoundControl(Context context) : base(context)
		{
			Initialize(context);
		}

		public GainSliderCompoundControl(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context, attrs);
		}

		public GainSliderCompoundControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Initialize(context, attrs, defStyleAttr);
		}

		TextView level;
		GainSliderControl slider;
		LabelControl title;

		void Initialize(Context context, IAttributeSet attrs = null, int defStyleAttr = 0, int defStyleRes = 0)
		{
            this.SetClipChildren(false);
			Orientation = Orientation.Vertical;

			level = new TextView(context);
			level.Typeface = SharedThemeManager.DarkTheme.FontStyles.CardVolume3Active.FullName.GetTypefaceFromString();
            // The theme size is divided by display density before being assigned through the
            // TextSize property, which takes scaled units.
            level.TextSize = SharedThemeManager.DarkTheme.FontStyles.CardVolume3Active.Size / Resources.DisplayMetrics.Density;
            level.Gravity = GravityFlags.Center;

			slider = new GainSliderControl(context, null);
			title = new LabelControl(context);

            var p = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            p.Gravity = GravityFlags.CenterHorizontal;
            // Negative 15 dp margins pull the level text and the title onto the slider's top and
            // bottom edges so the three overlap.
            p.BottomMargin = (int)(Resources.DisplayMetrics.Density * -15);

			AddView(level, p);

            p = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            // Weight 1 gives the slider the height left over after the level and title are
            // measured.
            p.Weight = 1;
			p.Gravity = GravityFlags.CenterHorizontal;
            
            AddView(slider, p);

            p = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            p.Gravity = GravityFlags.CenterHorizontal;
            p.TopMargin = (int)(Resources.DisplayMetrics.Density * -15);

            AddView(title, p);

            title.SetMaxLines(1);
            title.SetMinLines(1);
            title.TextAlignment = Android.Views.TextAlignment.Center;

			title.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<GainSliderCompoundControl, GainSliderViewModel> set)
        {
            set.Bind(title).For(mn => mn.DataContext).To(m => m.Title);
            // The level text and its test identifier come from VolumeText, while the slider gets
            // the Slider child view model as its own data context.
            set.Bind(level).For(mn => mn.Text).To(m => m.VolumeText.Text.Text);

			set.Bind(level).For(v => v.BindTestIdentifier()).To(vm => vm.VolumeText.UITestID);

			set.Bind(slider).For(mn => mn.DataContext).To(m => m.Slider);
        }

		internal float TextSizeInPixels
        {
			set
            {
				level.SetTextSize(ComplexUnitType.Px, value);
			}
        }

        public string Title
		{
			get => title.Text;
			set => title.Text = value;
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);

			// Runs only when the layout changed, placing the level text one text height below its
			// spot at zero scale so the begin animation grows it in from there.
			if( changed ) {
				level.TranslationY = level.Height;
				level.ScaleY = level.ScaleX = 0f;
			}
		}

        public void SliderValueChanged(View host, GainSliderControl slider, float value)
        {
			var cgh = Parent as IGainSliderImplicitHost;

			// The parent sees this compound control as the host, not the inner host passed in.
			cgh?.SliderValueChanged(this, slider, value);
        }

        public void SliderValueChangeBegin(View host, GainSliderControl slider)
        {
			level.Animate().ScaleX(1).ScaleY(1).TranslationY(0).SetDuration(300).Start();

			var cgh = Parent as IGainSliderImplicitHost;
            cgh?.SliderValueChangeBegin(this, slider);
        }

        public void SliderValueChangeEnd(View host, GainSliderControl slider)
        {
			// Shrinks the level text back to zero over 300 ms, moving it half its height down.
			level.Animate().ScaleX(0).ScaleY(0).TranslationY(level.Height / 2).SetDuration(300).Start();

			var cgh = Parent as IGainSliderImplicitHost;
			cgh?.SliderValueChangeEnd(this, slider);
        }
    }
}
