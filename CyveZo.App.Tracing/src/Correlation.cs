/*
 * Records one span: its key, a generated Id, start and end times and an ordered list of
 * checkpoints. It can render all of these as text lines.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CyveZo.App.Tracing
{
    internal class Correlation
    {
        public string Key { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset? EndTime { get; set; }

        /// <summary>
        /// Initialized so AddCheckpoint and ToString never meet a null list; insertion order is the
        /// order in which FinishSpan pairs neighbours to compute durations.
        /// </summary>
        public List<Checkpoint> Checkpoints { get; set; } = new List<Checkpoint>();

        public void AddCheckpoint(string message, DateTimeOffset? checkpointTime = null)
        {
            var checkpoint = new Checkpoint
            {
                CheckpointTime = checkpointTime ?? DateTimeOffset.UtcNow,
                Message = message
            };

            Checkpoints.Add(checkpoint);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            var endTime = EndTime.HasValue ? EndTime.Value.ToString() : "null";
            // Total duration is EndTime minus StartTime; for example, a start of 10:00:00 and an
            // end of 10:00:05 give 00:00:05.
            var totalTime = EndTime.HasValue ? (EndTime.Value - StartTime).ToString() : "NotFinished";
            stringBuilder.AppendLine($"Key={Key}, Id={Id}, IsActive={IsActive}, StartTime={StartTime}, EndTime={endTime}, TotalDuration={totalTime}");

            if (Checkpoints.Count > 0)
            {
                stringBuilder.AppendLine($"Checkpoints");

                foreach (var checkpoint in Checkpoints)
                {
                    // Each checkpoint line repeats the span Key, so every line identifies its span
                    // on its own.
                    stringBuilder.AppendLine($"Key={Key}, Time={checkpoint.CheckpointTime}, Duration={checkpoint.Duration}, Message={checkpoint.Message}");
                }
            }

            return stringBuilder.ToString();
        }
    }
}
