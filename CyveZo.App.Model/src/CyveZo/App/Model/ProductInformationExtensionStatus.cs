/*
 * Extension states: not present (0, the default), present and known, or present but unknown.
 */
namespace Model
{
    public enum ProductInformationExtensionStatus
    {
        NotPresent,
        PresentKnown,
        PresentUnknown
    }
}
