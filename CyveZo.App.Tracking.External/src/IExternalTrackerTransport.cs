using System.Threading.Tasks;

namespace CyveZo.App.Tracking
{
    /// <summary>
    /// The external tracker transport.
    /// </summary>
    public interface IExternalTrackerTransport
    {
        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Transports all events from the persistence to the native tracker.
        /// </summary>
        /// <returns>The execute async <see cref="Task"/>.</returns>
        Task<bool> ExecuteAsync();

        /// <summary>
        /// Cancels the transportation.
        /// </summary>
        void Cancel();
    }
}
