using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.App.Tracing
{
    /// <summary>
    /// Tracks active spans by key in a plain list with no locking.
    /// </summary>
    internal class Correlator
    {
        private readonly List<Correlation> _correlations;

        public bool IsInDebugMode { get; set; }

        public Correlator()
        {
            _correlations = new List<Correlation>();
        }

        /// <summary>
        /// If a span with this key is already active, that span is returned unchanged and startTime
        /// is ignored. It is not restarted.
        /// </summary>
        public Correlation StartSpan(string key, DateTimeOffset? startTime = null)
        {
            var correlation = GetCorrelationByKey(key);

            if (correlation == null)
            {
                correlation = new Correlation
                {
                    Key = key,
                    Id = Guid.NewGuid().ToString(),
                    StartTime = startTime ?? DateTimeOffset.UtcNow,
                    EndTime = null,
                    IsActive = true
                };

                // Only newly created spans are stored, so at most one active span exists per key.
                _correlations.Add(correlation);
            }

            return correlation;
        }

        /// <summary>
        /// A checkpoint for a key with no active span is silently dropped.
        /// </summary>
        public void AddCheckpoint(string spanKey, string checkpointMessage, DateTimeOffset? checkpointTime = null)
        {
            var correlation = GetCorrelationByKey(spanKey);

            if (correlation == null)
            {
                return;
            }

            // Each message is prefixed with its span key, for example "Key=load - parsed".
            correlation.AddCheckpoint("Key=" + correlation.Key + " - " + checkpointMessage, checkpointTime);
        }

        /// <summary>
        /// Always returns a finished span. For an unknown key it returns an empty, zero-length span
        /// that is never stored.
        /// </summary>
        public Correlation FinishSpan(string key, DateTimeOffset? endTime = null)
        {
            var correlation = GetCorrelationByKey(key);

            var checkpointTime = endTime ?? DateTimeOffset.UtcNow;

            if (correlation == null)
            {
                correlation = new Correlation
                {
                    Key = key,
                    Id = Guid.NewGuid().ToString(),
                    StartTime = checkpointTime,
                    EndTime = checkpointTime,
                    IsActive = false
                };
            } 
            else
            {
                correlation.EndTime = checkpointTime;
                correlation.IsActive = false;

                // Removing the span frees its key, so a later StartSpan with the same key begins a
                // fresh span with a new Id.
                _correlations.Remove(correlation);
            }

            // Each checkpoint's duration runs to the next checkpoint, and the last one runs to the
            // end time. For checkpoints at 0s and 2s with an end at 5s, the durations are 2s and
            // 3s.
            for (int i = 0; i < correlation.Checkpoints.Count; i++)
            {
                Checkpoint checkpoint = correlation.Checkpoints.ElementAtOrDefault(i);
                var nextCheckpoint = correlation.Checkpoints.ElementAtOrDefault(i + 1);

                if (checkpoint != null)
                {
                    if (nextCheckpoint != null)
                        checkpoint.Duration = nextCheckpoint.CheckpointTime - checkpoint.CheckpointTime;
                    else
                        checkpoint.Duration = checkpointTime - checkpoint.CheckpointTime;
                }
            }

            return correlation;
        }

        /// <summary>
        /// Null, empty or whitespace keys throw ArgumentException, so every public entry point
        /// rejects them. Matching is exact and case-sensitive.
        /// </summary>
        public Correlation GetCorrelationByKey(string key)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("SpanKey cannot be null or whitespace.");
            }

            return _correlations.FirstOrDefault(correlation => correlation.Key == key);
        }

        /// <summary>
        /// Creates a new DateTimeOffset object for the current time and uses the creation time for method duration 
		/// calculations to make them more uniform.
		/// </summary>
        public List<Correlation> StartSpan(List<string> keys)
        {
            var correlations = new List<Correlation>();
            // All keys share one start time, so spans started together line up exactly.
            var checkpointTime = DateTimeOffset.Now;

            foreach (var key in keys)
            {
                var correlation = StartSpan(key, checkpointTime);
                correlations.Add(correlation);
            }

            return correlations;
        }

        /// <summary>
        /// Creates a new UTC now DateTimeOffset object and uses the creation time for method duration 
        /// calculations to make them more uniform.
        /// </summary>
        public void AddCheckpoint(List<string> spanKeys, string checkpointMessage)
        {
            // One timestamp is shared by every key, so durations across spans compare evenly.
            var checkpointTime = DateTimeOffset.UtcNow;

            foreach (var spanKey in spanKeys)
            {
                AddCheckpoint(spanKey, checkpointMessage, checkpointTime);
            }
        }

        /// <summary>
        /// For when you need to add a different message for each checkpoint
        /// Creates a new UTC now DateTimeOffset object and uses the creation time for method duration 
        /// calculations to make them more uniform.
        /// </summary>
        /// <param name="keyAndMessageDictionary">Dictionary where key=spanKey and value=checkpointMessage</param>
        public void AddCheckpoint(Dictionary<string, string> keyAndMessageDictionary)
        {
            var checkpointTime = DateTimeOffset.UtcNow;

            // Unknown keys are skipped one by one and do not stop the remaining checkpoints.
            foreach (var spanKey in keyAndMessageDictionary.Keys)
            {
                AddCheckpoint(spanKey, keyAndMessageDictionary[spanKey], checkpointTime);
            }
        }

        /// <summary>
        /// Creates a new DateTimeOffset object for the current time and uses the creation time for method duration 
        /// calculations to make them more uniform.
        /// </summary>
        public List<Correlation> FinishSpan(List<string> keys)
        {
            var correlations = new List<Correlation>();
            // One end time is shared, so spans finished together get identical EndTime values.
            var checkpointTime = DateTimeOffset.Now;

            foreach (var key in keys)
            {
                var correlation = FinishSpan(key, checkpointTime);
                correlations.Add(correlation);
            }

            return correlations;
        }
    }
}
