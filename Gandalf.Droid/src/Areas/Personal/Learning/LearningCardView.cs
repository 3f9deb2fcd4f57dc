/*
 * Shows one help item as a card whose text, image, video, box colours and border colour come from
 * a HelpItemViewModel through MvvmCross bindings. Every constructor prepares an empty rectangular
 * drawable for the border. After inflation, OnFinishInflate looks up the child views and only then
 * builds the bindings, because those bindings target the looked-up fields. A new BorderColor
 * restrokes that drawable and sets it as the card background.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Help;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.Learning
{
    /// <summary>
    /// Learning card view.
    /// </summary>
    [Register("gandalf.droid.areas.personal.learning.LearningCardView")]
    public class LearningCardView : BindableCardView<HelpItemViewModel>
    {
        private LinearLayout textBox;
        private LinearLayout imageVideoBox;
        private LabelControl title;
        private LabelControl message;
        private ImageControl image;
        private VideoViewTexture video;

        private Color borderColor;
        private GradientDrawable borderDrawable;

        public LearningCardView(Context context) : base(context)
        {
            Initialize();
        }

        public LearningCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public LearningCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            borderDrawable = new GradientDrawable();
            borderDrawable.SetShape(ShapeType.Rectangle);
        }

        /// <summary>
        /// Android calls this after the card is inflated from XML, so a card created with new in
        /// code gets no child lookups and no bindings.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            title = FindViewById<LabelControl>(Resource.Id.title_label);
            message = FindViewById<LabelControl>(Resource.Id.message_label);
            image = FindViewById<ImageControl>(Resource.Id.help_image);
            video = FindViewById<VideoViewTexture>(Resource.Id.help_video);
            textBox = FindViewById<LinearLayout>(Resource.Id.text_box);
            imageVideoBox = FindViewById<LinearLayout>(Resource.Id.image_video_box);

            // Must come after the lookups: Bind receives the fields' current values, so calling it
            // earlier would hand it null targets.
            SetupBindings();
        }

        private void SetupBindings()
        {
            var bindingSet = this.CreateBindingSet<LearningCardView, HelpItemViewModel>();

            bindingSet.Bind(title).To(vm => vm.Title);
            bindingSet.Bind(message).To(vm => vm.Body);

            bindingSet.Bind(image).For("ImageSrc").To(vm => vm.HelpImage.IconName);

            bindingSet.Bind(textBox).For("BackgroundColor").To(vm => vm.TextBoxBackgroundColor);
            bindingSet.Bind(imageVideoBox).For("BackgroundColor").To(vm => vm.InnerViewBackgroundColor);

            // Binds the card itself, so InnerViewBorderColor reaches the BorderColor setter and
            // from there SetBorderColor.
            bindingSet.Bind(this).For(t => t.BorderColor).To(vm => vm.InnerViewBorderColor);

            // When the player raises Completion, the video is paused.
            video.VideoFinishedPlaying += (sender, args) =>
            {
                video.PauseVideo();
            };

            bindingSet.Bind(video).For("VideoViewTextureSrc").To(vm => vm.HelpVideo);

            bindingSet.Apply();
        }
        private void SetBorderColor(Color newBorderColor)
        {
            // Only the stroke is set here, with a width from Context.GetPxValue(1); the same
            // drawable is reused for each colour change.
            borderDrawable.SetStroke(Context.GetPxValue(1), newBorderColor);
            Background = borderDrawable;
        }

        public Color BorderColor
        {
            get => borderColor;
            // SetProperty receives the backing field, the new value and SetBorderColor, which is
            // how a bound colour ends up on the drawable.
            set { this.SetProperty(ref borderColor, value, SetBorderColor, nameof(BorderColor)); }
        }
    }
}
