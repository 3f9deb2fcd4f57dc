/*
 * Lists accessory kinds as int values, used by IProgram.AccessoryType and
 * IStreamSource.ProximityAccessoryCategory.
 */
namespace Model
{
    /// <summary>
    /// Values are explicit from 0 to 6. NoAccessory is 0 and the default.
    /// </summary>
    public enum ProgramAccessoryType
    {
        NoAccessory = 0,
        SASType1 = 1,
        SpouseMicType1 = 2,
        SASType2 = 3,
        SpouseMicType2 = 4,
        SpouseMicProType2 = 5,
        SpouseMicMicroType2 = 6,
        /// <summary>
        /// From here values are implicit: DFMBlueClip is 7, and each next member adds one, up to
        /// TCoil at 22.
        /// </summary>
        DFMBlueClip,
        DFMClip,
        DigitalMicroRoger,
        EarBTMic5Gen,
        EarBTMic6Gen,
        EarBTMic7Gen,
        MiniTek,
        RemoteMic1Gen,
        RemoteMic25Gen,
        RemoteMic2Gen,
        RemoteMic3Gen,
        SpeechBooster,
        Streamer1Gen,
        Streamer2Gen,
        StreamerPro,
        TCoil,
        /// <summary>
        /// Alias that shares 19 with Streamer1Gen.
        /// </summary>
        TVBox1 = Streamer1Gen
    }
}
