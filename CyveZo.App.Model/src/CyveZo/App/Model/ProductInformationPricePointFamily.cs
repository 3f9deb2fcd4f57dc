/*
 * Families numbered from None (0) to KeyAccountPediatric (6). The three key-account variants
 * follow the three regular ones.
 */
namespace Model
{
    public enum ProductInformationPricePointFamily
    {
        None,
        Regular,
        Tinnitus,
        Pediatric,
        KeyAccountRegular,
        KeyAccountTinnitus,
        KeyAccountPediatric
    }
}
