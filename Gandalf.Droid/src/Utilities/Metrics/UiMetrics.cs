namespace Gandalf.Droid.Utilities.Metrics
{
    /// <summary>
    /// Sizes in dp shared by the message screens; the views turn them into pixels.
    /// </summary>
    public static class UiMetrics
    {
        /// <summary>
        /// The side padding of the screens' content, as the text entry rows have it.
        /// </summary>
        public const int GlobalHorizontalPadding = 20;

        /// <summary>
        /// The space above an element of a message screen.
        /// </summary>
        public const int MessageScreenElementsMargin = 10;

        /// <summary>
        /// The fixed height of the dispenser's message card, whatever the message's length.
        /// </summary>
        public const int MESSAGE_FROM_DISPENSER_VIEW_DEFAULT_HEIGHT = 150;
    }
}
