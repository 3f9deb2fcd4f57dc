namespace Gandalf.Views.SoundEnhancer
{
    /// <summary>
    /// Animation model of a sound enhancer feature; Value is the feature's current setting that the
    /// animation shows.
    /// </summary>
    public interface ISEModel
    {
        float Value { get; set; }
    }
}
