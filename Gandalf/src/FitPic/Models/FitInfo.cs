namespace Gandalf.FitPic.Models
{
    /// <summary>
    /// What is stored about a fit photo, per side and fit type.
    /// </summary>
    public class FitInfo
    {
    }
}
