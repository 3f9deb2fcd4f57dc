using System.ComponentModel;

namespace Gandalf.Managers.CallManager
{
    /// <summary>
    /// Tracking call state. Should be used to determine if it is safe to display settings to user AT ANY TIME in the app.
    /// For example - disable battery free station's details about battery level. The reason is to remind the user that is finished.
    /// </summary>
    public interface ICallManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value indicating whether this instance is in call.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is in call; otherwise, <c>false</c>.
        /// </value>
        bool IsInCall { get; }
    }
}
