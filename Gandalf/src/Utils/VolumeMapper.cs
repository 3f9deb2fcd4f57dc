/*
 * Converts slider and device volume values to the 1 to 13 UI scale.
 */
namespace Gandalf.Utils
{

    public static class VolumeMapper
    {
        ///<summary>
        /// SLIDER -> UI
        ///</summary>
        public static int FromSliderToUi(float sliderVolumeValue)
        {
            // Example: 0.5 gives 1 + 6 = 7; 0 maps to 1 and 1 to 13.
            return (int)(1f + (12f * sliderVolumeValue));
        }

        ///<summary>
        /// DEVICE -> UI
        ///</summary>
        public static int FromVolumeToUi(int VolumeValue)
        {
            // Example: 128 gives 128/255 × 12 ≈ 6.02, truncated to 6, plus 1 = 7; 255 maps to 13.
            return (int)(((float)VolumeValue / 255f) * 12f) + 1;
        }
    }

}
