/*
 * Groups the left and right scan results found for one hearing system. Setting Configuration
 * checks each expected side for an InCompleteBleScanHiItem placeholder, marking it missing and
 * clearing IsComplete. PairRssi averages the sides' signal strengths on each read. Equality
 * compares the Uuid of both sides.
 */
using System;

namespace Model.Managers.Scanning
{
    /// <summary>
    /// Represents a pair of HearingInstrument with additional information.
    /// </summary>
    public class BleScanPair : IEquatable<BleScanPair>
    {
        /// <summary>
        /// Backing field; assigning through Configuration triggers the completeness check.
        /// </summary>
        private HearingSystemConfiguration _configuration;

        public BleScanHiItem LeftHearingInstrument { get; }

        public BleScanHiItem RightHearingInstrument { get; }

        public float PairRssi => CalculatedRssi();

        public virtual string DeviceName { get; }

        private string ModelNumber { get; } = "N/A";

        /// <summary>
        /// Starts true and is only ever cleared, so assigning another configuration later never
        /// makes the pair complete again.
        /// </summary>
        public virtual bool IsComplete { get; private set; } = true;

        public BleScanPair(BleScanHiItem leftHearingInstrument, BleScanHiItem rightHearingInstrument, string deviceName)
        {
            LeftHearingInstrument = leftHearingInstrument;
            RightHearingInstrument = rightHearingInstrument;
            DeviceName = deviceName;
        }

        /// <summary>
        /// Expected hearing system configuration.
        /// </summary>
        public virtual HearingSystemConfiguration Configuration
        {
            get => _configuration;
            set
            {
                _configuration = value;

                // Runs on every assignment, including a repeat of the same value.
                ValidateConfiguration();
            }
        }

        /// <summary>
        /// Indicates if the pair contains a P4 or P5 instrument.
        /// </summary>
        public bool IsP4P5Instruments => LeftHearingInstrument.IsP4P5 || RightHearingInstrument.IsP4P5;

        private void ValidateConfiguration()
        {
            // Monaural configurations check only their own side, and Binaural checks both; any
            // other value changes nothing.
            switch (Configuration)
            {
                case HearingSystemConfiguration.MonauralLeft:
                    if (LeftHearingInstrument is InCompleteBleScanHiItem)
                    {
                        LeftHearingInstrument.IsMissing = true;
                        IsComplete = false;
                    }

                    break;
                case HearingSystemConfiguration.MonauralRight:

                    if (RightHearingInstrument is InCompleteBleScanHiItem)
                    {
                        RightHearingInstrument.IsMissing = true;
                        IsComplete = false;
                    }

                    break;
                case HearingSystemConfiguration.Binaural:

                    // Do binaural check
                    if (LeftHearingInstrument is InCompleteBleScanHiItem)
                    {
                        LeftHearingInstrument.IsMissing = true;
                        IsComplete = false;
                    }

                    if (RightHearingInstrument is InCompleteBleScanHiItem)
                    {
                        RightHearingInstrument.IsMissing = true;
                        IsComplete = false;
                    }

                    break;
            }
        }

        public override int GetHashCode()
        {
            // Sum of the two side hash codes, so swapping left and right gives the same hash.
            return LeftHearingInstrument.GetHashCode() + RightHearingInstrument.GetHashCode();
        }

        #region Private Methods

        /// <summary>
        /// Averages the RSSI of the sides present: -60 and -70 give -65, a single -50 gives -50,
        /// and no values give 0.
        /// </summary>
        private float CalculatedRssi()
        {
            float rssi = 0;
            float count = 0;

            var leftRssi = LeftHearingInstrument?.Rssi;
            var rightRssi = RightHearingInstrument?.Rssi;

            if (leftRssi.HasValue)
            {
                rssi += leftRssi.Value;
                count++;
            }
            if (rightRssi.HasValue)
            {
                rssi += rightRssi.Value;
                count++;
            }

            if (count != 0)
            {
                rssi /= count;
            }

            return rssi;
        }

        #endregion Private Methods

        public bool Equals(BleScanPair other)
        {
            if (other == null) return false;

            // Matches only when left equals left and right equals right by Uuid, so a swapped pair
            // is not equal.
            return Equals(LeftHearingInstrument.Uuid, other.LeftHearingInstrument.Uuid) &&
                   Equals(RightHearingInstrument.Uuid, other.RightHearingInstrument.Uuid);
        }

        public bool ContainsDevice(Guid deviceUuid)
        {
            // True when the Uuid belongs to either side.
            return deviceUuid == LeftHearingInstrument.Uuid || deviceUuid == RightHearingInstrument.Uuid;
        }
    }
}
