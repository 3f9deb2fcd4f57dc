/*
 * Formats the volume data as three tables, one for no streaming, one for BTB streaming and one for
 * iPhone streaming. Each program owns a 9-byte record of three mic, stream and unmute triples, one
 * triple per table.
 */
using System.Text;
using BLE.HI.BaseTypes;

namespace BLE.HI.GN {
    public class GNAllVolumes : PlatformProperty {

        private readonly string[] LABELS_FOR_PROGRAMS = new[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC"};

        public override string ToString() {
            if (Data == null || Data.Length == 0) {
                return "NoData";
            }
            int length = Data.Length;
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("No Streaming:");
            sb.AppendLine("    Mic | Stream | Unmute");
            // Each step jumps one 9-byte record, and i / 9 picks the program label. For example, i
            // = 18 gives "P3". Data length must be a multiple of 9 and at most 81 bytes, or the
            // index goes past the data or the labels.
            for (int i = 0; i < length; i += 9) {
                sb.AppendLine($"{LABELS_FOR_PROGRAMS[i / 9] + ":",-4}{Data[i ],3} |    {Data[i+1],3} |    {Data[i+2],3}");
            }

            sb.AppendLine("\nBTB Streaming:");
            sb.AppendLine("    Mic | Stream | Unmute");
            // Starting at 3 reads the second triple of each record. i / 9 still names the program,
            // for example i = 12 gives 1, which is "P2".
            for (int i = 3; i < length; i += 9) {
                sb.AppendLine($"{LABELS_FOR_PROGRAMS[i / 9] + ":",-4}{Data[i ],3} |    {Data[i+1],3} |    {Data[i+2],3}");
            }

            sb.AppendLine("\niPhone Streaming:");
            sb.AppendLine("    Mic | Stream | Unmute");
            for (int i = 6; i < length; i += 9) {
                sb.AppendLine($"{LABELS_FOR_PROGRAMS[i / 9] + ":",-4}{Data[i ],3} |    {Data[i+1],3} |    {Data[i+2],3}");
            }

            return sb.ToString();
        }
    }
}
