namespace Common.DataStructures
{
    /// <summary>
    /// The hardware platform code a device reports in one byte.
    /// </summary>
    public class HwPlatform
    {
        public HwPlatform(byte value)
        {
            Value = value;
        }

        public byte Value { get; }

        public override string ToString() => "0x" + Value.ToString("X2");
    }
}
