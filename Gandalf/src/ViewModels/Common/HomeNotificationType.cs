namespace Gandalf.ViewModels.Common
{
    /// <summary>
    /// The home-screen notice shown after a fitting was installed; stored as its number, Update
    /// (0) is the default.
    /// </summary>
    public enum HomeNotificationType
    {
        Update,
        Rollback
    }
}
