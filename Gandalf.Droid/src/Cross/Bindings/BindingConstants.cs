/*
 * Holds string keys for view binding targets. Each value is produced by nameof, so it equals the
 * member's own name, and renaming a member also changes the key it yields.
 */
namespace Gandalf.Droid.Cross.Bindings
{
    public static class BindingConstants
    {
        public const string BackgroundColor = nameof(BackgroundColor);
        public const string Visibility = nameof(Visibility);
        public const string Visible = nameof(Visible);
        public const string GNVisible = nameof(GNVisible);
        public const string Tint = nameof(Tint);
        public const string DrawableTint = nameof(DrawableTint);
        public const string ImageSrc = nameof(ImageSrc);
        public const string CardBackgroundColor = nameof(CardBackgroundColor);
        public const string FontStyle = nameof(FontStyle);
        public const string Click = nameof(Click);
        public const string Enabled = nameof(Enabled);
        public const string TextColor = nameof(TextColor);
        public const string VideoViewTextureSrc = nameof(VideoViewTextureSrc);
        /// <summary>
        /// Unlike the other keys, this one is a literal, so the member name and its value differ,
        /// and renaming the member leaves the string unchanged.
        /// </summary>
        public const string View_TestIdentifier = "TestIdentifier";
    }
}
