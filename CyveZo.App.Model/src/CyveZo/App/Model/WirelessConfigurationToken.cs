/*
 * Internal tokens None, W and N, numbered 0 to 2.
 */
namespace Model
{
    internal enum WirelessConfigurationToken
    {
        None,
        W,
        N
    }
}
