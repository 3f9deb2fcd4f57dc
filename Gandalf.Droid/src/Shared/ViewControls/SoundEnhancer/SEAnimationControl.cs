using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;

#if __ANDROID__
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Views.SoundEnhancer;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    public class LabelState
    {
        internal TextView TextView;
        internal string Text;
        internal float Value;
        internal float Alpha;
        internal float TranslateY;

        public LabelState(Context context, string text, float value)
        {
            this.Text = text;
            this.Value = value;
            this.Alpha = 0;
            this.TranslateY = 0;
            this.TextView = new TextView(context);
            this.TextView.SetTypeface(Droid.Extensions.TypefaceHelper.GetTypeface(SharedThemeManager.DarkTheme.FontStyles.CardTitle2ActiveCenter), Android.Graphics.TypefaceStyle.Normal);
            this.TextView.SetTextColor(Droid.Extensions.ColorExtension.ToDroidColor(SharedThemeManager.DarkTheme.ElementContrast, 1f));
            this.TextView.Text = text;
            this.TextView.TextSize = SharedThemeManager.DarkTheme.FontStyles.CardTitle2ActiveCenter.Size;
        }
    }

    public abstract class SEAnimationControl<T> : FrameLayoutBase<SEAnimationControl<T>, SEFeatureViewModel>, ISEAnimationControl where T : ISEModel
    {
        internal LabelControl topLabel;
        internal SEValueTextView stateLabel;
        internal SEAnimation<T> animation;
        private LabelAndSliderControl labelAndSlider;
        private ObservableCollection<SEFeatureValueViewModel> model;
        private DateTime done;
        private bool visible = true;
        private bool active;

        internal abstract SEAnimation<T> CreateAnimation();

        public SEAnimationControl(Context context) : base(context)
        {
            Initialize();
        }

        public SEAnimationControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SEAnimationControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            topLabel = new LabelControl(Context);
            labelAndSlider = new LabelAndSliderControl(Context);
            stateLabel = new SEValueTextView(Context);
            AddView(animation = CreateAnimation(), new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

            SetClipChildren(false);
            SetClipToPadding(false);

            var topExtrasView = new LinearLayout(Context);
            topExtrasView.SetClipChildren(false);
            topExtrasView.SetClipToPadding(false);
            topExtrasView.Orientation = Orientation.Vertical;
            var topExtrasLayoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            topExtrasLayoutParams.Gravity = GravityFlags.Top | GravityFlags.Left;
            topExtrasLayoutParams.TopMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Resources.DisplayMetrics);
            topExtrasLayoutParams.LeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 30, Resources.DisplayMetrics);
            AddView(topExtrasView, topExtrasLayoutParams);

            topExtrasView.AddView(topLabel, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
            topExtrasView.AddView(stateLabel, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));

            ControlInitialized();

            this.labelAndSlider.Slider.SliderValueChanged += SliderValueChanged;
            this.labelAndSlider.Slider.SliderValueChanging += SliderValueChanging;

            topLabel.Alpha = 0;
            stateLabel.Alpha = 0;
            animation.Alpha = 0;
        }

        internal virtual void ControlInitialized()
        {
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<SEAnimationControl<T>, SEFeatureViewModel> set)
        {
            set.Bind(topLabel).To(m => m.Title);
            set.Bind(labelAndSlider).For(mn => mn.DataContext).To(m => m);
            set.Bind(this).For(mn => mn.Values).To(m => m.Values);
            set.Bind(this).For(mn => mn.EnabledFeature).To(m => m.Visible);
        }

        public string Title
        {
            get { return topLabel.Text; }
            set { topLabel.Text = value; }
        }

        public List<string> States
        {
            set
            {
                if (stateLabel != null)
                {
                    stateLabel.ClearStates();
                }

                if (value != null)
                {
                    float text = 0f;
                    foreach (string h in value)
                    {
                        stateLabel.AddState(h, text++ / (float)(value.Count - 1));
                    }
                    if (value.Count > 0)
                    {
                        stateLabel.SetSelectedIndex(0, false);
                        return;
                    }
                }
                else if (labelAndSlider != null)
                {
                    labelAndSlider.Slider.DefaultPositions = new float[0];
                }
                return;
            }
        }

        public void ForceHideIfNotActive()
        {
            if (this.animation.Animating && !this.active)
            {
                done = DateTime.Now;
                this.topLabel.Alpha = 0;
                this.stateLabel.Alpha = 0;
                this.animation.Alpha = 0;
                this.animation.Animating = false;
                if (InteractionEnded != null)
                    InteractionEnded.Invoke(this, EventArgs.Empty);
            }
        }

        private void SliderValueChanged(object sender, EventArgs args)
        {
            stateLabel.AdjustingValue = labelAndSlider.Slider.Value;

            var model = animation.Model;
            model.Value = labelAndSlider.Slider.Value;
            active = false;
            DateTime currentDone = done;
            PostDelayed(() =>
            {
                if (done == currentDone && animation != null)
                {
                    animation.Animating = false;

                    topLabel.Animate()
                        .Alpha(0)
                        .SetStartDelay(100)
                        .SetDuration(300)
                        .Start();

                    stateLabel.Animate()
                        .Alpha(0)
                        .SetStartDelay(100)
                        .SetDuration(300)
                        .Start();

                    if (InteractionEnded != null)
                        InteractionEnded.Invoke(this, EventArgs.Empty);
                }
            }, 1500);

            ((SEFeatureViewModel)DataContext).Select.Execute(IndexOfSelectedValue());
            var slider = sender as Droid.Shared.ViewControls.SliderControl.SliderControl;
            float mindist = 0f;
            float pos = slider.Value;
            float minv = float.MaxValue;
            foreach (float h in slider.DefaultPositions)
            {
                if (Math.Abs(pos - h) < minv)
                {
                    minv = Math.Abs(pos - h);
                    mindist = h;
                }
            }

            model = animation.Model;
            model.Value = mindist;
            slider.Value = mindist;
        }

        private int IndexOfSelectedValue()
        {
            int index = -1;
            int ind = 0;
            float pos = labelAndSlider.Slider.Value;
            float minv = float.MaxValue;
            foreach (float h in labelAndSlider.Slider.DefaultPositions)
            {
                if (Math.Abs(pos - h) < minv)
                {
                    minv = Math.Abs(pos - h);
                    index = ind;
                }
                ind++;
            }

            return index;
        }

        private void SliderValueChanging(object sender, EventArgs args)
        {
            this.done = DateTime.Now;

            var slider = sender as Droid.Shared.ViewControls.SliderControl.SliderControl;
            stateLabel.AdjustingValue = slider.Value;

            var model = animation.Model;
            model.Value = slider.Value;
            if (!animation.Animating)
            {
                active = true;
                animation.Animating = true;
                animation.Animate()
                    .Alpha(1)
                    .SetDuration(300)
                    .Start();

                topLabel.Animate()
                    .Alpha(1)
                    .SetDuration(300)
                    .Start();

                stateLabel.Animate()
                    .Alpha(1)
                    .SetDuration(300)
                    .Start();

                if (InteractionStarted != null)
                    InteractionStarted.Invoke(this, EventArgs.Empty);
            }
        }

        public bool EnabledFeature
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    labelAndSlider.SetVisible(visible);
                }
            }
        }

        public virtual ObservableCollection<SEFeatureValueViewModel> Values
        {
            get { return model; }
            set
            {
                if (model != null)
                {
                    foreach (var v in model)
                    {
                        v.PropertyChanged -= FeatureValueChanged;
                    }
                    model.CollectionChanged -= FeatureValueCollectionChanged;
                }

                this.model = value;

                if (model != null)
                {
                    foreach (var v in model)
                        v.PropertyChanged += FeatureValueChanged;
                    model.CollectionChanged += FeatureValueCollectionChanged;
                }

                RebuildStates();
            }
        }

        private void FeatureValueCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RebuildStates();
        }

        private void FeatureValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RebuildStates();
        }

        private void RebuildStates()
        {
            if (model == null)
            {
                States = new List<string>();
            }
            else
            {
                var items = new List<string>();
                for (int i = 0; i < this.model.Count; i++)
                {
                    items.Add(this.model[i].DisplayValue.Text);
                }

                States = items;
            }
        }


        public event EventHandler<EventArgs> InteractionStarted;
        public event EventHandler<EventArgs> InteractionEnded;

        public Gandalf.Home.IBaseSlider Slider => this.labelAndSlider;
    }
}
#endif
