/*
 * Scan outcomes numbered 0 to 3. NoDeviceFound is an alias of FoundNoHearingAids, so both have the
 * value 2.
 */
namespace Model.Managers.Scanning
{
    public enum ScanningEvent
    {
        FoundCompleteHearingAids = 0,
        FoundIncompleteHearingAids,
        FoundNoHearingAids,
        ResolvingHearingAid,
        NoDeviceFound = FoundNoHearingAids
    }
}
