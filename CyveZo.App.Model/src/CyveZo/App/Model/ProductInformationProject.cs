/*
 * Projects numbered from None (0) to Wolverine (12). The internal ProjectToken enum also has
 * thirteen members, numbered 0 to 12.
 */
namespace Model
{
    public enum ProductInformationProject
    {
        None,
        Sydney,
        London,
        Milano,
        Phoenix,
        Berlin,
        Dallas,
        Luxor,
        Reno,
        Delhi,
        Boston,
        Lijiang,
        Wolverine
    }
}
