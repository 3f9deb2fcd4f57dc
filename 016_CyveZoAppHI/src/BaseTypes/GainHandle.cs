namespace BLE.HI.BaseTypes
{
    /// <summary>
    /// Gain offsets at one frequency handle, for soft and for loud sounds.
    /// </summary>
    public class GainHandle
    {
        public GainHandle(sbyte softOffset, sbyte loudOffset)
        {
            SoftOffset = softOffset;
            LoudOffset = loudOffset;
        }

        public sbyte SoftOffset { get; set; }

        public sbyte LoudOffset { get; set; }

        public override string ToString() => $"({SoftOffset}, {LoudOffset})";
    }
}
