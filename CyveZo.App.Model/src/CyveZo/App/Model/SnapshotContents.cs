/*
 * Flag bits for the parts of a snapshot. All is 0x7F, the sum 1+2+4+8+16+32+64 of all seven bits,
 * and no member is named for zero.
 */
using System;

namespace Model
{
    [Flags]
    public enum SnapshotContents
    {
        Program = 0x01,
        MicrophoneVolume = 0x02,
        DeviceVolume = 0x04,
        StandardFeatures = 0x08,
        TSGFeature = 0x10,
        BassMiddleTreble = 0x20,
        GainHandles = 0x40,
        All = 0x7F
    }
}
