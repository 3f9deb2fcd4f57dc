/*
 * Platforms numbered 0 to 8. Dooku is an alias of Dooku1 (4), and AUNITE_3 is an alias of Dooku,
 * so it is also 4.
 */
namespace Model
{
    public enum ProductInformationPlatform
    {
        None,
        Palpatine4,
        Palpatine5,
        Palpatine6,
        Dooku1,
        Dooku2,
        Dooku3,
        M1,
        FalconNeo,
        Dooku = Dooku1,
        AUNITE_3 = Dooku
    }
}
