namespace Gandalf
{
    /// <summary>
    /// Undefined is -1, so Light is 0 and Dark is 1.
    /// </summary>
    public enum ColorStyles
    {
        Undefined = -1,
        Light,
        Dark,
        // The Android screens' names: the main screen's dark home tabs and its gray (light) other
        // tabs, a highlighted button on a light screen, the white-on-brand what's-new pages.
        light = Light,
        HomeColors = Dark,
        GrayColors = Light,
        Highlighted = Light,
        TerraPurpleWhite = Dark
    }
}
