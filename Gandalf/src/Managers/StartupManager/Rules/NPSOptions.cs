namespace Gandalf.Managers.StartupManager.Rules
{
    /// <summary>
    /// One rating detail the user can check in the satisfaction survey.
    /// </summary>
    public class NPSOptions
    {
    }
}
