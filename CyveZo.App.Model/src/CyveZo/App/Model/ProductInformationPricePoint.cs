/*
 * Price points numbered implicitly from None (0) to BudgetBudgetLow (12), so the order of the
 * members fixes each value.
 */
namespace Model
{
    public enum ProductInformationPricePoint
    {
        None,
        TopSegment,
        PlusSegment,
        BasicSegment,
        BasicTop,
        BasicPlus,
        BasicLow,
        BasicBudget,
        BudgetSegment,
        BudgetTop,
        BudgetPlus,
        BudgetBasic,
        BudgetBudgetLow
    }
}
