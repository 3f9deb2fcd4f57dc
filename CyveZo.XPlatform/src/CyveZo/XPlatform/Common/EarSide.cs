namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Which ear a hearing instrument or payload belongs to.
    /// </summary>
    public enum EarSide
    {
        Left,
        Right,
        Binaural,
        None,
        Both = Binaural,
    }
}
