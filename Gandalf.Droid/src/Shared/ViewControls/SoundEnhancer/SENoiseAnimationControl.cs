/*
 * Hosts an SENoise animation and passes the bound feature values into its noise model. After the
 * base stores the collection, the last entry's first feature value turns automatic mode on or off,
 * and the collection's size becomes the model's value count. A null or empty collection leaves the
 * model as it was.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Gandalf.ViewModels.FineTuning;
using Gandalf.Views.SoundEnhancer;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    public class SENoiseAnimationControl : SEAnimationControl<NoiseModel>
    {
        public SENoiseAnimationControl(Context context) : base(context)
        {
        }

        public SENoiseAnimationControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SENoiseAnimationControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Supplies the SENoise view that the base hosts; the Values setter below reaches its model
        /// through the inherited animation field.
        /// </summary>
        internal override SEAnimation<NoiseModel> CreateAnimation()
        {
            return new SENoise(Context);
        }

        public override ObservableCollection<SEFeatureValueViewModel> Values
        {
            get => base.Values;
            set
            {
                base.Values = value;

                if (value != null)
                {
                    var last = value.LastOrDefault();

                    if (last != null)
                    {
                        // The match against "PerEnvironment" is exact and case-sensitive, so any
                        // other first feature value on the last entry turns automatic mode off.
                        this.animation.Model.HasAutomatic = last.FeatureValues[0] == "PerEnvironment";
                        this.animation.Model.ValueCount = value.Count;
                    }
                }
            }
        }
    }
}
