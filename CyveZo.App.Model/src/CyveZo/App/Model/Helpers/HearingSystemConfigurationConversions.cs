/*
 * Derives the other instrument's identifier by XOR-ing the scan item's OtherId with its OwnId.
 */
using Model.Managers.Scanning;

namespace Model.Helpers
{
    public static class HearingSystemConfigurationConversions
    {
        public static ulong CalculateIdForOtherHi(this BleScanHiItem hi)
        {
            return hi.OtherId ^ hi.OwnId;
        }
    }
}
