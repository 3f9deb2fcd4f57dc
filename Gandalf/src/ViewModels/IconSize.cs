namespace Gandalf.ViewModels
{
    /// <summary>
    /// The icon variant of a program, as ImageResourceFactory picks it from the program information.
    /// </summary>
    public enum IconSize
    {
        Icon,
        IconBackground,
        IconDisabled,
        IconLarge,
        IconMuted,
        IconSelected,
        IconLargeSelected,
        IconSmall,
        IconVerySmall,
        IconExtraSmall
    }
}
