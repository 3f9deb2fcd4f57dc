/*
 * Shows the first data byte as a number, or None when there is no data.
 */
namespace BLE.HI.GN
{
    public class GNPushButton : PlatformProperty
    {

        public override string ToString()
        {
            if (Data == null || Data.Length == 0)
            {
                return "None";
            }
            return Data[0].ToString();
        }
    }
}
