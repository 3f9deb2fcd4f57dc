/*
 * Hosts an SESpeech animation and turns on its automatic mode exactly when the bound collection
 * holds four values. Any other count turns it off, and a null collection leaves the flag
 * unchanged.
 */
using System.Collections.ObjectModel;
using Android.Content;
using Android.Util;
using Gandalf.ViewModels.FineTuning;
using Gandalf.Views.SoundEnhancer;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    public class SESpeechFocusAnimationControl : SEAnimationControl<SpeechModel>
    {
        public SESpeechFocusAnimationControl(Context context) : base(context)
        {
        }

        public SESpeechFocusAnimationControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SESpeechFocusAnimationControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        internal override SEAnimation<SpeechModel> CreateAnimation()
        {
            return new SESpeech(Context);
        }

        public override ObservableCollection<SEFeatureValueViewModel> Values
        {
            get => base.Values;
            set
            {
                base.Values = value;

                if (value != null)
                {
                    // The base stores the collection first, and only then is the flag derived from
                    // its size.
                    this.animation.Model.HasAutomatic = value.Count == 4;
                }
            }
        }
    }
}
