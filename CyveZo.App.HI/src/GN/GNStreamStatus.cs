/*
 * Decodes a stream status number from one or two data bytes and interprets it by interface
 * generation. Dooku3_1 and later use one code table, and older interfaces use another.
 * IsConnected, GetCurrentStreamStatus and ToString each re-read the status from the current data.
 */
using System;

namespace BLE.HI.GN
{
    public class GNStreamStatus : PlatformProperty
    {
        public UInt16 GetStreamStatus()
        {
            // Stays 0 for null data or any length other than one or two bytes, and 0 means
            // Streaming on older interfaces.
            UInt16 res = 0;
            if (Data != null)
            {
                if (Data.Length == 2)
                {
                    res = BitConverter.ToUInt16(Data, 0);
                }
                else if (Data.Length == 1)
                {
                    res = Data[0];
                }
            } 

            return res;
        }

        public bool IsConnected
        {
            get
            {
                UInt16 status = GetStreamStatus();
                // Relies on enum ordering, so any interface type ordered after Dooku3_1 gets the
                // newer table.
                if (platform.InterfaceType >= HIInterfaceType.Dooku3_1)
                {
                    // In the newer table, 1 (Searching) or 4 (Streaming) count as connected; in
                    // the older table, 0 (Streaming) or 1 (Searching) do.
                    return (status == 1) | (status == 4);
                }
                return (status == 0) | (status == 1);
            }
        }

        public StreamStatusType GetCurrentStreamStatus()
        {
            UInt16 status = GetStreamStatus();
            StreamStatusType res;
            if (platform.InterfaceType >= HIInterfaceType.Dooku3_1)
            {
                // For example, status 4 gives Streaming here but Unknown on an older interface,
                // where 4 has no case.
                switch (status)
                {
                    case 0:
                        res = StreamStatusType.Idle;
                        break;

                    case 1:
                        res = StreamStatusType.Searching;
                        break;

                    case 2:
                        res = StreamStatusType.OutOfRange;
                        break;

                    case 3:
                        res = StreamStatusType.NotFound;
                        break;

                    case 4:
                        res = StreamStatusType.Streaming;
                        break;

                    default:
                        res = StreamStatusType.Unknown;
                        break;
                }
            }
            else
            {
                switch (status)
                {
                    case 0:
                        res = StreamStatusType.Streaming;
                        break;

                    case 1:
                        res = StreamStatusType.Searching;
                        break;

                    case 2:
                        res = StreamStatusType.OutOfRange;
                        break;

                    case 3:
                        res = StreamStatusType.NotFound;
                        break;

                    default:
                        res = StreamStatusType.Unknown;
                        break;
                }
            }
            return res;
        }

        public override string ToString()
        {
            // Prints e.g. "4 - Streaming (Connected)" for status 4 on a Dooku3_1 interface.
            return $"{GetStreamStatus().ToString()} - {GetCurrentStreamStatus()} {(IsConnected ? "(Connected)" : "(Not Connected)")}";
        }
    }
}
