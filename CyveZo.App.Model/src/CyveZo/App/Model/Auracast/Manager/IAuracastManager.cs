using Model.Auracast.DataModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Model.Auracast.Manager
{
    /// <summary>
    /// Scanning and streaming of broadcast streams. Results arrive through events and FoundStreams.
    /// </summary>
    public interface IAuracastManager
    {
        /// <summary>
        /// Initialize the Auracast manager with given configuration
        /// </summary>
        /// <param name="configuration">Configuration wanted for this module (scanning and so on)</param>
        Task<bool> Initialize(IAuracastManagerConfiguration configuration);

        /// <summary>
        /// Once this method is called, the scanning for Auracast broadcasters will start for a limited time.<br/>
        /// It will continue until one of the following events happens:<br/>
        ///     - A connection to another device is established.<br/>
        ///     - The Hi decides to stopScanning.<br/>
        ///     - Incoming phone call.<br/>
        ///     - The configured TimeOut for this module has ellapsed<br/>
        ///     - We found the maximum number of broadcasters<br/>
        /// </summary>
        /// <returns></returns>
        Task<bool> StartScanning();

        /// <summary>
        /// Once this method is called scanning for Auracast broadcasters will stop.
        /// </summary>
        /// <returns></returns>
        Task<bool> StopScanning();

        /// <summary>
        /// Starts streaming the given <paramref name="auracastStream"/><br></br>
        /// <para> Flow for easy streaming: </para>
        /// <para> 1. Access "FoundStreams" and find a broadcaster you like to stream </para>
        /// <para> 2. Call this method with that broadcaster as parameter </para>
        /// <para> 3. Wait for an event trigger to know whether the action succeeded or not </para>
        /// </summary>
        /// <param name="auracastStream">The stream this device should try to connect to</param>
        Task<bool> StartStreaming(AuracastStream auracastStream);

        /// <summary>
        /// Stops listening to the current streaming session
        /// </summary>
        Task<bool> StopStreaming();

        /// <summary>
        /// Returns the currently active stream.
        /// </summary>
        /// <returns></returns>
        Task<AuracastStream> GetActiveStreaming();

        /// <summary>
        /// Getter for the currently active Streaming
        /// </summary>
        AuracastStream ActiveStream { get; }

        /// <summary>
        /// Returns a list with all broadcasters found while scanning
        /// </summary>
        ObservableCollection<AuracastStream> FoundStreams { get; set; }

        /// <summary>
        /// Event fired when the scanning status changed
        /// </summary>
        event EventHandler<EventArgs.AuracastScanStatusEventArgs> OnScanStatusChanged;

        /// <summary>
        /// Event fired when the streaming status changed
        /// </summary>
        event EventHandler<EventArgs.AuracastStreamStatusEventArgs> OnStreamStatusChanged;

        /// <summary>
        /// Event fired when a new Auracast stream is discovered.
        /// </summary>
        event EventHandler<AuracastStream> OnAuracastStreamFound;
    }
}
