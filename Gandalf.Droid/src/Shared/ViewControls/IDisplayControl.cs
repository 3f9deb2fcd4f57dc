namespace Gandalf.Droid.Shared.ViewControls
{
    /// <summary>
    /// Title and Text give a control's two labels.
    /// </summary>
    public interface IDisplayControl
    {
        /// <summary>
        /// The control's main label
        /// </summary>
        LabelControl Title { get; }

        /// <summary>
        /// The control's sub label
        /// </summary>
        LabelControl Text { get; }
    }
}
