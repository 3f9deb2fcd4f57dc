/*
 * Exposes an attenuation setting whose payload has two shapes, judged from the last read Data: two
 * bytes (program index, attenuation) or one byte (attenuation only). The current active program is
 * fetched lazily from the platform and cached; in two-byte mode every write puts that program into
 * the first byte. InternalWrite skips sending a payload equal to the stored Data.
 */
using BLE.HI.GN;
using System.Threading.Tasks;

namespace BLE.HI
{
    public class AttenuationProperty : PlatformProperty
    {
        GNCurrentActiveProgram currentProgram;

        /// <summary>
        /// Returns 0 with no data; otherwise the second byte of a two-byte payload, else the first,
        /// e.g. Data {3, 12} gives 12.
        /// </summary>
        public byte GetAttenuation()
        {
            if (Data == null || Data.Length == 0)
                return 0;
            return (Data.Length == 2) ? Data[1] : Data[0];
        }

        public async Task SetAttenuation(byte attenuation)
        {
            if (currentProgram == null)
                currentProgram = await platform.Get<GNCurrentActiveProgram>();

            // Read/Write APIs are different depeding on the HI ordinal
            if (Data != null && Data.Length == 2)
                await Write(new byte[] { currentProgram.GetCurrentActiveProgram(), attenuation });
            else
                await Write(new byte[] { attenuation });
        }

        public override async Task<byte[]> InternalRead()
        {
            if (currentProgram == null)
                currentProgram = await platform.Get<GNCurrentActiveProgram>();

            return await base.InternalRead();
        }

        /// <summary>
        /// In the one-byte shape the program comes from the platform, waiting synchronously for the
        /// fetch if not yet cached.
        /// </summary>
        public byte GetProgramIndex()
        {
            if (Data != null && Data.Length == 2)
                return Data[0];

            // HI2-type, so we simply return current active program
            if (currentProgram == null)
                currentProgram = platform.Get<GNCurrentActiveProgram>().Result;

            return currentProgram.GetCurrentActiveProgram();
        }

        public override string ToString()
        {
            return GetAttenuation().ToString();
        }

        /// <summary>
        /// In two-byte mode the caller's array is modified: data[0] is overwritten with the current
        /// program.
        /// </summary>
        public override async Task Write(byte[] data)
        {
            if (Data != null && Data.Length == 2)
            {
                if (currentProgram == null)
                    currentProgram = await platform.Get<GNCurrentActiveProgram>();

                data[0] = currentProgram.GetCurrentActiveProgram();
            }

            await base.Write(data);
        }

        public override async Task InternalWrite(byte[] data)
        {
            // Only equal lengths with equal bytes skip the write, e.g. {3, 12} against Data {3,
            // 12}; differing lengths are always sent.
            if ((data != null && Data != null) && ((data.Length == 1 && Data.Length == 1 && data[0] == Data[0])
                || (data.Length == 2 && Data.Length == 2) && ((data[0] == Data[0]) && (data[1] == Data[1]))))
                return;

            await base.InternalWrite(data);
        }

    }
}
