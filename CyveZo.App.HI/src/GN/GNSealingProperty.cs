/*
 * Reports sealing as true only when the first data byte is exactly 0x01; missing data or any other
 * value reads as false.
 */
namespace BLE.HI.GN
{
    public class GNSealingProperty : PlatformProperty
    {
        public bool GetSealing()
        {
            return Data != null && Data.Length > 0 && Data[0] == 0x01;
        }
        
        public override string ToString()
        {
            return GetSealing().ToString();
        }
    }
}
