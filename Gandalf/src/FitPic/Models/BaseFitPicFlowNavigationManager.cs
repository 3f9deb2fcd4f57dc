namespace Gandalf.FitPic.Models
{
    /// <summary>
    /// Moves between the pages of the fit photo flow.
    /// </summary>
    public class BaseFitPicFlowNavigationManager
    {
    }
}
