namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    /// <summary>
    /// A sound-enhancer animation whose slider the slider container takes in.
    /// </summary>
    public interface ISEAnimationControl
    {
        Gandalf.Home.IBaseSlider Slider { get; }
    }
}
