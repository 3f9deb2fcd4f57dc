/*
 * Checks the unified environment id that a hearing instrument's programs report, and how a volume
 * for one program is stored. ProgramOf builds a left instrument whose info carries the chosen
 * device name. It then casts the program at an index to Program so its settable members can be
 * reached. The expected ids follow from the program index, the accessory type, the brand and
 * platform parts of the name, and the native id set on manual programs.
 */
using BLE.HI;
using Model;
using Xunit;

namespace Gandalf.Tests.Model
{
    public class ProgramMappingTests
    {
        private static Program ProgramOf(string deviceName, ProgramIndex index)
        {
            var instrument = new HearingInstrument(HearingInstrumentSide.Left);
            instrument.Info = new HearingInstrumentInfo(1, new byte[20], "F1", "M", "S", "Own", "Other", 1, deviceName, 0, HIInterfaceType.Palpatine5);
            return (Program)instrument.GetProgramForIndex(index);
        }

        [Fact]
        public void EachIndexMapsToItsUnifiedEnvironment()
        {
            Assert.Equal(100U, ProgramOf("RS.P6.Top.BeBTE13DW", ProgramIndex.AutoPhone).UnifiedEnvironmentId);
            Assert.Equal(120U, ProgramOf("RS.P6.Top.BeBTE13DW", ProgramIndex.IPhone).UnifiedEnvironmentId);
            Assert.Equal(121U, ProgramOf("RS.P6.Top.BeBTE13DW", ProgramIndex.BTB).UnifiedEnvironmentId);

            var streamer = ProgramOf("RS.P6.Top.BeBTE13DW", ProgramIndex.StreamerB);
            Assert.Equal(111U, streamer.UnifiedEnvironmentId);
            // Changing only the accessory type of the same program turns 111 into 110, so the id
            // follows the current accessory type.
            streamer.AccessoryType = ProgramAccessoryType.SpouseMicType2;
            Assert.Equal(110U, streamer.UnifiedEnvironmentId);
        }

        [Fact]
        public void ManualProgramsTranslateTheBrandsOwnIdsBeforePalpatine6()
        {
            // A manual program whose native id was never set reports 1.
            var unset = ProgramOf("RS.P6.Top.BeBTE13DW", ProgramIndex.P2);
            Assert.Equal(1U, unset.UnifiedEnvironmentId);

            // P3 gets native id 4 under three names. P6 keeps it as 4, P5 of brand RS gives 3 and
            // P5 of brand OB gives 50, so before Palpatine6 the translation depends on the brand.
            var programs = new[] { ProgramOf("RS.P6.Top.BeBTE13DW", ProgramIndex.P3), ProgramOf("RS.P5.Top.BeBTE13DW", ProgramIndex.P3), ProgramOf("OB.P5.Top.BeBTE13DW", ProgramIndex.P3) };
            foreach (var program in programs)
            {
                program.NativeEnvironmentId = 4;
            }

            Assert.Equal(4U, programs[0].UnifiedEnvironmentId);
            Assert.Equal(3U, programs[1].UnifiedEnvironmentId);
            Assert.Equal(50U, programs[2].UnifiedEnvironmentId);
        }

        [Fact]
        public void AVolumeReportedForAnotherProgramLeavesTheSelectedProgramsVolume()
        {
            var instrument = new HearingInstrument(HearingInstrumentSide.Left);
            var selected = (Program)instrument.SelectedProgram;
            // Takes whichever of P2 and P3 is not selected, so the volume below goes to a program
            // other than the selected one.
            var other = (Program)instrument.GetProgramForIndex(selected.Index == ProgramIndex.P2 ? ProgramIndex.P3 : ProgramIndex.P2);
            var selectedVolume = selected.LastKnownMicrophoneVolume;

            // The 120 given here is expected back as the other program's last known unmuted
            // attenuation.
            instrument.SetMicrophoneVolumeForProgram(other.Index, new Volume(120, false));

            Assert.Equal(120, other.LastKnownUnmutedMicrophoneAttenuation);
            Assert.Equal(selectedVolume, selected.LastKnownMicrophoneVolume);
        }
    }
}
