using System;
using System.Text;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    /// <summary>
    /// Program name string, with a firmware-specific write adjustment.
    /// </summary>
    public class GNProgramName : StringProperty        
    {
        public string GetProgramName()
        {
            return GetString();
        }

        public async Task SetProgramName(string name)
        {
            // Reads the firmware revision on every write so the adjustment follows the connected
            // device.
            var fwRev = await platform.Get<DevInfoFWRevision>();

            if (fwRev.GetString().EndsWith("P451"))
            {
                // Workaround for bug in our instrument code.
                // The P451 FW does not add a delimiter to the BT strings. Everything else does.
                // So we make sure that FW reads the full string of bytes, by forcing a non ASCII character to be added
                // This does not affect anything because the delimited string is only used for display purpose
                if (System.Text.Encoding.UTF8.GetByteCount(name) > name.Length)
                {
                    name += "\0";
                }
            }
            await SetString(name);
        }
    }
}
