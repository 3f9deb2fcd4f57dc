/*
 * Shared constants for hearing instruments (address and ID lengths, progress, RSSI, battery,
 * program, environment and attenuation limits), plus one helper that maps a program slot to its
 * preset group.
 */
namespace Model
{
    public static class HearingGlobals
    {
        public const int BluetoothAddressLength = 6;
        public const int HIIDLength = 20;

        public const double ProgressMin = 0.0;
        public const double ProgressMax = 1.0;

        public const int RSSISizeOfMovingAverage = 4;
        /// <summary>
        /// The two RSSI bounds span 76 dB, from -108 up to -32.
        /// </summary>
        public const int RSSINoSignalInDb = -108;
        public const int RSSIFullSignalInDb = -32;

        /// <summary>
        /// Battery levels run from 1 to 10, inclusive.
        /// </summary>
        public const byte MinBatteryLevel = 1;
        public const byte MaxBatteryLevel = 10;

        public const int NbOfHearingInstrumentPrograms = 32;
        public const int NbOfHearingInstrumentManualPrograms = 4;
        public const int NbOfHearingInstrumentPresets = 7;

        /// <summary>
        /// These environment ids are neither contiguous nor listed in numeric order (13 follows 12
        /// and 15, and 10, 11 and 14 are absent), so never derive one from its position or by
        /// incrementing another.
        /// </summary>
        public const int AllAroundUnifiedEnvironmentId = 1;
        public const int RestaurantUnifiedEnvironmentId = 2;
        public const int MusicUnifiedEnvironmentId = 3;
        public const int OutdoorUnifiedEnvironmentId = 4;
        public const int AcousticPhoneUnifiedEnvironmentId = 5;
        public const int TelecoilPhoneUnifiedEnvironmentId = 6;
        public const int TelecoilLoopUnifiedEnvironmentId = 7;
        public const int RemTestUnifiedEnvironmentId = 8;
        public const int DAIUnifiedEnvironmentId = 9;
        public const int LectureUnifiedEnvironmentId = 12;
        public const int HearInNoiseUnifiedEnvironmentId = 15;
        public const int AlrezaUnifiedEnvironmentId = 13;
        public const int PartyUnifiedEnvironmentId = 50;
        public const int TrafficUnifiedEnvironmentId = 51;
        public const int ChurchUnifiedEnvironmentId = 52;
        public const int AutoPhoneUnifiedEnvironmentId = 100;
        public const int SpouseMicUnifiedEnvironmentId = 110;
        public const int SASStreamerUnifiedEnvironmentId = 111;
        public const int IPhoneUnifiedEnvironmentId = 120;
        public const int BTBUnifiedEnvironmentId = 121;

        /// <summary>
        /// Attenuation runs from 1 to 255 and fits in one byte; the default of 170 lies inside that
        /// range.
        /// </summary>
        public const int MinAttenuation = 1;
        public const int DefaultAttenuation = 170;
        public const int MaxAttenuation = 255;

        public const byte MinProgramNameLength = 3;
        public const byte MaxProgramNameLength = 13;

        /// <summary>
        /// 32767 is the largest value a signed 16-bit integer can hold.
        /// </summary>
        public const ushort SatisfyProgressCompleted = 32767;

        /// <summary>
        /// Maps several program slots onto one preset: the four manual programs map one to one, all
        /// three streamer programs share Streamer, and IPhone and BTB share IPhoneBTB.
        /// </summary>
        public static PresetIndex PresetIndexFromProgramIndex(ProgramIndex programIndex)
        {
            switch (programIndex)
            {
                case ProgramIndex.P1:
                    return PresetIndex.P1;
                case ProgramIndex.P2:
                    return PresetIndex.P2;
                case ProgramIndex.P3:
                    return PresetIndex.P3;
                case ProgramIndex.P4:
                    return PresetIndex.P4;

                // NotUsed is grouped with AutoPhone, so an unused slot resolves to the AutoPhone
                // preset.
                case ProgramIndex.NotUsed:
                case ProgramIndex.AutoPhone:
                    return PresetIndex.AutoPhone;

                case ProgramIndex.StreamerA:
                case ProgramIndex.StreamerB:
                case ProgramIndex.StreamerC:
                    return PresetIndex.Streamer;

                case ProgramIndex.IPhone:
                case ProgramIndex.BTB:
                    return PresetIndex.IPhoneBTB;

                // Any other program index resolves to P1, so the method never fails on unknown
                // input.
                default:
                    return PresetIndex.P1;
            }
        }
    }
}
