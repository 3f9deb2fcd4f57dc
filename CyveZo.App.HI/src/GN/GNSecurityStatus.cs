/*
 * Reads the first data byte as a security status and derives a paired flag from it; IsPaired is
 * virtual so a subclass can interpret the same byte differently.
 */
namespace BLE.HI.GN
{
    public class GNSecurityStatus : PlatformProperty
    {
        public byte GetSecurityStatus()
        {
            if (Data != null && Data.Length > 0)
            {
                return Data[0];
            }
            // Null or empty data gives 0, which IsPaired then reports as unpaired.
            return 0;
        }

        /// <summary>
        /// Values 0 and 1 mean unpaired; any other value means paired.
        /// </summary>
        public virtual bool IsPaired
        {
            get
            {
                var status = GetSecurityStatus();
                return status != 0 && status != 0x01;
            }
        }

        public override string ToString()
        {
            return GetSecurityStatus().ToString() + " - " + (IsPaired ? "Paired" : "Unpaired");
        }
    }
}
