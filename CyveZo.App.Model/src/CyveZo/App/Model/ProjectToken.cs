/*
 * Internal two-letter tokens after None, thirteen members numbered 0 to 12.
 */
namespace Model
{
    internal enum ProjectToken
    {
        None,
        Sy,
        Lo,
        Mi,
        Ph,
        Be,
        Da,
        Lx,
        Re,
        De,
        Bo,
        Li,
        Wo
    }
}
