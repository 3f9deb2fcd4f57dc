/*
 * Short price point forms None, Top, Plus, Basic and Budget, numbered 0 to 4.
 */
namespace Model
{
    public enum ProductInformationPricePointShortForm
    {
        None,
        Top,
        Plus,
        Basic,
        Budget
    }
}
