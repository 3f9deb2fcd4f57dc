namespace Gandalf.FitPic.Models
{
    /// <summary>
    /// The result of looking for an ear in a photo.
    /// </summary>
    public class EarDetectionResult
    {
    }
}
