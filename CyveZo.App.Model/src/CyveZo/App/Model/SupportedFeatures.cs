/*
 * Feature identifiers numbered implicitly 0 to 9. IHearingSystem takes them in its per-instrument
 * support checks.
 */
namespace Model
{
    public enum SupportedFeatures
    {
        MFiV1Support,
        MFiV2Support,
        MFiV1Negotiated,
        MFiV2Negotiated,
        BiCrosEnabled,
        BiCrosTransmitterMode,
        BIS,
        CIS1way,
        CIS2way,
        Auracast
    }
}
