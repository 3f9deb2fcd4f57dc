using System.Threading.Tasks;

namespace Gandalf.Managers.OpenUrlManager
{
    /// <summary>
    /// Used to open the correct settings for the users operating system
    /// </summary>
    public interface IOpenUrlManager
    {
        /// <summary>
        /// Used to open to main settings in the users operating system
        /// </summary>
        /// <returns>returns <see cref="Task"/>T</returns>
        Task<bool> OpenSettingsUrl();

        /// <summary>
        /// Used to open a specific url link on the operating system
        /// Can be used for all types of internal or external links
        /// </summary>
        /// <param name="url">The url that is going to be opened</param>
        /// <returns>returns <see cref="Task"/>T</returns>
        Task<bool> OpenUrl(string url);
    }
}
