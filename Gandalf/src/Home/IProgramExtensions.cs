/*
 * Helpers that decide whether a program's device volume applies to an instrument and whether the
 * left and right hearing instruments differ enough to be shown apart.
 * IsInTwoDifferentProgramsOrMixIns extends the program manager's own program comparison, and
 * GetDeviceVisibility applies HiHasDeviceToShow to one or both instruments.
 */
using Model;
using MvvmCross.Platform;

namespace Gandalf.Home
{
    using Favorites;

    internal static class IProgramExtensions
    {
        /// <summary>
        /// True only when the program has a device and the instrument is in the NotMixedIn state.
        /// </summary>
        public static bool HasDeviceMixIn(this IProgram program, IHearingInstrument hi)
        {
            return program.HasDevice && hi.MixInState == HIMixInState.NotMixedIn;
        }

        /// <summary>
        /// For device sliders on a stereo system where both sides are connected and in the same
        /// program, differing mix-in states count as a difference, and so do differing TSG flags
        /// when tsgCheck is true; in every other case the manager's program comparison alone
        /// decides.
        /// </summary>
        internal static bool IsInTwoDifferentProgramsOrMixIns(this IProgramManager programManager, bool deviceSlider, bool tsgCheck = true)
        {
            if (deviceSlider)
            {
                IHearingSystem hm = Mvx.GetSingleton<IHearingModel>().CurrentHearingSystem;

                if (hm.GetHearingSystemConfiguration() == HearingSystemConfiguration.Stereo
                    && programManager.IsConnected(ProgramSide.Both)
                    && !programManager.IsHiInTwoDifferentPrograms())
                {
                    return hm.HILeft.MixInState != hm.HIRight.MixInState || (tsgCheck &&
                        (hm.HILeft.GetSelectedProgram().TSGEnabled != hm.HIRight.GetSelectedProgram().TSGEnabled));
                }
            }

            return programManager.IsHiInTwoDifferentPrograms();
        }

        public static bool GetDeviceVisibility(this IHearingSystem hearingModel, bool forMixedIn)
        {
            // With exactly two connected instruments, either side having a device to show is
            // enough; otherwise only the instrument with the best available state is checked.
            if (hearingModel.GetConnectedHearingInstruments().Count == 2)
            {
                var leftDevice = hearingModel.HILeft;
                var rightDevice = hearingModel.HIRight;

                return HiHasDeviceToShow(leftDevice, forMixedIn) || HiHasDeviceToShow(rightDevice, forMixedIn);
            }
            else
            {
                return HiHasDeviceToShow(hearingModel.GetHearingInstrumentWithBestAvailableState(), forMixedIn);
            }
        }

        private static bool HiHasDeviceToShow(IHearingInstrument hi, bool forMixedIn)
        {
            var displayedProgram = hi.GetSelectedProgram();

            // forMixedIn true needs only a device program; false also requires the instrument to
            // be NotMixedIn.
            bool deviceVolume = forMixedIn ? displayedProgram.HasDevice : displayedProgram.HasDeviceMixIn(hi);

            return hi.State != HearingInstrumentState.Unavailable &&
                   displayedProgram.DeviceType != ProgramDeviceType.NoDevice && deviceVolume;
        }
    }
}
