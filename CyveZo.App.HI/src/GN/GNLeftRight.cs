/*
 * Reports which side a device is on from the first data byte: 0 means left, 1 means right, and any
 * other value is shown as Unknown.
 */
namespace BLE.HI.GN
{
    public class GNLeftRight : PlatformProperty
    {
        public byte GetSide()
        {
            if (Data != null && Data.Length > 0)
            {
                return Data[0];
            }
            return 0;
        }

        public virtual bool IsLeftSide
        {
            get
            {
                // Missing or empty data makes GetSide return 0, so a device with no data reads as
                // left. Both side properties are virtual so subclasses can redefine them.
                return GetSide() == 0;
            }
        }

        public virtual bool IsRightSide
        {
            get
            {
                return GetSide() == 1;
            }
        }


        public override string ToString()
        {
            return GetSide().ToString() + " - " + (IsLeftSide ? "Left" : (IsRightSide ? "Right" : "Unknown"));
        }
    }
}
