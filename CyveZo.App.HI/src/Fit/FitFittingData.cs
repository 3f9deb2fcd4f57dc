/*
 * Holds fitting-data bytes and parses them lazily into FITFittingDataDataStructure, caching the
 * result until the bytes change.
 */
using BLE.HI.DataStructures;

namespace BLE.HI.Fit
{
    public class FitFittingData : PlatformProperty
    {
        private FITFittingDataDataStructure _parsedData;

        public override byte[] Data
        {
            get { return base.Data; }
            internal set
            {
                // Clearing the cache on every set makes the next ParsedData read parse the new
                // bytes.
                _parsedData = null;
                base.Data = value;
            }
        }

        public FITFittingDataDataStructure ParsedData
        {
            get
            {
                if (Data == null)
                {
                    return null;
                }
                return _parsedData ??
                       (_parsedData = new FITFittingDataDataStructure(Data));
            }
        }
    }
}
