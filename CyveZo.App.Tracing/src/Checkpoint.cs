/*
 * A single timed message within a span; Duration stays zero until finishing the span sets it.
 */
using System;

namespace CyveZo.App.Tracing
{
    internal class Checkpoint
    {
        public DateTimeOffset CheckpointTime { get; set; }
        public string Message { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
