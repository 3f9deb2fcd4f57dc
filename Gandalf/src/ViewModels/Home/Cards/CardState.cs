namespace Gandalf.ViewModels.Home.Cards
{
    /// <summary>
    /// How a center card is drawn.
    /// </summary>
    public enum CardState
    {
        Connected,
        Muted,
        Disabled
    }
}
