
/*
 * Exposes two attenuation defaults from the cached bytes, microphone in byte 0 and streamer in
 * byte 1, each reading 0 when its byte is absent.
 */
namespace BLE.HI.GN {
    public class GNAttenuationDefaults : PlatformProperty {

        public byte GetDefaultMicrophoneAttenuation() {
            if (Data != null && Data.Length > 0) {
                return Data[0];
            }
            return 0;
        }

        public byte GetDefaultStreamerAttenuation() {
            // The streamer value lives in byte 1. A 1-byte value yields 0 for it.
            if (Data != null && Data.Length > 1) {
                return Data[1];
            }
            return 0;
        }

        /// <summary>
        /// Each value is right-aligned to width 3, so 7 shows as two spaces then 7.
        /// </summary>
        public override string ToString() => $"Microphone: {GetDefaultMicrophoneAttenuation(),3}\nStreamer  : {GetDefaultStreamerAttenuation(),3}";
    }

    public class GNAudiograms : ByteArrayProperty { }
}
