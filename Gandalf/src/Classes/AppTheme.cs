/*
 * Holds the app's colour palette, font styles and per-control styles as settable properties.
 * PageStyle copies its three colours from a theme when it is built, so reassigning a theme colour
 * later does not update an existing PageStyle.
 */
using System;

namespace Gandalf.Classes
{
    public class AppTheme : IAppTheme
    {
        public GNColor TitleText { get; set; }

        public GNColor Brand { get; set; }

        public GNColor BrandAlternate { get; set; }

        public GNColor Alert { get; set; }

        public GNColor Element { get; set; }

        public GNColor ElementContrast { get; set; }

        public GNColor Background { get; set; }

        public GNColor Background2 { get; set; }

        public GNColor Background3 { get; set; }

        public GNColor Divider { get; set; }
        public GNColor DividerSubtle { get; set; }
        public GNColor SliderTrack { get; set; }

        public GNColor ElementDialog { get; set; }
        public GNColor BackgroundDialog { get; set; }
        public GNColor BackgroundDialog2 { get; set; }
        public GNColor BackgroundDialog3 { get; set; }

        public GNColor SliderStreamer { get; set; }
        public GNColor Transparent { get; set; }

        public GNColor Success { get; set; }

        public GNColor Mellow { get; set; }

        public IFontStyles FontStyles { get; set; }

        public PageStyle PageStyle { get; set; }

        public ButtonStyle ButtonStyle { get; set; }
    }

    /// <summary>
    /// Maps a theme onto page colours: the page background comes from Background, the fill from
    /// Background2 and the border from Divider.
    /// </summary>
    public class PageStyle
    {
        public GNColor BorderColor { get; set; }

        public GNColor FillColor { get; set; }

        public GNColor PageBackgroundColor { get; set; }

        /// <summary>
        /// The theme is checked before the name, so a null theme is reported even when the name is
        /// also blank. The name must not be blank, but nothing else reads it.
        /// </summary>
        public PageStyle(String name, IAppTheme theme)
        {
            if (theme == null)
            {
                throw new ArgumentNullException(nameof(theme));
            }
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            PageBackgroundColor = theme.Background;
            FillColor = theme.Background2;
            BorderColor = theme.Divider;
        }
    }
}
