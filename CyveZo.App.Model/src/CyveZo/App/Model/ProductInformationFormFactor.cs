/*
 * Form factors numbered implicitly from None (0) to OTC (15), so inserting a member renumbers
 * every member after it.
 */
namespace Model
{
    public enum ProductInformationFormFactor
    {
        None,
        BTE,
        RIE,
        ITE,
        ITC,
        CIC,
        IIC,
        MITE,
        MITC,
        MCIC,
        MIH,
        PBTE,
        MBTE,
        MRIE,
        HBTE,
        OTC
    }
}
