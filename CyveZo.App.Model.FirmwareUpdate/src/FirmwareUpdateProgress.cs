/*
 * Holds one snapshot of firmware update progress: the phase, the completed fraction and the
 * estimated seconds left. Its properties are marked for JSON serialization. It is compared by
 * value, so progress publishers can tell a changed snapshot from a repeated one.
 */
using Newtonsoft.Json;

namespace Model
{
    public struct FirmwareUpdateProgress
    {
        [JsonProperty]
        public FirmwareUpdateManagerFirmwareUpdatePhase Phase { get; set; }

        [JsonProperty]
        public double PercentageCompleted { get; set; }

        [JsonProperty]
        public int EstimatedTimeToComplete { get; set; }

        public FirmwareUpdateProgress(FirmwareUpdateManagerFirmwareUpdatePhase phase, double percentageCompleted, int estimatedTimeToComplete)
        {
            Phase = phase;
            PercentageCompleted = percentageCompleted;
            EstimatedTimeToComplete = estimatedTimeToComplete;
        }

        public override string ToString()
        {
            // The percentage is stored as a fraction and printed truncated after scaling by 100,
            // so 0.137 shows as 13%.
            return $"(Phase={Phase}, PercentageCompleted={(int)(PercentageCompleted * 100)}%, EstimatedTimeToComplete={EstimatedTimeToComplete}s)";
        }

        public bool Equals(FirmwareUpdateProgress other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return (obj is FirmwareUpdateProgress) && this == (FirmwareUpdateProgress)obj;
        }

        public static bool operator ==(FirmwareUpdateProgress x, FirmwareUpdateProgress y)
        {
            // Percentages count as equal only when they differ by less than float.Epsilon, so
            // almost any difference makes two snapshots unequal.
            return x.Phase == y.Phase && System.Math.Abs(x.PercentageCompleted - y.PercentageCompleted) < float.Epsilon && x.EstimatedTimeToComplete == y.EstimatedTimeToComplete;
        }

        public static bool operator !=(FirmwareUpdateProgress x, FirmwareUpdateProgress y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // Combines the three fields through the hash of a generated anonymous type.
            return new { Phase, PercentageCompleted, EstimatedTimeToComplete }.GetHashCode();
        }
    }
}
