/*
 * Program categories with explicit codes. Several names are aliases of the same value, and some
 * members are numbered implicitly after 255. The using directive is needed for the Obsolete
 * attribute on DeviceDAI. The file also declares a parameterless delegate that signals updated
 * categories.
 */
using System;

namespace Model
{
    public enum ProgramCategory
    {
        NoDevice = 1,

        UnknownDeviceMixIn = 101,

        Auracast = 111,

        GNLEAudioTVStreamer = 120,

        GNLEAudioSpouseMic = 121,

        ProximityBTB = 190,
        SASSlotA = 191,
        SASSlotB = 192,
        SASSlotC = 193,

        DeviceTelecoil = 200,
        DeviceStreamer = 201,

        DeviceAudioInput = 255,

        // Deprecated
        [Obsolete("Depricated, please use DeviceAudioInput instead")]
        DeviceDAI = 255,
        /// <summary>
        /// Implicit numbering continues after DeviceDAI (255): Accessory is 256, Connected 257,
        /// Device 258 and Super400 259. Inserting a member above them shifts these values.
        /// </summary>
        Accessory,
        Connected,
        Device,
        Super400,
        DeviceAccessType0 = SASSlotA,
        DeviceAccessType1 = SASSlotB,
        DeviceAccessType2 = SASSlotC,
        DeviceProgram = DeviceStreamer,
        Dai = DeviceAudioInput,
        Generic = NoDevice,
        Streamer = DeviceStreamer,
        StreamerCat200 = DeviceTelecoil,
        TvStreamerCat255 = DeviceAudioInput,
        /// <summary>
        /// Unknown is 0, the default value of the enum, and no other member shares it.
        /// </summary>
        Unknown = 0,
        Automatic = 260
    }

    public delegate void ProgramCategoriesUpdated();
}
