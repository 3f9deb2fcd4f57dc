/*
 * Parameterless callback type with no return value, signalling that a trusted bond is required.
 */
namespace Model
{
    public delegate void TrustedBondRequired();
}
