/*
 * Internal tokens: None followed by S, D, T and Q, numbered 0 to 4.
 */
namespace Model
{
    internal enum MicrophoneConfigurationToken
    {
        None,
        S,
        D,
        T,
        Q
    }
}
