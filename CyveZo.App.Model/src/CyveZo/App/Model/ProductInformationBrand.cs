/*
 * Brand values. Unknown is an alias of None, so both are zero, which is the default value.
 */
namespace Model
{
    public enum ProductInformationBrand
    {
        None,
        CyveZo,
        Obrirex,
        Fenvora,
        CochlearCBAS,
        CochlearCIL,
        Fenlario,
        BeMore,
        Unknown = None
    }
}
