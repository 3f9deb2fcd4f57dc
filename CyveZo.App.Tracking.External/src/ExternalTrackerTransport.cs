using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Tracking
{
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    using CyveZo.App.Tracking.External.Persistence;

    /// <summary>
    /// The external tracker transport.
    /// Use this class to safely transport sequential logging events. 
    /// Events are written by the <see cref="ExternalTracker"/> using the <see cref="IEventPersistence"/>.
    /// This class can be used to send all events which were written with the <see cref="ExternalTracker"/> to the <see cref="INativeTracker"/>.
    /// It can be used in thread environment. The calls are queue-safe.
    /// </summary>
    public class ExternalTrackerTransport : IExternalTrackerTransport
    {
        /// <summary>
        /// The event persistence.
        /// </summary>
        private readonly IEventPersistence _eventPersistence;

        /// <summary>
        /// The native tracker.
        /// </summary>
        private readonly INativeTracker _nativeTracker;

        /// <summary>
        /// The cancellation token source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalTrackerTransport"/> class.
        /// </summary>
        /// <param name="eventPersistence">The event persistence.</param>
        /// <param name="nativeTracker">The native tracker.</param>
        public ExternalTrackerTransport(
            IEventPersistence eventPersistence,
            INativeTracker nativeTracker)
        {
            _eventPersistence = eventPersistence ?? throw new ArgumentNullException(nameof(eventPersistence));
            _nativeTracker = nativeTracker ?? throw new ArgumentNullException(nameof(nativeTracker));
        }

        /// <inheritdoc/>
        public bool IsRunning => _cancellationTokenSource != null;

        /// <inheritdoc/>
        public async Task<bool> ExecuteAsync()
        {
            // A second call while a run is in progress returns false at once instead of starting a
            // parallel transport.
            if (IsRunning)
            {
                return false;
            }

            // The source is stored in the field so Cancel can reach it; IsRunning is true until
            // the finally block clears it.
            using (_cancellationTokenSource = new CancellationTokenSource())
            {
                try
                {
                    return await this.ExecuteAsync(_cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation surfaces as false rather than an exception, matching the
                    // in-loop cancellation paths.
                    return false;
                }
                finally
                {
                    // Cleared before the using block disposes the source, so Cancel never calls
                    // into a disposed source after the run ends.
                    _cancellationTokenSource = null;
                }
            }
        }

        /// <inheritdoc/>
        public void Cancel()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// The execute async.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The execution is successful <see cref="Task"/>.</returns>
        protected async Task<bool> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Checked before Task.Run so an already cancelled token yields false without queuing
            // work.
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            return await Task.Run(() =>
                {
                    // Throws OperationCanceledException if cancelled between scheduling and start;
                    // the caller maps it to false.
                    cancellationToken.ThrowIfCancellationRequested();
                    var records = this.ReadRecords();

                    // The store is reread after each batch, so events written during transport are
                    // also sent; true is returned only once a read comes back empty.
                    while (records.Any())
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        foreach (var record in records)
                        {
                            // Uses the protected JsonConstructor of EventRecord to restore the
                            // type name and data.
                            var eventRecord = JsonConvert.DeserializeObject<EventRecord>(record.Value);

                            _nativeTracker.Event(new EventType(eventRecord.EventType), eventRecord.EventData);
                            // Each record is deleted only after it is handed to the tracker, so a
                            // cancelled or failed run leaves unsent records for the next run.
                            this.RemoveRecord(record.Key);

                            // Checked after every record so cancellation stops within one event,
                            // not one batch.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return false;
                            }
                        }

                        records = this.ReadRecords();
                    }

                    return true;
                },
                cancellationToken);
        }

        /// <summary>
        /// The read records.
        /// </summary>
        /// <returns>The records.</returns>
        protected Dictionary<string, string> ReadRecords()
        {
            return _eventPersistence.ReadEvents(ExternalTracker.Prefix);
        }

        /// <summary>
        /// The remove record.
        /// </summary>
        /// <param name="key">The key.</param>
        protected void RemoveRecord(string key)
        {
            _eventPersistence.DeleteEvent(ExternalTracker.Prefix, key);
        }
    }
}
