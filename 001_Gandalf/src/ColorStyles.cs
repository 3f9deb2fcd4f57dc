namespace Gandalf
{
    /// <summary>
    /// Undefined is -1, so Light is 0 and Dark is 1.
    /// </summary>
    public enum ColorStyles
    {
        Undefined = -1,
        Light,
        Dark
    }
}
