namespace Gandalf.Services
{
    /// <summary>
    /// Runs the startup manager whenever the app becomes active or focused; it works from its
    /// constructor, so nothing is called on it.
    /// </summary>
    public interface IStartupService
    {
    }
}
