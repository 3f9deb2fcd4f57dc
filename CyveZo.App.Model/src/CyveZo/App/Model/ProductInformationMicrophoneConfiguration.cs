/*
 * Microphone configurations from None to Quad, numbered 0 to 4.
 */
namespace Model
{
    public enum ProductInformationMicrophoneConfiguration
    {
        None,
        Single,
        Dual,
        Triple,
        Quad
    }
}
